using NY.Common.Bus;

namespace GarroRa.Commands.MbCellCache.SelfMbCells
{
    /// <summary>
    /// 获取表格文件缓存命令
    /// </summary>
    internal class GetCellCommand : Command
    {
        /// <summary>
        /// 表格文件的ID
        /// </summary>
        public long CellFileId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public byte[] ReturnCellData { get; set; }
    }
}
