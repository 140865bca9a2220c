/*
 * Plain data record for an official template node; ParentNodeId links nodes into a tree within the
 * template given by MbId.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 官方模板节点（mb/getNode 与模板包数据的节点）
    /// </summary>
    public class MbNodeModel
    {
        public long Id { get; set; }
        public long MbId { get; set; }
        public long? ParentNodeId { get; set; }
        public MbNodeType NodeType { get; set; }
        public string Title { get; set; }
        public string TableName { get; set; }
        public string TableNumber { get; set; }
        public int SortNo { get; set; }
        /// <summary>
        /// Both ids are nullable; UniteMbNodeModel keeps XmlTemplateId but drops CellInfoId.
        /// </summary>
        public long? CellInfoId { get; set; }
        public long? XmlTemplateId { get; set; }
    }
}
