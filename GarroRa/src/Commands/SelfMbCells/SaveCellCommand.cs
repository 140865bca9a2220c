using NY.Common.Bus;

namespace GarroRa.Commands.SelfMbCells
{
    /// <summary>
    /// 保存 云上报告 的命令 (云上报告操作)
    /// </summary>
    class SaveCellCommand : Command
    {
        /// <summary>
        /// 云上报告id
        /// </summary>
        public long CellFileId { get; set; }
        /// <summary>
        /// 保存数据
        /// </summary>
        public byte[] CellData { get; set; }
    }
}
