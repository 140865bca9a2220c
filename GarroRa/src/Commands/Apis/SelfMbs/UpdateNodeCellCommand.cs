namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 更新节点云数据流
    /// </summary>
    class UpdateNodeCellCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 自定义资料节点Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 云上云数据流文件路径
        /// </summary>
        public string CellFilePath { get; set; }

        /// <summary>
        /// 云数据流Id
        /// </summary>
        public long ReturnCellFileId { get; set; }
    }
}
