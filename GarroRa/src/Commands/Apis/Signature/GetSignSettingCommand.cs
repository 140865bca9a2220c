using GarroRa.Models;

namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 获取签字参数的命令。<br />
    /// </summary>
    class GetSignSettingCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id。<br />
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 获取或设置返回签字参数。<br />
        /// </summary>
        public SignSettingModel ReturnSignSetting { get; set; }
    }
}
