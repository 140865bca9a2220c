
namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 获取项目签字权限命令。<br />
    /// </summary>
    class GetSignatureAuthCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 获取或设置是否已经实名认证。<br />
        /// </summary>
        public bool ReturnIsSigned { get; set; }
    }
}
