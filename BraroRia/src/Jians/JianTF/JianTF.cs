/*
 * Keeps a JianTF model as JSON in the cell string variable global_jian_tf_data. IsJian reports
 * whether that variable holds non-empty text, and GetJian deserializes it or returns null.
 * SaveJian writes it and deletes the other jian variables, and ClearJian deletes all of them
 * including its own. JianUtils.SaveJian in turn deletes global_jian_tf_data, so saving through
 * either class leaves only that class's data on the cell.
 */
using System.Collections.Generic;

namespace BraroRia.Jians.JianTF
{
    /// <summary>
    /// Top-level stored model holding one capacity position, a part-to-unit map and the project
    /// list, serialized as a whole.
    /// </summary>
    public class JianTF
    {
        // 总量位置
        public NY.Cell.Models.CellPosition CapacityPosition { get; set; }
        /// 所有部位下，工程项目名字-单位
        public Dictionary<string, string> PartAndUnits { get; set; }
        /// 抽样（检查）
        public List<Project> Projects { get; set; }
    }

    public class JianTFUtils
    {
        /// <summary>
        /// True only when global_jian_tf_data has non-empty content; the other jian variables are
        /// not consulted.
        /// </summary>
        public static bool IsJian(AxCELL50LibU.AxCell cell)
        {
            if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_tf_data")))
            {
                return true;
            }

            return false;
        }
        public static JianTF GetJian(AxCELL50LibU.AxCell cell)
        {
            string str = NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_tf_data");
            if (!string.IsNullOrEmpty(str))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<JianTF>(str);
            }
            return null;
        }
        /// 保存
        public static void SaveJian(AxCELL50LibU.AxCell cell, JianTF jian)
        {
            // A null model returns before anything is written or deleted, so existing data stays
            // as it was.
            if (jian == null)
            {
                return;
            }
            cell.DefineStringVar("global_jian_tf_data", Newtonsoft.Json.JsonConvert.SerializeObject(jian));
            // After these deletions, JianUtils.IsJian and GetJian no longer find another jian
            // format on this cell next to the one just written.
            cell.DeleteVar(cell.GetIndex("global_jian_data_v41"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v4"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v3"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v2"));
            cell.DeleteVar(cell.GetIndex("检验批容量[]"));
        }
        /// 清除
        public static void ClearJian(AxCELL50LibU.AxCell cell)
        {
            cell.DeleteVar(cell.GetIndex("global_jian_data_v41"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v4"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v3"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v2"));
            cell.DeleteVar(cell.GetIndex("检验批容量[]"));
            // Unlike SaveJian, this also deletes global_jian_tf_data itself, so IsJian returns
            // false afterwards.
            cell.DeleteVar(cell.GetIndex("global_jian_tf_data"));

        }
    }

    /// <summary>
    /// Per-project settings together with the cell positions the project refers to; serialized as
    /// part of JianTF.Projects.
    /// </summary>
    public class Project
    {
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public string Number { get; set; }
        public bool IsCheckAll { get; set; }
        public bool IsReserve { get; set; }
        public ResultFormat ResultFormat { get; set; }

        public RandomSetting RandomSetting { get; set; }
        public List<string> RelationParts { get; set; }
        public NY.Cell.Models.CellPosition RecordPosition { get; set; }
        public NY.Cell.Models.CellPosition AmountPosition { get; set; }
        public NY.Cell.Models.CellPosition CheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition AmountTotalPosition { get; set; }
        public NY.Cell.Models.CellPosition CheckAmountTotalPosition { get; set; }
        public NY.Cell.Models.CellPosition UnqualifiedAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition ResultPosition { get; set; }
        public NY.Cell.Models.CellPosition MinCheckAmountPosition { get; set; }
    }

    public class ResultFormat
    {
        public string QualifiedContent { get; set; }
        public string UnqualifiedContent { get; set; }
    }

    public class RandomSetting
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
