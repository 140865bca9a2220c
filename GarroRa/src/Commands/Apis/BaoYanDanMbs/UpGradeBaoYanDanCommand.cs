namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 节点整体升级
    /// </summary>
    class UpGradeBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }
    }
}
