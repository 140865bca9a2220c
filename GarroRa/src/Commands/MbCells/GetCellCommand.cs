using NY.Common.Bus;
using GarroRa.Events.Infos;
using GarroRa.Models;

namespace GarroRa.Commands.MbCells
{
    /// <summary>
    /// 获取表格文件
    /// </summary>
    internal class GetCellCommand : Command
    {
        /// <summary>
        /// 表格的id
        /// </summary>
        public long CellInfoId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public byte[] ReturnCellData { get; set; }   
    }
}
