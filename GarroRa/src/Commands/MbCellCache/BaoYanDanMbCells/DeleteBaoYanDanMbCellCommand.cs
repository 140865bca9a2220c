using NY.Common.Bus;

namespace GarroRa.Commands.MbCellCache.BaoYanDanMbCells
{
    /// <summary>
    /// 删除表格文件缓存命令
    /// </summary>
    internal class DeleteBaoYanDanMbCellCommand : Command
    {
        /// <summary>
        /// 表格文件的id
        /// </summary>
        public long CellFileId { get; set; }
    }
}
