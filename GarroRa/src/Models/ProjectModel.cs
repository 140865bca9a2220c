/*
 * Plain data record holding another project's id and name.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 其他工程（复制模板的来源）
    /// </summary>
    public class ProjectModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
