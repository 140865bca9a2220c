/*
 * Enterprise categories, each with a Chinese display label in a Description attribute. Values jump
 * from 5 to 13, so an int in that gap casts to an unnamed CompanyType.
 */
using System.ComponentModel;

namespace GarroRa.Models
{
    /// <summary>
    /// 企业类型
    /// </summary>
    public enum CompanyType
    {
        /// <summary>
        /// Zero, so an unset CompanyType reads as Other.
        /// </summary>
        [Description("其它")]
        Other = 0,

        [Description("施工单位")]
        BuildUnit = 1,

        [Description("建设单位")]
        ConstructionUnit = 2,

        [Description("监理单位")]
        SupervisionUnit = 3,

        [Description("勘察单位")]
        SurveyUnit = 4,

        [Description("设计单位")]
        DesignUnit = 5,

        [Description("机械安装单位")]
        MechanicalInstallationUnit = 13,

        [Description("机械租赁单位")]
        MachineryLeasingUnit = 14,

        /// <summary>
        /// A separate code from Other (0), though the two labels are similar.
        /// </summary>
        [Description("其他单位")]
        OtherUnits = 15,

        [Description("监测单位")]
        MonitoringUnit = 16,

        [Description("分包单位")]
        Subcontractor = 17,

        [Description("总承包单位")]
        GeneralContractor = 18,
    }
}
