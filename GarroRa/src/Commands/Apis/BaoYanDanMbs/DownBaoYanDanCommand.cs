namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 节点下移
    /// </summary>
    class DownBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单模板节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }
    }
}
