using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Events.Infos
{
    /// <summary>
    /// 更新表格的文件成功后触发此事件
    /// </summary>
    internal class UpdateCellEvent : Event
    {
        /// <summary>
        /// 单位工程ID
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 更改变化的信息ID
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 表文件类型
        /// </summary>
        public InfoCellFileType CellFileType { get; set; }

        /// <summary>
        /// 新文件ID
        /// </summary>
        public long NewCellFileId { get; set; }

        /// <summary>
        /// 新文件数据
        /// </summary>
        public byte[] NewCellData { get; set; }
    }
}
