using System.ComponentModel;

namespace GarroRa.Models
{
    /// <summary>
    /// 报验单模板类型
    /// </summary>
    public enum BaoYanDanType
    {
        /// <summary>
        /// 非报验单
        /// </summary>
        [Description("文件夹")]
        Folder = 0,
        /// <summary>
        /// 报验单
        /// </summary>
        [Description("报验单")]
        BaoYanDan = 1,
    }
}
