/*
 * Plain data record for a WBS tree node; a node that is not a folder points to a document through
 * the nullable InfoId.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// WBS 节点：文件夹节点或指向一张资料的节点
    /// </summary>
    public class WbsModel
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public long? InfoId { get; set; }
        public int SortNo { get; set; }
        public MbNodeType NodeType { get; set; }
    }
}
