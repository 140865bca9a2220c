/*
 * Holds the jian data stored as JSON under global_jian_data_v3, with static helpers to read,
 * write, delete and detect it. JianUtils.TurnV3 consumes this model. The common unit and capacity
 * types become part units, and each project's single amount settings are spread over its related
 * capacity type names.
 */
using AxCELL50LibU;
using System;
using System.Collections.Generic;

namespace BraroRia.Jians.JianV3
{
    internal class JianV3Model
    {
        public NY.Cell.Models.CellPosition CapacityPosition { get; set; }
        public List<CapacityType> CapacityTypes { get; set; }
        public string CommonTargetUnit { get; set; }
        public List<Project> Projects { get; set; }

        public static JianV3Model GetJianV3Model(AxCell cell)
        {
            string v3Data = null;
            // Parsing happens only when GetStringVar reports success. Null text is replaced by an
            // empty string before parsing, and empty content yields null.
            bool result = cell.GetStringVar("global_jian_data_v3", ref v3Data);
            if (result)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<JianV3Model>(v3Data ?? string.Empty);
            }
            return null;
        }

        public static void SaveJianV3Model(AxCell cell, JianV3Model model)
        {
            // A null model writes an empty string, which IsV3 and JianUtils.IsJian treat as no
            // data.
            string v3Data = string.Empty;
            if (model != null)
            {
                v3Data = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            }
            cell.DefineStringVar("global_jian_data_v3", v3Data);
        }

        public static void RemoveJianV3Model(AxCell cell)
        {
            int index = cell.GetIndex("global_jian_data_v3");
            cell.DeleteVar(index);
        }

        public static bool IsV3(AxCell cell)
        {
            return !string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v3"));
        }
    }

    internal class CapacityType
    {
        public string Name { get; set; }
        public string Unit { get; set; }
    }

    internal class Project
    {
        /// <summary>
        /// Compared with ProjectType.Primary during conversion to set IsPrimary.
        /// </summary>
        public ProjectType Type { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Becomes TotalPosition in the unified Project.
        /// </summary>
        public NY.Cell.Models.CellPosition SamplePosition { get; set; }
        public NY.Cell.Models.CellPosition MinCheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition CheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition RecordPosition { get; set; }
        public NY.Cell.Models.CellPosition ResultPosition { get; set; }
        public AmountSetting SampleAmountSetting { get; set; }
        public AmountSetting CheckAmountSetting { get; set; }
        public RandomSetting RandomSetting { get; set; }
        /// <summary>
        /// Names of capacity types that receive shared references to this project's amount settings
        /// in the unified model.
        /// </summary>
        public List<string> RelationCapacityTypeNames { get; set; }
    }

    internal class AmountSetting
    {
        public AmountSettingType Type { get; set; }
        public double? MinAmount { get; set; }
        public double? Multiple { get; set; }
        public double? Amount { get; set; }
    }

    internal class RandomSetting
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
