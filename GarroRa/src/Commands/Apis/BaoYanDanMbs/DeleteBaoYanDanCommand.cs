namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 删除报验单节点
    /// </summary>
    class DeleteBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单模板节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }
    }
}
