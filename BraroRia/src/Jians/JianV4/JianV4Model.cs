/*
 * Holds the jian data stored as JSON under global_jian_data_v4, with static helpers to read,
 * write, delete and detect it. Its per-part dictionaries of total, check-amount and random
 * settings feed JianUtils.TurnV4. TurnV4 keeps the first two as dictionaries and reduces the
 * random settings to a single one.
 */
using AxCELL50LibU;
using System;
using System.Collections.Generic;

namespace BraroRia.Jians.JianV4
{
    internal class JianV4Model
    {
        public NY.Cell.Models.CellPosition CapacityPosition { get; set; }
        public Dictionary<string, string> PartAndUnits { get; set; }
        public List<Project> Projects { get; set; }

        public static JianV4Model GetJianV4Model(AxCell cell)
        {
            string v4Data = null;
            // Parses only when GetStringVar reports success; null text becomes an empty string,
            // which parses to null.
            bool result = cell.GetStringVar("global_jian_data_v4", ref v4Data);
            if (result)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<JianV4Model>(v4Data ?? string.Empty);
            }
            return null;
        }

        public static void SaveJianV4Model(AxCell cell, JianV4Model model)
        {
            // A null model writes an empty string, which IsV4 and JianUtils.GetJian treat as
            // absent.
            string v4Data = string.Empty;
            if (model != null)
            {
                v4Data = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            }
            cell.DefineStringVar("global_jian_data_v4", v4Data);
        }

        public static void RemoveJianV4Model(AxCell cell)
        {
            int index = cell.GetIndex("global_jian_data_v4");
            cell.DeleteVar(index);
        }

        public static bool IsV4(AxCell cell)
        {
            return !string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v4"));
        }
    }

    internal class Project
    {
        public bool IsPrimary { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public NY.Cell.Models.CellPosition TotalPosition { get; set; }
        public NY.Cell.Models.CellPosition MinCheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition CheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition RecordPosition { get; set; }
        public NY.Cell.Models.CellPosition ResultPosition { get; set; }
        /// <summary>
        /// Copied into PartTotalAmountSettings during conversion, keyed by part name.
        /// </summary>
        public Dictionary<string, AmountSetting> PartTotalSettings { get; set; }
        public Dictionary<string, AmountSetting> PartCheckAmountSettings { get; set; }
        /// <summary>
        /// Only the last non-null entry survives conversion to the unified Project.
        /// </summary>
        public Dictionary<string, RandomSetting> PartRandomSettings { get; set; }
    }

    internal class RandomSetting
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }

    internal class AmountSetting
    {
        public AmountSettingType Type { get; set; }
        public double? MinAmount { get; set; }
        public double? Multiple { get; set; }
        public double? Amount { get; set; }
    }
}
