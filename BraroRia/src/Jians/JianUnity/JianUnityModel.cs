/*
 * Defines the unified jian model and converts each stored jian format a cell can hold into it.
 * JianUtils.GetJian looks for data in a fixed order of cell variables. It reads the first one
 * found with that format's model class and passes the result through TurnV4, TurnV3 or TurnV2.
 * These copy names and positions and rebuild amount settings as dictionaries keyed by part.
 * SaveJian writes any non-null model as JSON under global_jian_data_v41 and deletes the other jian
 * variables, so reading and then saving moves a cell onto this format. IsJian checks the same
 * variables without parsing them.
 */
using System;
using System.Collections.Generic;

namespace BraroRia.Jians.JianUnity
{
    /// 总数量
    public class AmountSetting
    {
        /// 数量设置的类型。
        public AmountSettingType Type { get; set; }
        /// 最小总抽样(检查)数量。
        public double? MinAmount { get; set; }
        /// 总抽样(检查)数量倍数。
        public double? Multiple { get; set; }
        /// 总抽样(检查)数量的数值。
        public double? Amount { get; set; }
        /// 总抽样(检查)数量可以直接使用变量设置
        public double? Amount2 { get; set; }
    }

    /// 见证取样（1.2.3+）
    public class Jian
    {
        /// 总量位置
        public NY.Cell.Models.CellPosition CapacityPosition { get; set; }
        /// 所有部位下，工程项目名字-单位
        public Dictionary<string, string> PartAndUnits { get; set; }
        /// 抽样（检查）
        public List<Project> Projects { get; set; }
    }

    public class JianUtils
    {
        /// 将V4转成Unity
        private static AmountSetting TurnV4AmountSetting(BraroRia.Jians.JianV4.AmountSetting amountSettingV4)
        {
            // A null setting maps to null, and TurnV4 stores that null as a dictionary value
            // unchanged.
            if (amountSettingV4 == null)
            {
                return null;
            }
            AmountSettingType type;
            // Each source type maps to the enum member of the same name. Any other value throws
            // ArgumentOutOfRangeException, which propagates out of GetJian.
            switch (amountSettingV4.Type)
            {
                case BraroRia.Jians.JianV4.AmountSettingType.Amount:
                    type = AmountSettingType.Amount;
                    break;
                case BraroRia.Jians.JianV4.AmountSettingType.Full:
                    type = AmountSettingType.Full;
                    break;
                case BraroRia.Jians.JianV4.AmountSettingType.Multiple:
                    type = AmountSettingType.Multiple;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Type", string.Format("amountSettingV4.Type value {0} is error.", amountSettingV4.Type));
            }
            // Amount2 is left null because the source has only Amount, MinAmount and Multiple.
            return new AmountSetting()
            {
                Type = type,
                Amount = amountSettingV4.Amount,
                MinAmount = amountSettingV4.MinAmount,
                Multiple = amountSettingV4.Multiple,
            };
        }
        /// <summary>
        /// Copies the four range values field by field; null in gives null out.
        /// </summary>
        private static RandomSetting TurnV4RandomSetting(BraroRia.Jians.JianV4.RandomSetting randomSettingV4)
        {
            if (randomSettingV4 == null)
            {
                return null;
            }
            return new RandomSetting()
            {
                StartValue = randomSettingV4.StartValue,
                EndValue = randomSettingV4.EndValue,
                MinValue = randomSettingV4.MinValue,
                MaxValue = randomSettingV4.MaxValue,
            };
        }
        private static Jian TurnV4(BraroRia.Jians.JianV4.JianV4Model jianV4)
        {
            if (jianV4 == null)
            {
                return null;
            }
            // PartAndUnits is the source dictionary itself, not a copy. Projects starts as an
            // empty list, so a source without projects still yields a non-null list.
            Jian result = new Jian()
            {
                CapacityPosition = jianV4.CapacityPosition,
                PartAndUnits = jianV4.PartAndUnits,
                Projects = new List<Project>(),
            };
            // ?.Count > 0 is false for both a null and an empty list, so either case skips the
            // loop.
            if (jianV4.Projects?.Count > 0)
            {
                foreach (BraroRia.Jians.JianV4.Project projectV4Item in jianV4.Projects)
                {
                    // Scalar fields carry over by name; the settings dictionaries are rebuilt
                    // below.
                    Project project = new Project()
                    {
                        Name = projectV4Item.Name,
                        IsPrimary = projectV4Item.IsPrimary,
                        Number = projectV4Item.Number,
                        CheckAmountPosition = projectV4Item.CheckAmountPosition,
                        MinCheckAmountPosition = projectV4Item.MinCheckAmountPosition,
                        RecordPosition = projectV4Item.RecordPosition,
                        ResultPosition = projectV4Item.ResultPosition,
                        TotalPosition = projectV4Item.TotalPosition,
                    };
                    // When the source dictionary is null or empty, the target dictionary stays
                    // null rather than empty.
                    if (projectV4Item.PartCheckAmountSettings?.Count > 0)
                    {
                        project.PartCheckAmountSettings = new Dictionary<string, AmountSetting>();
                        foreach (var kvp in projectV4Item.PartCheckAmountSettings)
                        {
                            // The keys come from another dictionary, so Add meets no duplicates
                            // here.
                            project.PartCheckAmountSettings.Add(kvp.Key, TurnV4AmountSetting(kvp.Value));
                        }
                    }
                    if (projectV4Item.PartTotalSettings?.Count > 0)
                    {
                        project.PartTotalAmountSettings = new Dictionary<string, AmountSetting>();
                        foreach (var kvp in projectV4Item.PartTotalSettings)
                        {
                            project.PartTotalAmountSettings.Add(kvp.Key, TurnV4AmountSetting(kvp.Value));
                        }
                    }
                    // The unified Project holds a single RandomSetting, so the per-part settings
                    // collapse. Each non-null value overwrites the previous one, and the last
                    // non-null entry in the dictionary's enumeration order wins. With parts A→r1,
                    // B→null and C→r3, the project ends with r3.
                    if (projectV4Item.PartRandomSettings?.Count > 0)
                    {
                        foreach (var kvp in projectV4Item.PartRandomSettings)
                        {
                            if (kvp.Value != null)
                            {
                                project.RandomSetting = TurnV4RandomSetting(kvp.Value);
                            }
                        }
                    }
                    result.Projects.Add(project);
                }
            }
            return result;
        }

        /// 将V3转成Unity
        private static AmountSetting TurnV3AmountSetting(BraroRia.Jians.JianV3.AmountSetting amountSettingV3)
        {
            // Same mapping as the V4 variant but over the JianV3 enum; unknown values throw in the
            // same way.
            if (amountSettingV3 == null)
            {
                return null;
            }
            AmountSettingType type;
            switch (amountSettingV3.Type)
            {
                case BraroRia.Jians.JianV3.AmountSettingType.Amount:
                    type = AmountSettingType.Amount;
                    break;
                case BraroRia.Jians.JianV3.AmountSettingType.Full:
                    type = AmountSettingType.Full;
                    break;
                case BraroRia.Jians.JianV3.AmountSettingType.Multiple:
                    type = AmountSettingType.Multiple;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Type", string.Format("amountSettingV3.Type value {0} is error.", amountSettingV3.Type));
            }
            return new AmountSetting()
            {
                Type = type,
                Amount = amountSettingV3.Amount,
                MinAmount = amountSettingV3.MinAmount,
                Multiple = amountSettingV3.Multiple,
            };
        }
        /// <summary>
        /// Copies the four range values; null in gives null out.
        /// </summary>
        private static RandomSetting TurnV3RandomSetting(BraroRia.Jians.JianV3.RandomSetting randomSettingV3)
        {
            if (randomSettingV3 == null)
            {
                return null;
            }
            return new RandomSetting()
            {
                StartValue = randomSettingV3.StartValue,
                EndValue = randomSettingV3.EndValue,
                MinValue = randomSettingV3.MinValue,
                MaxValue = randomSettingV3.MaxValue,
            };
        }
        private static Jian TurnV3(BraroRia.Jians.JianV3.JianV3Model jianV3)
        {
            if (jianV3 == null)
            {
                return null;
            }
            // PartAndUnits is built fresh here because the V3 model keeps one common unit plus a
            // separate list of capacity types.
            Jian result = new Jian()
            {
                CapacityPosition = jianV3.CapacityPosition,
                PartAndUnits = new Dictionary<string, string>(),
                Projects = new List<Project>(),
            };
            // The empty-string key holds the common unit and acts as the default part. Because it
            // is added first, a capacity type whose name is the empty string is skipped by the
            // check below.
            result.PartAndUnits.Add(string.Empty, jianV3.CommonTargetUnit);
            if (jianV3.CapacityTypes?.Count > 0)
            {
                foreach (BraroRia.Jians.JianV3.CapacityType capacityTypeV3Item in jianV3.CapacityTypes)
                {
                    // ContainsKey keeps Add from throwing on a repeated name, so the first unit
                    // seen for a name is kept. For types (x, m) and (x, kg), only x→m is stored.
                    if (!result.PartAndUnits.ContainsKey(capacityTypeV3Item.Name))
                    {
                        result.PartAndUnits.Add(capacityTypeV3Item.Name, capacityTypeV3Item.Unit);
                    }
                }
            }

            if (jianV3.Projects?.Count > 0)
            {
                foreach (BraroRia.Jians.JianV3.Project projectV3Item in jianV3.Projects)
                {

                    // IsPrimary comes from comparing the V3 ProjectType with Primary, and
                    // SamplePosition becomes TotalPosition.
                    Project project = new Project()
                    {
                        IsPrimary = projectV3Item.Type == BraroRia.Jians.JianV3.ProjectType.Primary,
                        Name = projectV3Item.Name,
                        Number = projectV3Item.Number,
                        CheckAmountPosition = projectV3Item.CheckAmountPosition,
                        MinCheckAmountPosition = projectV3Item.MinCheckAmountPosition,
                        RecordPosition = projectV3Item.RecordPosition,
                        ResultPosition = projectV3Item.ResultPosition,
                        TotalPosition = projectV3Item.SamplePosition,
                        RandomSetting = TurnV3RandomSetting(projectV3Item.RandomSetting),
                    };
                    // The single V3 check-amount setting goes under the empty-string key and then
                    // under each related capacity type name. All entries point at the same
                    // AmountSetting instance, so changing one changes them all. Names already
                    // present are skipped.
                    if (projectV3Item.CheckAmountSetting != null)
                    {
                        AmountSetting setting = TurnV3AmountSetting(projectV3Item.CheckAmountSetting);
                        project.PartCheckAmountSettings = new Dictionary<string, AmountSetting>();
                        project.PartCheckAmountSettings.Add(string.Empty, setting);

                        if (projectV3Item.RelationCapacityTypeNames?.Count > 0)
                        {
                            foreach (string itemStr in projectV3Item.RelationCapacityTypeNames)
                            {
                                if (!project.PartCheckAmountSettings.ContainsKey(itemStr))
                                {
                                    project.PartCheckAmountSettings.Add(itemStr, setting);
                                }
                            }
                        }
                    }
                    // Sample amounts follow the same pattern into PartTotalAmountSettings, reusing
                    // RelationCapacityTypeNames for the keys.
                    if (projectV3Item.SampleAmountSetting != null)
                    {
                        AmountSetting setting = TurnV3AmountSetting(projectV3Item.SampleAmountSetting);
                        project.PartTotalAmountSettings = new Dictionary<string, AmountSetting>();
                        project.PartTotalAmountSettings.Add(string.Empty, setting);

                        if (projectV3Item.RelationCapacityTypeNames?.Count > 0)
                        {
                            foreach (string itemStr in projectV3Item.RelationCapacityTypeNames)
                            {
                                if (!project.PartTotalAmountSettings.ContainsKey(itemStr))
                                {
                                    project.PartTotalAmountSettings.Add(itemStr, setting);
                                }
                            }
                        }
                    }
                    result.Projects.Add(project);
                }
            }
            return result;
        }

        /// 将V2转成Unity
        private static AmountSetting TurnV2AmountSetting(BraroRia.Jians.Jian.AmountParameter amountSettingV2)
        {
            // Same one-to-one enum mapping over AmountParameterType; unknown values throw.
            if (amountSettingV2 == null)
            {
                return null;
            }
            AmountSettingType type;
            switch (amountSettingV2.Type)
            {
                case BraroRia.Jians.Jian.AmountParameterType.Amount:
                    type = AmountSettingType.Amount;
                    break;
                case BraroRia.Jians.Jian.AmountParameterType.Full:
                    type = AmountSettingType.Full;
                    break;
                case BraroRia.Jians.Jian.AmountParameterType.Multiple:
                    type = AmountSettingType.Multiple;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Type", string.Format("amountSettingV2.Type value {0} is error.", amountSettingV2.Type));
            }
            return new AmountSetting()
            {
                Type = type,
                Amount = amountSettingV2.Amount,
                MinAmount = amountSettingV2.MinAmount,
                Multiple = amountSettingV2.Multiple,
            };
        }
        /// <summary>
        /// Copies the four range values; null in gives null out.
        /// </summary>
        private static RandomSetting TurnV2RandomSetting(BraroRia.Jians.Jian.RandomParameter randomSettingV3)
        {
            if (randomSettingV3 == null)
            {
                return null;
            }
            return new RandomSetting()
            {
                StartValue = randomSettingV3.StartValue,
                EndValue = randomSettingV3.EndValue,
                MinValue = randomSettingV3.MinValue,
                MaxValue = randomSettingV3.MaxValue,
            };
        }
        /// <summary>
        /// Unlike TurnV3 and TurnV4, this conversion needs the cell, because positions come from
        /// named cell variables rather than from the stored model.
        /// </summary>
        private static Jian TurnV2(BraroRia.Jians.Jian.JianModel jianV2, AxCELL50LibU.AxCell cell)
        {
            if (jianV2 == null)
            {
                return null;
            }
            // Without a 检验批容量[] variable there is no capacity position, and the whole conversion
            // returns null even when jianV2 has projects.
            var capacityPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]");
            if (capacityPosition == null)
            {
                return null;
            }
            Jian result = new Jian()
            {
                CapacityPosition = capacityPosition,
                PartAndUnits = new Dictionary<string, string>(),
                Projects = new List<Project>(),
            };
            // The single V2 capacity unit goes under the empty-string key, the same default part
            // that TurnV3 uses.
            result.PartAndUnits.Add(string.Empty, jianV2.CapacityUnit);

            if (jianV2.ProjectSettings?.Count > 0)
            {
                foreach (var projectItem in jianV2.ProjectSettings)
                {
                    // A project whose VarName resolves to no position is skipped entirely. The
                    // position found serves only as this check and is not stored.
                    var sampling = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, projectItem.VarName);
                    if (sampling == null)
                    {
                        continue;
                    }
                    // Each position is looked up from a variable name built from the project name;
                    // for a project named P, CheckAmountPosition reads 实际抽样数量[P]. Whatever each
                    // lookup returns, including null, is stored without skipping the project.
                    Project project = new Project()
                    {
                        IsPrimary = projectItem.IsPrimary,
                        Name = projectItem.Name,
                        Number = projectItem.Number,
                        RandomSetting = TurnV2RandomSetting(projectItem.RandomParameter),
                        CheckAmountPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, $"实际抽样数量[{projectItem.Name}]"),
                        MinCheckAmountPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, $"最小抽样数量[{projectItem.Name}]"),
                        RecordPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, $"检查记录[{projectItem.Name}]"),
                        ResultPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, $"检查结果[{projectItem.Name}]"),
                        TotalPosition = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, $"样本容量[{projectItem.Name}]"),
                    };
                    // V2 has no per-part settings, so each amount parameter is stored only under
                    // the empty-string key.
                    if (projectItem.CheckAmountParameter != null)
                    {
                        AmountSetting setting = TurnV2AmountSetting(projectItem.CheckAmountParameter);
                        project.PartCheckAmountSettings = new Dictionary<string, AmountSetting>();
                        project.PartCheckAmountSettings.Add(string.Empty, setting);
                    }
                    if (projectItem.SamplingAmountParameter != null)
                    {
                        AmountSetting setting = TurnV2AmountSetting(projectItem.SamplingAmountParameter);
                        project.PartTotalAmountSettings = new Dictionary<string, AmountSetting>();
                        project.PartTotalAmountSettings.Add(string.Empty, setting);
                    }
                    result.Projects.Add(project);
                }
            }
            return result;
        }


        /// <summary>
        /// Checks v41, v4, v3 and v2, then the 检验批容量[] variable, and returns true at the first
        /// non-empty string or found position. No JSON is parsed, so content that GetJian cannot
        /// read still counts.
        /// </summary>
        public static bool IsJian(AxCELL50LibU.AxCell cell)
        {
            if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v41")))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v4")))
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v3")))
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v2")))
            {
                return true;
            }
            else if (NY.Cell.CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]") != null)
            {
                return true;
            }
            return false;
        }

        public static Jian GetJian(AxCELL50LibU.AxCell cell)
        {
            // GetJian checks global_jian_data_v4 before global_jian_data_v41, so when both hold
            // content the v4 data is converted and the v41 data is ignored.
            if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v4")))
            {
                // GetJianV4Model returns null when the variable read does not succeed, and TurnV4
                // passes that null through.
                var jianV4Old = BraroRia.Jians.JianV4.JianV4Model.GetJianV4Model(cell);
                return TurnV4(jianV4Old);
            }
            else if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v41")))
            {
                // v41 content is already in the unified shape, so it is deserialized straight into
                // Jian without conversion.
                string str = NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v41");
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Jian>(str);
            }
            else if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v3")))
            {
                var jianV3Old = BraroRia.Jians.JianV3.JianV3Model.GetJianV3Model(cell);
                return TurnV3(jianV3Old);
            }
            else if (!string.IsNullOrEmpty(NY.Cell.CellUtils.GetStringVarContent(cell, "global_jian_data_v2")))
            {
                var jianV2Old = BraroRia.Jians.Jian.JianModel.GetJianModel(cell);
                return TurnV2(jianV2Old, cell);
            }
            else if (NY.Cell.CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]") != null)
            {
                // Here no JSON variable exists, only the 检验批容量[] variable.
                // Ver1.JianUtils.GetJianDataFromV1 builds a JianModel first, which is then
                // converted like stored v2 data.
                BraroRia.Jians.Jian.JianModel currentJianV2 = BraroRia.Jians.Ver1.JianUtils.GetJianDataFromV1(cell);
                return TurnV2(currentJianV2, cell);
            }
            // Null means none of the checked variables held jian data.
            return null;
        }
        /// 保存
        public static void SaveJian(AxCELL50LibU.AxCell cell, Jian jian)
        {
            // A null model returns before anything is written or deleted.
            if (jian == null)
            {
                return;
            }
            // The unified JSON is written first, then every other jian variable is deleted,
            // including global_jian_tf_data. Afterwards GetJian reaches only the v41 data, and
            // JianTFUtils.IsJian returns false.
            cell.DefineStringVar("global_jian_data_v41", Newtonsoft.Json.JsonConvert.SerializeObject(jian));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v4"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v3"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v2"));
            cell.DeleteVar(cell.GetIndex("检验批容量[]"));
            cell.DeleteVar(cell.GetIndex("global_jian_tf_data"));
        }
        /// 清除
        public static void ClearJian(AxCELL50LibU.AxCell cell)
        {
            // Deletes the same six variables that JianTFUtils.ClearJian removes.
            cell.DeleteVar(cell.GetIndex("global_jian_data_v41"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v4"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v3"));
            cell.DeleteVar(cell.GetIndex("global_jian_data_v2"));
            cell.DeleteVar(cell.GetIndex("检验批容量[]"));
            cell.DeleteVar(cell.GetIndex("global_jian_tf_data"));

        }
    }

    /// <summary>
    /// Unified project. Amount settings are keyed by part name; the V2 and V3 converters use the
    /// empty string as the default part.
    /// </summary>
    public class Project
    {
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// One per project; TurnV4 keeps the last non-null per-part setting.
        /// </summary>
        public RandomSetting RandomSetting { get; set; }
        /// <summary>
        /// Null when the source had no matching setting; the converters never leave an empty
        /// dictionary here.
        /// </summary>
        public Dictionary<string, AmountSetting> PartTotalAmountSettings { get; set; }
        public Dictionary<string, AmountSetting> PartCheckAmountSettings { get; set; }
        /// <summary>
        /// Filled from the V4 TotalPosition, the V3 SamplePosition or the V2 样本容量[name] variable.
        /// </summary>
        public NY.Cell.Models.CellPosition TotalPosition { get; set; }
        public NY.Cell.Models.CellPosition MinCheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition CheckAmountPosition { get; set; }
        public NY.Cell.Models.CellPosition RecordPosition { get; set; }
        public NY.Cell.Models.CellPosition ResultPosition { get; set; }

        /// 自选项目（1.2.3+） 多位置存放记录（预留）
        public List<RandomItem> RandomAreas { get; set; }
        /// 自选项目（1.2.3+） 合格数量 
        public NY.Cell.Models.CellPosition PassAmountPosition { get; set; }

        /// 多维度随机数项目明细 自选项目（1.2.3+）
        public NY.Cell.Models.CellPosition MultiRandomSettingPosition { get; set; }

        /// 自选项目（1.2.3+） 多维度随机数配置（代码生成）
        public List<Random2Setting> MultiRandomSettings { get; set; }
    }

    /// 自选项目（jian_tf_data {"RandomAreas":[]}）
    /// 多维度检查明细
    /// 多维度随机数明细
    public class RandomItem
    {
        /// 比如 1-5, 1-1 -(1)
        public NY.Cell.Models.CellArea RandomArea { get; set; }

        /// 合格点数  比如 2,2
        public NY.Cell.Models.CellPosition PassNumberCellPosition { get; set; }
        /// 合格率    比如 0.2,0.2
        public NY.Cell.Models.CellPosition PassRateCellPosition { get; set; }
        /// 检查点数  比如 10
        public NY.Cell.Models.CellPosition CheckNumberCellPosition { get; set; }
    }

    /// 多维度配置参数模型 自选项目（1.2.3+）
    public class Random2Setting
    {
        /// 自选项目模板值变化前提 "目标值变化前提":{"LinkCell":"23","AllowMinValue":25,"AllowMaxValue":30,"OverweightMultiples":50,"LimitedMinValue":true,"LimitedMaxValue":true}
        public NY.Cell.Models.CellPosition LinkPosition { get; set; }
        /// 可接受范围（min-max）
        public double AllowMinValue { get; set; }
        /// <summary>
        /// Pairs with AllowMinValue to form the accepted range.
        /// </summary>
        public double AllowMaxValue { get; set; }
        /// 超重倍数
        public double OverweightMultiples { get; set; }
        /// 是否限制下限
        public bool LimitedMinValue { get; set; }
        /// 是否限制上限
        public bool LimitedMaxValue { get; set; }

    }

    /// <summary>
    /// Same four range fields as the V2, V3 and V4 random settings, copied across by the
    /// Turn*RandomSetting methods.
    /// </summary>
    public class RandomSetting
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
