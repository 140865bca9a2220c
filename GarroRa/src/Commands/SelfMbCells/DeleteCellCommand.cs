using NY.Common.Bus;

namespace GarroRa.Commands.SelfMbCells
{
    /// <summary>
    /// 删除 云上报告 的命令 (云上报告操作)
    /// </summary>
    class DeleteCellCommand : Command
    {
        /// <summary>
        /// 云上报告id
        /// </summary>
        public long CellFileId { get; set; }
    }
}
