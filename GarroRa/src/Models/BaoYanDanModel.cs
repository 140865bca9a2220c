/*
 * Data record for an inspection-form template node; nodes form a tree through ParentId, and
 * CellCloudFileId is nullable.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 报验单模板节点
    /// </summary>
    public class BaoYanDanModel
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string Title { get; set; }
        public int SortNo { get; set; }
        public BaoYanDanType Type { get; set; }
        public long? CellCloudFileId { get; set; }
        /// <summary>
        /// Row version bytes kept as given by the server.
        /// </summary>
        public byte[] RowVer { get; set; }
    }
}
