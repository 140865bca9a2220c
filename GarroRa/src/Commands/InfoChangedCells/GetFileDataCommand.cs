using GarroRa.Models;

namespace GarroRa.Commands.InfoChangedCells
{
    /// <summary>
    /// 获取表格调整文件内容。<br />
    /// </summary>
    class GetFileDataCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置部件Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置文件Id。<br />
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 获取或设置文件类型。<br />
        /// </summary>
        public InfoCellFileType CellFileType { get; set; }

        /// <summary>
        /// 获取或设置返回文件数据。<br />
        /// </summary>
        public byte[] ReturnFileData { get; set; }
    }
}
