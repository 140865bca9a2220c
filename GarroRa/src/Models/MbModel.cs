namespace GarroRa.Models
{
    /// <summary>
    /// 官方模板（mb/getProjectMbs），Province 与 Profession 为 Utils.Province / Utils.Profession 的值
    /// </summary>
    public class MbModel
    {
        public long MbId { get; set; }
        public string Name { get; set; }
        public int Province { get; set; }
        public int Profession { get; set; }
        public int SortNo { get; set; }
        public int MbVersion { get; set; }
        public string MbDataUrl { get; set; }
    }
}
