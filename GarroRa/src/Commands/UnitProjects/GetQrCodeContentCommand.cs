using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取二维码中的文件内容
    /// </summary>
    internal class GetQrCodeContentCommand : Command
    {
        /// <summary>
        /// 表的ID
        /// </summary>
        public long? InfoId { get; set; }

        /// <summary>
        /// true:本地文件通知锁定时生成的内容;false:远程文件通知锁定时生成的内容
        /// </summary>
        public bool IsPrintModal { get; set; } = false;

        /// <summary>
        /// 表的文件类型
        /// </summary>
        public InfoCellFileType CellFileType { get; set; } = InfoCellFileType.Table;

        /// <summary>
        /// 返回值
        /// </summary>
        public string ReturnContent { get; set; }
    }
}
