/*
 * Merges official and self-built template nodes into one shape so callers can handle both alike.
 * The two static factories copy the shared fields and set OfficialMb to true or false.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 官方模板节点与自建模板节点的统一视图，OfficialMb 区分两者
    /// </summary>
    public class UniteMbNodeModel
    {
        public long Id { get; set; }
        public bool OfficialMb { get; set; }
        public long? ParentNodeId { get; set; }
        public MbNodeType NodeType { get; set; }
        public string Title { get; set; }
        public string TableName { get; set; }
        public string TableNumber { get; set; }
        public long? XmlTemplateId { get; set; }

        /// <summary>
        /// Copies every shared field, including XmlTemplateId; SortNo, MbId and CellInfoId are not
        /// carried over.
        /// </summary>
        public static UniteMbNodeModel FromOfficialMbNode(MbNodeModel node)
        {
            return new UniteMbNodeModel
            {
                Id = node.Id,
                OfficialMb = true,
                ParentNodeId = node.ParentNodeId,
                NodeType = node.NodeType,
                Title = node.Title,
                TableName = node.TableName,
                TableNumber = node.TableNumber,
                XmlTemplateId = node.XmlTemplateId
            };
        }

        /// <summary>
        /// SelfMbNodeModel has no XmlTemplateId, so it stays null here; SortNo and CellFileId are
        /// not carried over either.
        /// </summary>
        public static UniteMbNodeModel FromSelfMbNode(SelfMbNodeModel node)
        {
            return new UniteMbNodeModel
            {
                Id = node.Id,
                OfficialMb = false,
                ParentNodeId = node.ParentNodeId,
                NodeType = node.NodeType,
                Title = node.Title,
                TableName = node.TableName,
                TableNumber = node.TableNumber
            };
        }
    }
}
