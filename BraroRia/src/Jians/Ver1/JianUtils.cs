/*
 * Reads an inspection-lot description out of a V1 AxCell by looking at its named cell variables
 * and the link data stored with them. GetJianDataFromV1 first takes the capacity unit from the
 * "检验批容量[]" cell's AChangeAddB formula. It then groups variables of the form "item[主控项目]" or
 * "item[一般项目]" into project settings. For each item it reads the raw CellLinkModel for its number
 * and random range, and looks for a "最小抽样数量[item]" variable whose AMultiplyB formula sets the
 * sampling amount; the two nested model classes turn formula text into typed values.
 */
using AxCELL50LibU;
using BraroRia.Formulas;
using BraroRia.Jians.Jian;
using BraroRia.Links;
using BraroRia.Utils;
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Utils;
using System;
using System.Collections.Generic;

namespace BraroRia.Jians.Ver1 {
    class JianUtils {
        /// <summary>
        /// Parses RandomNum as exactly four ';'-separated doubles in start, end, min, max order, so
        /// "1;10;0.5;2" yields 1, 10, 0.5 and 2. Any other part count or any unparsable part gives
        /// false with all four outputs zeroed. A null input is treated as empty, which splits into
        /// one part and fails.
        /// </summary>
        private static bool SplitRandomString(string random, out double startValue, out double endValue, out double minValue, out double maxValue) {
            string[] strs = (random ?? string.Empty).Split(";".ToCharArray());
            if (strs?.Length == 4) {
                if (double.TryParse(strs[0], out startValue) && double.TryParse(strs[1], out endValue) && double.TryParse(strs[2], out minValue) && double.TryParse(strs[3], out maxValue)) {
                    return true;
                }
            }
            startValue = endValue = minValue = maxValue = 0;
            return false;
        }

        /// <summary>
        /// Splits a name of the shape "name[attribute]": for "AB[C]" the '[' is at 2 and the ']' at
        /// 4, so it cuts index 0 to 1 for the name and 3 to 3 for the attribute. A missing '[' or
        /// later ']' gives false with both outputs null, and an empty cut name also gives false.
        /// The attribute may be empty, as in "检验批容量[]", and text after ']' is ignored.
        /// </summary>
        private static bool TrySplitVarName(string varName, out string name, out string attribute) {
            name = null;
            attribute = null;
            if (string.IsNullOrEmpty(varName)) {
                return false;
            }
            int beginIndex = varName.IndexOf("[");
            if (beginIndex == -1) {
                return false;
            }
            int endIndex = varName.IndexOf("]", beginIndex);
            if (endIndex == -1) {
                return false;
            }
            name = StringUtils.CutByIndex(varName, 0, beginIndex - 1);
            if (string.IsNullOrEmpty(name)) {
                return false;
            }
            attribute = StringUtils.CutByIndex(varName, beginIndex + 1, endIndex - 1);
            return true;
        }
        /// <summary>
        /// 该cell是否是V1的检验批
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static bool IsJian(AxCell cell) {
            // The marker variable only has to resolve to a position; its content is not read.
            return CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]") != null;
        }
        /// <summary>
        /// 从V1的Cell解析检验批项目
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static JianModel GetJianDataFromV1(AxCell cell) {
            // Non-V1 cells give null, so callers must check the result.
            if (!IsJian(cell)) {
                return null;
            }
            // The unit comes from the first formula on the capacity cell that parses as
            // AChangeAddB; with no link model or no such formula it stays empty.
            var capacityPos = CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]");
            string unit = string.Empty;
            if (capacityPos != null) {
                var m = LinkUtils.GetCellLinkModel(cell, capacityPos);
                if (m != null && m.Formula != null) {
                    foreach (var formula in m.Formula) {
                        var m1 = AChangeAddBModel.Analyze(formula);
                        if (m1 != null) {
                            unit = m1.Unit;
                            break;
                        }
                    }
                }
            }

            JianModel jianModel = new JianModel() {
                CapacityUnit = unit,
                ProjectSettings = new List<ProjectSettingModel>()
            };
            // First pass maps each item name to whether it is primary. Only cell variables with a
            // position and one of the two attributes count, and the first such variable for a name
            // decides; entries such as "最小抽样数量[item]" are ignored here.
            var varInfos = CellUtils.GetVarInfos(cell);
            Dictionary<string,bool> checkItemDic = new Dictionary<string, bool>();
            foreach (var varInfo in varInfos) {
                if (varInfo.Type != VarType.CellVar) {
                    continue;
                }
                var position = CellUtils.GetCellPositionByCellVar(cell, varInfo.Name);
                if (position == null) {
                    continue;
                }
                string itemName;
                string attrName;
                if (!TrySplitVarName(varInfo.Name, out itemName, out attrName)) {
                    continue;
                }
                if (string.IsNullOrEmpty(itemName)) {
                    continue;
                }
                if (checkItemDic.ContainsKey(itemName)) {
                    continue;
                }
                if (attrName == "主控项目") {
                    checkItemDic.Add(itemName, true);
                } else if (attrName == "一般项目") {
                    checkItemDic.Add(itemName, false);
                }
            }

            // Second pass builds one ProjectSettingModel per collected item, rebuilding the exact
            // variable name so its position and link data can be read back.
            foreach (var varInfo in checkItemDic) {
                string itemName = varInfo.Key;
                bool isPriamry = varInfo.Value;
                string checkItemVarName = itemName + "[" + (isPriamry ? "主控项目" : "一般项目") + "]";
                var pos = CellUtils.GetCellPositionByCellVar(cell, checkItemVarName);
                if (pos == null) {
                    continue;
                }
                // CellLinkModel is read directly here; a LinkModel from GetCellLinkModel would not
                // carry No or RandomNum.
                var itemModel = LinkUtils.CellLinkModel.Get(cell, pos);
                ProjectSettingModel proj = new ProjectSettingModel() {
                    VarName = checkItemVarName,
                    IsPrimary = isPriamry,
                    Name = itemName,
                    Number = itemModel?.No
                };
                if (itemModel != null) {
                    double startValue, endValue, minValue, maxValue;
                    // RandomParameter is set only when RandomNum parses as four numbers; otherwise
                    // it stays unset.
                    if (SplitRandomString(itemModel.RandomNum, out startValue, out endValue, out minValue, out maxValue)) {
                        proj.RandomParameter = new RandomParameter() {
                            StartValue = startValue,
                            EndValue = endValue,
                            MinValue = minValue,
                            MaxValue = maxValue
                        }; 
                    }
                }

                // Scans all variables again for names whose bracket part equals this item, so
                // "最小抽样数量[item]" is matched through its attribute; other prefixes with the same
                // attribute are passed over at the name check below.
                foreach (var varInfo1 in varInfos) {
                    if (varInfo1.Type != VarType.CellVar) {
                        continue;
                    }
                    string itemName1;
                    string attrName1;
                    if (!TrySplitVarName(varInfo1.Name, out itemName1, out attrName1)) {
                        continue;
                    }
                    if (string.IsNullOrEmpty(itemName1)) {
                        continue;
                    }
                    if (attrName1 != itemName) {
                        continue;
                    }
                    var position1 = CellUtils.GetCellPositionByCellVar(cell, varInfo1.Name);
                    if (position1 == null) {
                        continue;
                    }
                    if (itemName1 == "最小抽样数量") {
                        var varModel = LinkUtils.GetCellLinkModel(cell, position1);
                        if (varModel != null && varModel.Formula != null) {
                            foreach (var formula in varModel.Formula) {
                                var m = AMultiplyBModel.Analyze(formula);
                                if (m != null) {
                                    // The first AMultiplyB formula decides the type: a full check
                                    // wins, then a fixed number, then a multiple with its minimum,
                                    // and a parsed formula with none of these also becomes Full. A
                                    // parameter "3" gives Amount 3, while "0.5" leaves CheckNumber
                                    // empty and falls through to Full.
                                    proj.CheckAmountParameter = new AmountParameter();
                                    if (m.IsCheckFull == true) {
                                        proj.CheckAmountParameter.Type = AmountParameterType.Full;
                                    } else if (m.CheckNumber != null) {
                                        proj.CheckAmountParameter.Type = AmountParameterType.Amount;
                                        proj.CheckAmountParameter.Amount = m.CheckNumber.Value;
                                    } else if (m.CheckMultiple != null) {
                                        proj.CheckAmountParameter.Type = AmountParameterType.Multiple;
                                        proj.CheckAmountParameter.Multiple = m.CheckMultiple.Value;
                                        proj.CheckAmountParameter.MinAmount = m.MinCheckNumber;
                                    } else {
                                        proj.CheckAmountParameter.Type = AmountParameterType.Full;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                jianModel.ProjectSettings.Add(proj);
            }
            return jianModel;
        }
        /// <summary>
        /// Parsed AChangeAddB formula: the position from the first parameter and an optional unit
        /// from the second.
        /// </summary>
        class AChangeAddBModel {
            public int Sheet { get; set; }
            public int Row { get; set; }
            public int Col { get; set; }
            public string Unit { get; set; }
            public static AChangeAddBModel Analyze(string text) {
                string name;
                string[] parameters;
                // The type name is compared case-insensitively; no parameters or an unparsable
                // first position give null, while a missing second parameter only leaves Unit
                // null.
                if (!FormulaUtils.SplitTypeAndParameters(text, out name, out parameters)) {
                    return null;
                }
                if (!"AChangeAddB".Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return null;
                }
                if (parameters == null || parameters.Length == 0) {
                    return null;
                }
                var model = new AChangeAddBModel();
                int sheet;
                int col;
                int row;
                if (!FormulaUtils.SplitPosition(parameters[0], out sheet, out col, out row)) {
                    return null;
                }
                model.Sheet = sheet;
                model.Col = col;
                model.Row = row;
                if (parameters.Length >= 2) {
                    model.Unit = parameters[1];
                }
                return model;
            }
        }
        /// <summary>
        /// Parsed AMultiplyB formula: the referenced position plus at most one sampling rule read
        /// from the second parameter.
        /// </summary>
        class AMultiplyBModel {
            public int Sheet { get; set; }
            public int Row { get; set; }
            public int Col { get; set; }
            public bool? IsCheckFull { get; set; }
            public double? CheckNumber { get; set; }
            public double? CheckMultiple { get; set; }
            public double? MinCheckNumber { get; set; }
            /// <summary>
            /// Formats the rule back with the same precedence Analyze sets: "全" for a full check,
            /// the plain number, or "multiple&lt;min", e.g. "0.1&lt;5" for CheckMultiple 0.1 and
            /// MinCheckNumber 5; empty when nothing is set.
            /// </summary>
            public string GetParameter() {
                if (IsCheckFull == true) {
                    return "全";
                }else if (CheckNumber != null) {
                    return CheckNumber.Value.ToString();
                }else if (MinCheckNumber!=null&&CheckMultiple!=null) {
                    return string.Format("{0}<{1}", CheckMultiple.Value, MinCheckNumber.Value);
                } else {
                    return string.Empty;
                }
            }
            public static AMultiplyBModel Analyze(string text) {
                string name;
                string[] parameters;
                if (!FormulaUtils.SplitTypeAndParameters(text, out name, out parameters)) {
                    return null;
                }
                if (!"AMultiplyB".Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return null;
                }
                if (parameters == null || parameters.Length == 0) {
                    return null;
                }
                var model = new AMultiplyBModel();
                int sheet;
                int col;
                int row;
                if (!FormulaUtils.SplitPosition(parameters[0], out sheet, out col, out row)) {
                    return null;
                }
                model.Sheet = sheet;
                model.Col = col;
                model.Row = row;
                if (parameters.Length >= 2) {
                    // The trimmed parameter is read in order: a leading "全" marks a full check,
                    // any '<' means a multiple with minimum, and anything else is tried as a
                    // number.
                    string paramterText = StringUtils.Trim(parameters[1]);
                    if (!string.IsNullOrEmpty(paramterText)) {
                        if (paramterText.StartsWith("全")) {
                            model.IsCheckFull = true;
                        } else if (paramterText.IndexOf("<") != -1) {
                            double multiple, minCheckNumber;
                            // A '<' text that SplitMutipleAndMinValue cannot parse rejects the
                            // whole formula, unlike a bad plain number, which only leaves the rule
                            // empty.
                            if (!FormulaUtils.SplitMutipleAndMinValue(paramterText, out multiple, out minCheckNumber)) {
                                return null;
                            }
                            model.CheckMultiple = multiple;
                            model.MinCheckNumber = minCheckNumber;
                        } else {
                            double checkNumber;
                            if (double.TryParse(paramterText, out checkNumber)) {
                                // Numbers below 1 are not kept, so "0.5" or "0" leave CheckNumber
                                // null and the model carries no rule.
                                if (checkNumber >= 1) {
                                    model.CheckNumber = checkNumber;
                                }
                            }
                        }
                    }
                }
                return model;
            }
        }
    }
}
