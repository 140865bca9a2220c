namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 节点整体降级
    /// </summary>
    class DownGradeBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单模板节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }
    }
}
