/*
 * Plain data record for one document as the server returns it.
 */
using System;

namespace GarroRa.Models
{
    /// <summary>
    /// 资料（单元工程下的一张表格），字段与服务端 info/infos 返回的一致
    /// </summary>
    public class InfoModel
    {
        public long Id { get; set; }
        /// <summary>
        /// OfficialMb together with MbNodeId identifies the template node; FolderId is nullable.
        /// </summary>
        public bool OfficialMb { get; set; }
        public long MbNodeId { get; set; }
        public long? FolderId { get; set; }
        public string Title { get; set; }
        public int SortNo { get; set; }
        public int SerialNumber { get; set; }
        /// <summary>
        /// TableCellFileId is always present, while the inspection-form and original-record file
        /// ids are nullable.
        /// </summary>
        public long TableCellFileId { get; set; }
        public long? BaoYanCellFileId { get; set; }
        public long? YuanShiCellFileId { get; set; }
        public bool Printed { get; set; }
        public InfoState State { get; set; }
        public bool HasAttachment { get; set; }
    }
}
