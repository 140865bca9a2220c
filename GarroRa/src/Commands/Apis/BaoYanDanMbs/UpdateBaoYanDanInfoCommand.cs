namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 更新报验单节点基础信息
    /// </summary>
    class UpdateBaoYanDanInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 报验单模板节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
    }
}
