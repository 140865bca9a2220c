namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 更新报验单节点云数据流
    /// </summary>
    class UpdateBaoYanDanCellCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 自定义报验单资料节点Id
        /// </summary>
        public long BaoYanDanId { get; set; }

        /// <summary>
        /// 云上云数据流文件路径
        /// </summary>
        public string CellCloudFilePath { get; set; }

        /// <summary>
        /// 云数据流Id
        /// </summary>
        public long ReturnCellCloudFileId { get; set; }
    }
}
