namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 提升自定义目录资料命令
    /// </summary>
    class UpGradeSelfMbCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id
        /// </summary>
        public long SelfMbId { get; set; }
    }
}
