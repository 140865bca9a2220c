/*
 * Declares the commands for the road workflow. The types line up in sequence.
 * ComputeProjectPointCommand's string-keyed ReturnProjectPoints holds int point counts, and
 * ProjectInfoModel carries an int Point per key. BuildProjectValueCommand's ReturnProjectValues
 * maps each key to value models with Value, DesignValue and OverProof. The ValueCellModel types of
 * the two Handle commands carry those same three fields for filling report and assessment pages.
 */
using System;
using System.Collections.Generic;
using AxCELL50LibU;
using BraroRia.GongLus;
using BraroRia.GongLus.UserDatas;
using BraroRia.Models;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.GongLus
{
    /// <summary>
    /// 根据容量计算各项的应测点数
    /// </summary>
    public class ComputeProjectPointCommand : Command
    {
        /// <summary>
        /// Capacities are nullable per key, so an entry may be present with no value.
        /// </summary>
        public Dictionary<string, double?> CapacityValues { get; set; }
        public List<BaoGaoDangProject> BaoGaoDangProjects { get; set; }
        public List<PingDingBiaoProject> PingDingBiaoProjects { get; set; }
        /// <summary>
        /// This is a settable output slot, keyed by string like CapacityValues.
        /// </summary>
        public Dictionary<string, int> ReturnProjectPoints { get; set; }
    }

    /// <summary>
    /// 生成各项的实测值
    /// </summary>
    public class BuildProjectValueCommand : Command
    {
        public Dictionary<string, ProjectInfoModel> ProjectInfos { get; set; }
        public ConfigModel Config { get; set; }
        public Dictionary<string, List<ValueModel>> ReturnProjectValues { get; set; }

        public class ProjectInfoModel
        {
            public int Point { get; set; }
            public RandomSetting RandomSetting { get; set; }
            /// <summary>
            /// The design values are a list, while each produced ValueModel holds a single
            /// DesignValue.
            /// </summary>
            public List<double> DesignValues { get; set; }
        }

        public class ConfigModel
        {
            public bool FillRandom { get; set; }
            /// <summary>
            /// The pass percentage is given as a start/end pair, a range rather than one fixed
            /// value.
            /// </summary>
            public int RandomPassPercentStart { get; set; }
            public int RandomPassPercentEnd { get; set; }
            public int RandomDecimalDigits { get; set; }
            public int Less2RandomDecimalDigits { get; set; }
        }

        public class ValueModel
        {
            /// <summary>
            /// The measured value may be null, while its design value and the OverProof flag are
            /// always present.
            /// </summary>
            public double? Value { get; set; }
            public double DesignValue { get; set; }
            public bool OverProof { get; set; }
        }
    }

    /// <summary>
    /// 填写报告单（主页及附表）
    /// </summary>
    public class HandleBaoGaoDangCommand : Command
    {
        public AxCell Cell { get; set; }
        public List<ProjectDataModel> ProjectDatas { get; set; }
        public BaoGaoDangUserData UserData { get; set; }
        /// <summary>
        /// 附表模板
        /// </summary>
        public byte[] SubPageCellTemplate { get; set; }
        /// <summary>
        /// The main-table cell is obtained through a delegate, and the sub-page template travels as
        /// raw bytes in SubPageCellTemplate.
        /// </summary>
        public XFunc<AxCell> GetMbCellFunc { get; set; }
        /// <summary>
        /// This action receives an AxCell, so the caller can fill header information into each
        /// sub-page cell.
        /// </summary>
        public Action<AxCell> SubPageFillInfoAction { get; set; }
        public XFunc<string> GetTableNameFunc { get; set; }
        public FailNumberIconType FailNumberIconType { get; set; }

        public class ProjectDataModel
        {
            public string Number { get; set; }
            /// <summary>
            /// Here the design value is nullable at both project and cell level, unlike ValueModel
            /// and the assessment ValueCellModel.
            /// </summary>
            public double? DesignValue { get; set; }
            public List<ValueCellModel> ValueCells { get; set; }
        }

        public class ValueCellModel
        {
            public double? Value { get; set; }
            public double? DesignValue { get; set; }
            public bool OverProof { get; set; }
        }
    }

    /// <summary>
    /// 填写评定表（主页及附表）
    /// </summary>
    public class HandlePingDingBiaoCommand : Command
    {
        public AxCell Cell { get; set; }
        public FailNumberIconType FailNumberIconType { get; set; }
        public List<ProjectValuesModel> ProjectValues { get; set; }

        public class ProjectValuesModel
        {
            public string Number { get; set; }
            public List<ValueCellModel> ValueCells { get; set; }
            /// <summary>
            /// This flag sits beside NameSuffix and RandomText, which are plain strings supplied
            /// per project.
            /// </summary>
            public bool IsPercentyRandom { get; set; }
            public string NameSuffix { get; set; }
            public string RandomText { get; set; }
        }

        public class ValueCellModel
        {
            public double? Value { get; set; }
            public bool OverProof { get; set; }
            public double DesignValue { get; set; }
        }
    }
}
