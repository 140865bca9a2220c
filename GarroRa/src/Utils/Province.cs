using System.ComponentModel;

namespace GarroRa.Utils
{
    /// <summary>
    /// Region list. All = 0 means nationwide, and 1 to 31 are provincial-level regions. These
    /// numbers are stored values, so members must not be renumbered or reordered. Description
    /// carries the Chinese display name, which is what the user sees. ShanXi = 22 and ShaanXi = 23
    /// are separate regions whose display names, 山西 and 陕西, differ by one character. Keep the
    /// spellings apart when matching names.
    /// </summary>
    enum Province
    {
        /// <summary>
        /// 全国
        /// </summary>
        [Description("全国")]
        All = 0,
        /// <summary>
        /// 福建
        /// </summary>
        [Description("福建")]
        FuJian = 1,
        /// <summary>
        /// 广东
        /// </summary>
        [Description("广东")]
        GuangDong = 2,
        /// <summary>
        /// 安徽
        /// </summary>
        [Description("安徽")]
        AnHui = 3,
        /// <summary>
        /// 北京
        /// </summary>
        [Description("北京")]
        BeiJing = 4,
        /// <summary>
        /// 甘肃
        /// </summary>
        [Description("甘肃")]
        GanSu = 5,
        /// <summary>
        /// 广西
        /// </summary>
        [Description("广西")]
        GuangXi = 6,
        /// <summary>
        /// 贵州
        /// </summary>
        [Description("贵州")]
        GuiZhou = 7,
        /// <summary>
        /// 海南
        /// </summary>
        [Description("海南")]
        HaiNan = 8,
        /// <summary>
        /// 河北
        /// </summary>
        [Description("河北")]
        HeBei = 9,
        /// <summary>
        /// 河南
        /// </summary>
        [Description("河南")]
        HeNan = 10,
        /// <summary>
        /// 黑龙江
        /// </summary>
        [Description("黑龙江")]
        HeiLongJiang = 11,
        /// <summary>
        /// 湖北
        /// </summary>
        [Description("湖北")]
        HuBei = 12,
        /// <summary>
        /// 湖南
        /// </summary>
        [Description("湖南")]
        HuNan = 13,
        /// <summary>
        /// 吉林
        /// </summary>
        [Description("吉林")]
        JiLin = 14,
        /// <summary>
        /// 江苏
        /// </summary>
        [Description("江苏")]
        JiangSu = 15,
        /// <summary>
        /// 江西
        /// </summary>
        [Description("江西")]
        JiangXi = 16,
        /// <summary>
        /// 辽宁
        /// </summary>
        [Description("辽宁")]
        LiaoNing = 17,
        /// <summary>
        /// 内蒙古
        /// </summary>
        [Description("内蒙古")]
        NeiMengGu = 18,
        /// <summary>
        /// 宁夏
        /// </summary>
        [Description("宁夏")]
        NingXia = 19,
        /// <summary>
        /// 青海
        /// </summary>
        [Description("青海")]
        QingHai = 20,
        /// <summary>
        /// 山东
        /// </summary>
        [Description("山东")]
        ShanDong = 21,
        /// <summary>
        /// 山西
        /// </summary>
        [Description("山西")]
        ShanXi = 22,
        /// <summary>
        /// 陕西
        /// </summary>
        [Description("陕西")]
        ShaanXi = 23,
        /// <summary>
        /// 上海
        /// </summary>
        [Description("上海")]
        ShangHai = 24,
        /// <summary>
        /// 四川
        /// </summary>
        [Description("四川")]
        SiChuan = 25,
        /// <summary>
        /// 天津
        /// </summary>
        [Description("天津")]
        TianJin = 26,
        /// <summary>
        /// 西藏
        /// </summary>
        [Description("西藏")]
        XiZang = 27,
        /// <summary>
        /// 新疆
        /// </summary>
        [Description("新疆")]
        XinJiang = 28,
        /// <summary>
        /// 云南
        /// </summary>
        [Description("云南")]
        YunNan = 29,
        /// <summary>
        /// 浙江
        /// </summary>
        [Description("浙江")]
        ZheJiang = 30,
        /// <summary>
        /// 重庆
        /// </summary>
        [Description("重庆")]
        ChongQing = 31,

    }
}
