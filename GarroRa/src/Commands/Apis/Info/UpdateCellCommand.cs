namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 更新云数据流
    /// </summary>
    class UpdateCellCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点Id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 云数据流文件路径
        /// </summary>
        public string CellFilePath { get; set; }

        /// <summary>
        /// 数据流类型
        /// </summary>
        public Models.InfoCellFileType CellFileType { get; set; }

        /// <summary>
        /// 云数据流Id
        /// </summary>
        public long ReturnCellFileId { get; set; }
    }
}
