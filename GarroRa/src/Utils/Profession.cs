using System.ComponentModel;

namespace GarroRa.Utils
{
    /// <summary>
    /// Trade categories. All = 0 stands for the general, not trade-specific, case. The numbers are
    /// stored values, so existing members must not be renumbered, and new trades get the next
    /// unused number. Description gives the Chinese display text, which can differ from the member
    /// comment, as TuDi shows.
    /// </summary>
    enum Profession
    {
        /// <summary>
        /// 通用
        /// </summary>
        [Description("通用")]
        All = 0,
        /// <summary>
        /// 房建
        /// </summary>
        [Description("房建")]
        FangJian = 1,
        /// <summary>
        /// 市政
        /// </summary>
        [Description("市政")]
        ShiZheng = 2,
        /// <summary>
        /// 园林
        /// </summary>
        [Description("园林")]
        YuanLin = 3,
        /// <summary>
        /// 水利
        /// </summary>
        [Description("水利")]
        ShuiLi = 4,
        /// <summary>
        /// 公路
        /// </summary>
        [Description("公路")]
        GongLu = 5,
        /// <summary>
        /// 安全
        /// </summary>
        [Description("安全")]
        AnQuan = 6,
        /// <summary>
        /// 人防
        /// </summary>
        [Description("人防")]
        RenFang = 7,
        /// <summary>
        /// 土地整治
        /// </summary>
        [Description("土地整治整理")]
        TuDi = 8,
        /// <summary>
        /// 电力电网
        /// </summary>
        [Description("电力电网")]
        DianLi = 9,
        /// <summary>
        /// 工业设备及管道
        /// </summary>
        [Description("工业设备及管道")]
        GongYe = 10,
        /// <summary>
        /// 水运
        /// </summary>
        [Description("水运")]
        ShuiYun = 11,

    }
}
