namespace GarroRa.Models
{
    /// <summary>
    /// 单位工程
    /// </summary>
    public class UnitProjectModel
    {
        public long Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// 不带修饰的名称（窗口标题用）
        /// </summary>
        public string PureName { get; set; }
    }
}
