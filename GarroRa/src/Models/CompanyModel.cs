/*
 * Plain data record for a signing company: its id, type and name.
 */
namespace GarroRa.Models
{
    /// <summary>
    /// 签章单位
    /// </summary>
    public class CompanyModel
    {
        public long Id { get; set; }
        public CompanyType CompanyType { get; set; }
        public string CompanyName { get; set; }
    }
}
