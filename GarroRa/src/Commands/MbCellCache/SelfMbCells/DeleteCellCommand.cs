using NY.Common.Bus;

namespace GarroRa.Commands.MbCellCache.SelfMbCells
{
    /// <summary>
    /// 删除表格文件缓存命令
    /// </summary>
    internal class DeleteCellCommand : Command
    {
        /// <summary>
        /// 表格文件的id
        /// </summary>
        public long CellFileId { get; set; }
    }
}
