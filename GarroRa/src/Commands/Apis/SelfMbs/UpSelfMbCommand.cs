namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 上移自定义目录资料命令
    /// </summary>
    class UpSelfMbCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id
        /// </summary>
        public long SelfMbId { get; set; }
    }
}
