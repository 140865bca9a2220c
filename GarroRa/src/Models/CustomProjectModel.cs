/*
 * Data record for one imported custom project node, folder or table, with delegates that load its
 * cell data.
 */
using NY.Common.Delegates;

namespace GarroRa.Models
{
    /// <summary>
    /// 导入的自定义工程
    /// </summary>
    public class CustomProjectModel
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public int SortNo { get; set; }
        public MbNodeType NodeType { get; set; }

        /// <summary>
        /// 表格、报验单、原始记录的单元数据（文件夹为 null）
        /// </summary>
        public XFunc<byte[]> GetPrimaryCellDataFunc { get; set; }
        /// <summary>
        /// Same pattern for the inspection form and the original record; the bytes are produced
        /// only when the caller invokes the delegate.
        /// </summary>
        public XFunc<byte[]> GetBaoYanCellDataFunc { get; set; }
        public XFunc<byte[]> GetYuanShiCellDataFunc { get; set; }
    }
}
