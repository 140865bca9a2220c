using NY.Common.Bus;

namespace GarroRa.Commands.MbCellCache.BaoYanDanMbCells
{
    /// <summary>
    /// 保存表格文件缓存命令
    /// </summary>
    internal class SaveBaoYanDanMbCellCommand : Command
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
