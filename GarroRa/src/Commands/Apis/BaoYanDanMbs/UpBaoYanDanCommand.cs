namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 节点上移
    /// </summary>
    class UpBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单模板节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }
    }
}
