/*
 * Plain data record for a user folder; OfficialMb says whether MbNodeId names an official or a
 * self-built node.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 模板节点下用户建的文件夹
    /// </summary>
    public class FolderModel
    {
        public long Id { get; set; }
        public bool OfficialMb { get; set; }
        public long MbNodeId { get; set; }
        public string Name { get; set; }
        public int SortNo { get; set; }
    }
}
