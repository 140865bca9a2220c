using System.ComponentModel;

namespace GarroRa.Models
{
    /// <summary>
    /// 模板节点类型
    /// </summary>
    public enum MbNodeType
    {
        /// <summary>
        /// 目录
        /// </summary>
        [Description("目录")]
        Folder = 0,
        /// <summary>
        /// 施工方内部资料
        /// </summary>
        [Description("施")]
        Shi = 1,
        /// <summary>
        /// 检查记录资料
        /// </summary>
        [Description("检")]
        Jian = 2,
        /// <summary>
        /// 部监管平台资料
        /// </summary>
        [Description("部")]
        Bu = 3,
        /// <summary>
        /// 子
        /// </summary>
        [Description("子")]
        Zhi = 4,
        /// <summary>
        /// 验收项资料
        /// </summary>
        [Description("项")]
        Xiang = 5,
    }
}
