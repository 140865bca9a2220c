/*
 * Plain data record for a self-built template node; it mirrors MbNodeModel but has no template id
 * and refers to its cell data through CellFileId.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 自建模板节点
    /// </summary>
    public class SelfMbNodeModel
    {
        public long Id { get; set; }
        public long? ParentNodeId { get; set; }
        public MbNodeType NodeType { get; set; }
        public string Title { get; set; }
        public string TableName { get; set; }
        public string TableNumber { get; set; }
        public int SortNo { get; set; }
        public long? CellFileId { get; set; }
    }
}
