using GarroRa.Models;

namespace GarroRa.Commands.InfoChangedCells
{
    /// <summary>
    /// 移除表格调整文件内容。<br />
    /// </summary>
    class RemoveFileDataCommand : NY.Common.Bus.Command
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
    }
}
