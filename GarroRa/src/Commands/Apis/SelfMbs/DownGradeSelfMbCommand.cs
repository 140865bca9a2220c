namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 降级自定义目录资料命令
    /// </summary>
    class DownGradeSelfMbCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id
        /// </summary>
        public long SelfMbId { get; set; }
    }
}
