namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 移除云数据流
    /// </summary>
    class RemoveCellCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料Id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 数据流类型
        /// </summary>
        public Models.InfoCellFileType CellFileType { get; set; }
    }
}
