/*
 * Plain data models for the 报告单 and 评定表 settings, which are stored as JSON in the table's string
 * variables and read back into objects by GongLuUtils, plus the data a user enters in a 报告单. The
 * models have no logic and no defaults. Lists, dictionaries and positions stay null unless the
 * JSON supplies them, so every reader must check them. Both settings types key their point-count
 * settings by capacity number.
 */
using System.Collections.Generic;
using AxCELL50LibU;
using NY.Cell.Models;

namespace BraroRia.GongLus
{
    /// <summary>
    /// 应测点数设置：Amount 为固定点数，Multiple 为容量×倍数（不少于 MinAmount）
    /// </summary>
    public class AmountSetting
    {
        /// <summary>
        /// Type says which of the nullable values below applies: Amount for a fixed count, or
        /// Multiple with MinAmount for a count taken from the capacity.
        /// </summary>
        public AmountSettingType Type { get; set; }
        public double? Amount { get; set; }
        public double? Multiple { get; set; }
        public double? MinAmount { get; set; }
    }

    /// <summary>
    /// 实测值随机范围：Start～End 为合格范围，Min～Max 为允许生成的范围；IsPercenty 时按设计值的百分比
    /// </summary>
    public class RandomSetting
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public bool IsPercenty { get; set; }
    }

    /// <summary>
    /// 报告单的一个检查项
    /// </summary>
    public class BaoGaoDangProject
    {
        public string Number { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        public string ValueDescription { get; set; }
        public BaoGaoDangValueAreaType ValueAreaType { get; set; }
        public CellArea RandomArea { get; set; }
        public CellPosition Position { get; set; }
        public CellPosition DesignValuePosition { get; set; }
        public CellPosition RandomTextPosition { get; set; }
        public CellPosition NameSuffixPosition { get; set; }
        /// <summary>
        /// 容量编号 -> 点数设置
        /// </summary>
        public Dictionary<string, AmountSetting> CapacityAmountSettings { get; set; }
    }

    /// <summary>
    /// 报告单设置
    /// </summary>
    public class BaoGaoDangModel
    {
        public List<BaoGaoDangProject> Projects { get; set; }
    }

    /// <summary>
    /// 评定表的一个检查项
    /// </summary>
    public class PingDingBiaoProject
    {
        public string Number { get; set; }
        public CellArea RandomArea { get; set; }
        public CellPosition RecordPosition { get; set; }
        public CellPosition AverageValuePosition { get; set; }
        public CellPosition PassRatePosition { get; set; }
        public CellPosition PassDescriptionPosition { get; set; }
        public CellPosition NameSuffixPosition { get; set; }
        public CellPosition RandomTextPosition { get; set; }
        public CellPosition SubPageNameSuffixPosition { get; set; }
        public CellPosition SubPageRandomTextPosition { get; set; }
        /// <summary>
        /// Keyed by capacity number, the same way as in BaoGaoDangProject.
        /// </summary>
        public Dictionary<string, AmountSetting> CapacityAmountSettings { get; set; }
    }

    /// <summary>
    /// 评定表设置
    /// </summary>
    public class PingDingBiaoModel
    {
        public List<PingDingBiaoProject> Projects { get; set; }
        public string Table2FormTotalSheetNoteValue { get; set; }
        public string Table2FormStartSheetNoteValue { get; set; }
    }

    /// <summary>
    /// 报告单、评定表的设置以 JSON 保存在表格的字符串变量中
    /// </summary>
    public static class GongLuUtils
    {
        /// <summary>
        /// The JSON is looked up by these names. A table whose variable has another name reads as
        /// having no settings, so the getters return null.
        /// </summary>
        public const string BaoGaoDangVarName = "global_gonglu_baogaodang";
        public const string PingDingBiaoVarName = "global_gonglu_pingdingbiao";

        /// <summary>
        /// 没有设置时返回null；throwIfInvalid 为 true 时设置内容无法读取则抛出 BizException，否则返回null
        /// </summary>
        public static BaoGaoDangModel GetBaoGaoDang(AxCell cell, bool throwIfInvalid)
        {
            // The title starts the BizException message, giving 报告单设置无法读取.
            return Get<BaoGaoDangModel>(cell, BaoGaoDangVarName, throwIfInvalid, "报告单设置");
        }

        public static PingDingBiaoModel GetPingDingBiao(AxCell cell, bool throwIfInvalid)
        {
            return Get<PingDingBiaoModel>(cell, PingDingBiaoVarName, throwIfInvalid, "评定表设置");
        }

        /// <summary>
        /// A missing or empty variable always gives null, whatever throwIfInvalid says. Only JSON
        /// that fails to parse reaches the throwIfInvalid choice.
        /// </summary>
        private static T Get<T>(AxCell cell, string varName, bool throwIfInvalid, string title) where T : class
        {
            var json = NY.Cell.CellUtils.GetStringVarContent(cell, varName);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                // Newtonsoft matches property names without regard to case and leaves properties
                // missing from the JSON at their defaults, which is null for these models.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // Only JsonException is caught; any other exception passes through.
                if (throwIfInvalid)
                {
                    throw new NY.Common.Exceptions.BizException(title + "无法读取");
                }
                return null;
            }
        }
    }
}

namespace BraroRia.GongLus.UserDatas
{
    /// <summary>
    /// 报告单中用户填写的内容
    /// </summary>
    public class BaoGaoDangUserData
    {
        public List<ProjectDataModel> ProjectDatas { get; set; }

        public class ProjectDataModel
        {
            public string Number { get; set; }
            public string NameSuffix { get; set; }
            public string UserRandomText { get; set; }
        }
    }
}
