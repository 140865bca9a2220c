/*
 * Plain data record for an archive category; ParentId is nullable, so a category may have no
 * parent.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 档案分类，ParentId 连成树
    /// </summary>
    public class ArchiveCategoryModel
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public long? ParentId { get; set; }
    }
}
