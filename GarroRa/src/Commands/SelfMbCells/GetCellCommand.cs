using NY.Common.Bus;

namespace GarroRa.Commands.SelfMbCells
{
    /// <summary>
    /// 获取 云上报告 的命令 (云上报告操作)
    /// </summary>
    class GetCellCommand : Command
    {
        /// <summary>
        /// 云上报告id
        /// </summary>
        public long CellFileId { get; set; }

        /// <summary>
        /// 导入内容返回值
        /// </summary>
        public byte[] ReturnCellData { get; set; }
    }
}
