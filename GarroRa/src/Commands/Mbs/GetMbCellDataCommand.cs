using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取模板表格资料命令。<br />
    /// </summary>
    class GetMbCellDataCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料信息Id。<br />
        /// </summary>
        public long CellInfoId { get; set; }

        /// <summary>
        /// 获取或设置返回表格数据。<br />
        /// </summary>
        public byte[] ReturnCellData { get; set; }
    }
}
