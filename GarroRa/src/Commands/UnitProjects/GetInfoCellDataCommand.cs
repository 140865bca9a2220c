using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// Reads the cell file of an information table; the handler fills ReturnCellData.
    /// </summary>
    internal class GetInfoCellDataCommand : Command
    {
        /// <summary>
        /// 信息表的ID
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 表格文件类型
        /// </summary>
        public InfoCellFileType CellFileType { get; set; }

        /// <summary>
        /// 表格文件的ID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public byte[] ReturnCellData { get; set; }
    }
}
