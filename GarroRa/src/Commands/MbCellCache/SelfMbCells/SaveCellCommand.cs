using NY.Common.Bus;

namespace GarroRa.Commands.MbCellCache.SelfMbCells
{
    /// <summary>
    /// 保存表格文件缓存命令
    /// </summary>
    internal class SaveCellCommand : Command
    {
        /// <summary>
        /// 表格文件的ID
        /// </summary>
        public long CellFileId { get; set; }

        /// <summary>
        /// 表格文件数据
        /// </summary>
        public byte[] CellData { get; set; }
    }
}
