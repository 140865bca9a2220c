using NY.Common.Bus;
using GarroRa.Events.Infos;
using GarroRa.Models;

namespace GarroRa.Commands.MbCells
{
    /// <summary>
    /// 保存表格文件
    /// 保存成功后将会触发:UpdateCellEvent事件
    /// </summary>
    internal class SaveCellCommand : Command
    {
        /// <summary>
        /// 更改的表格ID
        /// </summary>
        public long CellInfoId { get; set; }

        /// <summary>
        /// 表格文件数据
        /// </summary>
        public byte[] CellData { get; set; }
    }
}
