/*
 * Plain data record linking an example table to the document it came from and to its template
 * node.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 空间自建例表（由一张资料上传的示例表）
    /// </summary>
    public class SpaceSelfExampleModel
    {
        public long Id { get; set; }
        public long InfoId { get; set; }
        public long MbNodeId { get; set; }
        public string Title { get; set; }
    }
}
