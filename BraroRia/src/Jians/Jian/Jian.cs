/*
 * Stores a JianModel as JSON in the cell string variable global_jian_data_v2, and reads, removes
 * or detects it there. GetJianModel deserializes whatever the variable holds and SaveJianModel
 * writes it back. IsV2 reports whether the variable has non-empty content, so saving a null model
 * leaves an empty variable that IsV2 treats as absent.
 */
using AxCELL50LibU;
using System;
using System.Collections.Generic;

namespace BraroRia.Jians.Jian
{
    internal class JianModel
    {
        public List<ProjectSettingModel> ProjectSettings { get; set; }
        public string CapacityUnit { get; set; }

        public static JianModel GetJianModel(AxCell cell)
        {
            string json = null;
            bool result = cell.GetStringVar("global_jian_data_v2", ref json);
            if (result)
            {
                // json ?? string.Empty keeps null out of DeserializeObject, which rejects a null
                // argument; empty text there yields null rather than a model.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<JianModel>(json ?? string.Empty);
            }
            return null;
        }

        public static void SaveJianModel(AxCell cell, JianModel model)
        {
            string value = string.Empty;
            if (model != null)
            {
                value = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            }
            cell.DefineStringVar("global_jian_data_v2", value);
        }

        public static void RemoveJianModel(AxCell cell)
        {
            cell.DeleteVar(cell.GetIndex("global_jian_data_v2"));

            // Also deletes the 检验批容量[] variable, which JianUtils.IsJian and GetJian use to detect
            // and locate data when no JSON variable holds any.
            cell.DeleteVar(cell.GetIndex("检验批容量[]"));
        }

        public static bool IsV2(AxCell cell)
        {
            return !string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v2"));
        }
    }

    internal class ProjectSettingModel
    {
        public string VarName { get; set; }
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public string Number { get; set; }
        public Jian.CheckTextParameter CheckTextParameter { get; set; }
        public Jian.RandomParameter RandomParameter { get; set; }
        public Jian.AmountParameter CheckAmountParameter { get; set; }
        public Jian.AmountParameter SamplingAmountParameter { get; set; }
    }

    internal class RandomParameter
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
