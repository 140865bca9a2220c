/*
 * Defines a formula model for one rectangular cell area with an allowed value range. Analyze
 * parses the eleven-parameter SinglePingDing text into a model, and SerializeFormula writes it
 * back in the same order. Execute collects the target positions and either fills them with random
 * numbers, of which a computed share falls inside the range, or clears them. It then calls
 * UpdateRandomCellStyle to mark failing cells and UpdateStatInfo to write the test count, pass
 * count and pass rate into cells found through variable names built from the area.
 * UpdateAveratePassRate pools the areas of all SinglePingDing and MultiplePingDing link formulas
 * into one overall pass rate.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using BraroRia.Links;
using BraroRia.Utils;

namespace BraroRia.Formulas
{
    /// <summary>
    /// The instance properties hold the area and limits that Execute reads. The static helpers take
    /// the area and limits as arguments, so other code can restyle or recount an area without
    /// running a fill.
    /// </summary>
    public class SinglePingDingModel : FormulaModelBase
    {
        /// <summary>
        /// Sentinel overweight factor. Execute treats a 0–0 range with both sides limited and
        /// OverweightMultiples equal to this value as a request to clear the area instead of
        /// filling it.
        /// </summary>
        private const double NoPassMultiple = 1.5;


        #region 静态方法

        /// <summary>
        /// The name combines the sheet and the four corner coordinates, so each area has its own
        /// pass-rate variable. For example, sheet 1 with columns 2–6 on row 3 gives
        /// "1&amp;合格率[2,3,6,3]". UpdateStatInfo finds the target cell by this exact name, and
        /// UpdateAveratePassRate2 searches for the "&amp;合格率[" part.
        /// </summary>
        private static string GetPassRateVarName(int sheet, int startCol, int startRow, int endCol, int endRow)
        {
            return string.Format("{0}&合格率[{1},{2},{3},{4}]", sheet, startCol, startRow, endCol, endRow);
        }

        /// <summary>
        /// The pass-count name has 数量 between 合格率 and the bracket, so the "&amp;合格率[" substring
        /// search in UpdateAveratePassRate2 does not pick it up.
        /// </summary>
        private static string GetPassNumberVarName(int sheet, int startCol, int startRow, int endCol, int endRow)
        {
            return string.Format("{0}&合格率数量[{1},{2},{3},{4}]", sheet, startCol, startRow, endCol, endRow);
        }

        /// <summary>
        /// Name of the variable whose cell receives the number of numeric (tested) cells in the
        /// area.
        /// </summary>
        private static string GetCheckNumberVarName(int sheet, int startCol, int startRow, int endCol, int endRow)
        {
            return string.Format("{0}&应测点数[{1},{2},{3},{4}]", sheet, startCol, startRow, endCol, endRow);
        }

        #endregion

        #region 属性

        /// <summary>
        /// StartCol/StartRow and EndCol/EndRow are inclusive bounds; Execute loops over them with
        /// &lt;=.
        /// </summary>
        public int StartCol { get; set; }

        public int StartRow { get; set; }

        public int EndCol { get; set; }

        public int EndRow { get; set; }

        /// <summary>
        /// Sheet index used for every position of the area.
        /// </summary>
        public int Sheet { get; set; }

        /// <summary>
        /// Analyze swaps the parsed limits so that AllowMinValue ≤ AllowMaxValue. Execute and
        /// UpdateRandomCellStyle reorder the two again, while UpdateStatInfo receives them as
        /// stored and tests min ≤ value ≤ max.
        /// </summary>
        public double AllowMinValue { get; set; }

        public double AllowMaxValue { get; set; }

        /// <summary>
        /// In this file it is only parsed and serialized. The pass share used for generation comes
        /// from GetPassPercentFunc instead.
        /// </summary>
        [Obsolete()]
        public double PassRatePercent { get; set; }

        /// <summary>
        /// Factor by which an unlimited side of the generation domain extends past its limit.
        /// Execute caps it with the run's NoPassMultiple.
        /// </summary>
        public double OverweightMultiples { get; set; }

        /// <summary>
        /// When true, the generation domain stops at AllowMinValue instead of extending below it.
        /// </summary>
        public bool LimitedMinValue { get; set; }

        /// <summary>
        /// When true, the generation domain stops at AllowMaxValue instead of extending above it.
        /// </summary>
        public bool LimitedMaxValue { get; set; }

        #endregion


        #region 静态方法
        /// <summary>
        /// 取得本模型合格率区域的变量名
        /// </summary>
        /// <param name="randomArea"></param>
        /// <returns></returns>
        public static string GetPassRateVarName(CellArea randomArea)
        {
            // Unpacks the CellArea so that outside callers get the same name the private builder
            // produces.
            return GetPassRateVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
        }

        /// <summary>
        /// 取得本模型合格数量区域的变量名
        /// </summary>
        /// <param name="randomArea"></param>
        /// <returns></returns>
        public static string GetPassNumberVarName(CellArea randomArea)
        {
            return GetPassNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
        }

        /// <summary>
        /// 取得本模型检测个数区域的变量名
        /// </summary>
        /// <param name="randomArea"></param>
        /// <returns></returns>
        public static string GetCheckNumberVarName(CellArea randomArea)
        {
            return GetCheckNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
        }

        /// <summary>
        /// 重新计算合格率并填入Cell中
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="randomArea"></param>
        /// <param name="allowMinValue"></param>
        /// <param name="allowMaxValue"></param>
        /// <param name="passRateDecimalDigits"></param>
        /// <param name="isClear"></param>
        public static void UpdateStatInfo(AxCell cell, CellArea randomArea, double allowMinValue,
            double allowMaxValue, int passRateDecimalDigits, bool isClear = false)
        {
            // Positions are only read by the counting branch; the clear branch just blanks the
            // three named target cells.
            List<CellPosition> randomCellPositions = CellUtils.GetCellPositions(cell, randomArea);
            if (!isClear)
            {
                #region 小数点位数
                // Maps 0–3 decimal digits to a format pattern, and any other value to the
                // whole-number pattern. The rounding below still uses the requested digit count.
                string decimalDigitsPattern = "0";
                if (passRateDecimalDigits == 0)
                {
                    decimalDigitsPattern = "0";
                }
                else if (passRateDecimalDigits == 1)
                {
                    decimalDigitsPattern = "0.0";
                }
                else if (passRateDecimalDigits == 2)
                {
                    decimalDigitsPattern = "0.00";
                }
                else if (passRateDecimalDigits == 3)
                {
                    decimalDigitsPattern = "0.000";
                }
                else
                {
                    decimalDigitsPattern = "0";
                }
                #endregion
                int testNumber = 0;
                int passNumber = 0;
                foreach (CellPosition position in randomCellPositions)
                {
                    string value = CellUtils.GetCellStringInEditing(cell, position);
                    double dValue;
                    // Blank or non-numeric cells are not counted as tested, so they affect neither
                    // the counts nor the rate.
                    if (!string.IsNullOrEmpty(value) && double.TryParse(value, out dValue))
                    {
                        testNumber++;
                        // Both limits are inclusive: with a range of 10–20, the values 10 and 20
                        // pass and 20.01 fails.
                        if (dValue >= allowMinValue && dValue <= allowMaxValue)
                        {
                            passNumber++;
                        }
                    }
                }
                // An area with no numeric cells gets a rate of 0 instead of dividing by zero. For
                // example, 6 passing out of 7 tested gives 85.714….
                double passRate = testNumber > 0 ? passNumber * 100.0 / testNumber : 0.0;
                // Math.Round uses banker's rounding by default, so with zero digits 85.5 becomes
                // 86 and 84.5 becomes 84.
                if (passRateDecimalDigits == 0)
                {
                    passRate = Math.Round(passRate);
                }
                else
                {
                    passRate = Math.Round(passRate, passRateDecimalDigits);
                }

                // Each target cell is located by its variable name. When the sheet has no such
                // variable, that value is simply not written.
                string cellVarCheckNumber = GetCheckNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionCheckNumber = CellUtils.GetCellPositionByCellVar(cell, cellVarCheckNumber);
                if (positionCheckNumber != null)
                {
                    // Zero tested cells leave the count cell empty instead of showing 0.
                    if (testNumber > 0)
                    {
                        cell.S(positionCheckNumber.Col, positionCheckNumber.Row, positionCheckNumber.Sheet, testNumber.ToString());
                    }
                    else
                    {
                        cell.S(positionCheckNumber.Col, positionCheckNumber.Row, positionCheckNumber.Sheet, string.Empty);
                    }
                }

                string cellVarPassNumber = GetPassNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionPassNumber = CellUtils.GetCellPositionByCellVar(cell, cellVarPassNumber);
                if (positionPassNumber != null)
                {
                    // Zero passes also leaves the cell empty, even when cells were tested.
                    if (passNumber > 0)
                    {
                        cell.S(positionPassNumber.Col, positionPassNumber.Row, positionPassNumber.Sheet, passNumber.ToString());
                    }
                    else
                    {
                        cell.S(positionPassNumber.Col, positionPassNumber.Row, positionPassNumber.Sheet, string.Empty);
                    }
                }

                string cellVarPassRate = GetPassRateVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionPassRate = CellUtils.GetCellPositionByCellVar(cell, cellVarPassRate);
                if (positionPassRate != null)
                {
                    // A rate of 0 leaves the cell empty. Otherwise, for example, 85.714… with 1
                    // digit rounds to 85.7 and is written as "85.7%".
                    if (passRate > 0)
                    {
                        cell.S(positionPassRate.Col, positionPassRate.Row, positionPassRate.Sheet, passRate.ToString(decimalDigitsPattern) + "%");
                    }
                    else
                    {
                        cell.S(positionPassRate.Col, positionPassRate.Row, positionPassRate.Sheet, string.Empty);
                    }
                }
            }
            else
            {
                // The clear branch blanks all three target cells without reading the area.
                string cellVarCheckNumber = GetCheckNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionCheckNumber = CellUtils.GetCellPositionByCellVar(cell, cellVarCheckNumber);
                if (positionCheckNumber != null)
                {
                    cell.S(positionCheckNumber.Col, positionCheckNumber.Row, positionCheckNumber.Sheet, string.Empty);
                }
                string cellVarPassNumber = GetPassNumberVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionPassNumber = CellUtils.GetCellPositionByCellVar(cell, cellVarPassNumber);
                if (positionPassNumber != null)
                {
                    cell.S(positionPassNumber.Col, positionPassNumber.Row, positionPassNumber.Sheet, string.Empty);
                }
                string cellVarPassRate = GetPassRateVarName(randomArea.Sheet, randomArea.StartCol, randomArea.StartRow, randomArea.EndCol, randomArea.EndRow);
                CellPosition positionPassRate = CellUtils.GetCellPositionByCellVar(cell, cellVarPassRate);
                if (positionPassRate != null)
                {
                    cell.S(positionPassRate.Col, positionPassRate.Row, positionPassRate.Sheet, string.Empty);
                }
            }
        }

        /// <summary>
        /// 更新随机处理后的格子显示
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="model"></param>
        /// <param name="unPassRandomNumberShowTag"></param>
        /// <param name="randomFailNumberIconType"></param>
        /// <param name="isClear"></param>
        public static void UpdateRandomCellStyle(AxCell cell, SinglePingDingModel model,
            bool unPassRandomNumberShowTag, RandomFailNumberIconType randomFailNumberIconType, bool isClear)
        {
            // Styling covers the whole model area, not only the cells that Execute refilled in
            // this run.
            CellArea randomArea = new CellArea
            {
                Sheet = model.Sheet,
                StartCol = model.StartCol,
                StartRow = model.StartRow,
                EndCol = model.EndCol,
                EndRow = model.EndRow
            };
            List<CellPosition> randomCellPositions = CellUtils.GetCellPositions(cell, randomArea);

            // Normal style for passing cells, and for every cell when marking is off or the area
            // is being cleared.
            Action<CellPosition> SetCellStyleRandomHandle = position =>
            {
                cell.SetCellImage(position.Col, position.Row, position.Sheet, -1, 2, 2, 2);
            };

            Action<CellPosition> SetTextColorToBlackHandle = position =>
            {
                CellUtils.SetTextColor(cell, position.Sheet, position.Col, position.Row, Color.Black);
            };

            // The icon for failing cells follows randomFailNumberIconType. An unlisted type throws
            // ArgumentOutOfRangeException, but only once a failing cell is reached, so a run with
            // no failures never throws.
            Action<CellPosition> SetCellShowFailNumberIcon = position =>
            {
                switch (randomFailNumberIconType)
                {
                    case RandomFailNumberIconType.ShanJiaoXing:
                        CellUtils.SetCellShangJiaoImage(cell, position);
                        break;
                    case RandomFailNumberIconType.YuanXing:
                        CellUtils.SetCellYuanImage(cell, position);
                        break;
                    case RandomFailNumberIconType.FangXing:
                        CellUtils.SetCellFangImage(cell, position);
                        break;
                    case RandomFailNumberIconType.Kongbai:
                        CellUtils.SetCellKongBai(cell, position);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("randomFailNumberIconType");
                }
            };
            Action<CellPosition> SetTextColorToRedHandle = position =>
            {
                CellUtils.SetTextColor(cell, position.Sheet, position.Col, position.Row, Color.Red);
            };

            if (!isClear)
            {
                // The lower and upper of the two limits are taken, so a model with reversed limits
                // is still tested against the proper bounds.
                double upperLimit = Math.Max(model.AllowMaxValue, model.AllowMinValue);
                double lowerLimit = Math.Min(model.AllowMaxValue, model.AllowMinValue);

                for (int i = 0; i < randomCellPositions.Count; i++)
                {
                    CellPosition position = randomCellPositions[i];

                    if (unPassRandomNumberShowTag)
                    {
                        string value = CellUtils.GetCellString(cell, position);
                        bool isPass = true;
                        bool isFail = false;

                        double dValue;
                        // Text that does not parse as a number leaves isPass true, so blank or
                        // non-numeric cells get the normal style and black text.
                        if (double.TryParse(value, out dValue))
                        {
                            // Strict comparisons let values equal to a limit pass, matching the
                            // inclusive test in UpdateStatInfo.
                            if (dValue > upperLimit || dValue < lowerLimit)
                            {
                                isPass = false;
                                isFail = true;
                            }
                        }

                        if (isPass)
                        {
                            SetCellStyleRandomHandle(position);
                        }
                        else
                        {
                            SetCellShowFailNumberIcon(position);
                        }

                        if (isFail)
                        {
                            SetTextColorToRedHandle(position);
                        }
                        else
                        {
                            SetTextColorToBlackHandle(position);
                        }
                    }
                    else
                    {
                        // With marking off, every cell gets the normal style and black text
                        // whatever its value.
                        SetCellStyleRandomHandle(position);
                        SetTextColorToBlackHandle(position);
                    }
                }
            }
            else
            {
                // Clearing resets every cell of the area to the normal style and black text.
                for (int j = 0; j < randomCellPositions.Count; j++)
                {
                    CellPosition position = randomCellPositions[j];
                    SetCellStyleRandomHandle(position);
                    SetTextColorToBlackHandle(position);
                }
            }
        }

        /// <summary>
        /// 重新计算包含了此随机区域的《统计》模型，要考虑统计模型中扩展区域
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="passRateDecimalDigits"></param>
        [Obsolete("原来的方式，要依赖于每行的合格率，新的方式（UpdateAveratePassRate）直接从原始示例数中统计")]
        public static void UpdateAveratePassRate2(AxCell cell, int passRateDecimalDigits)
        {
            // Runs only when the sheet has a 平均合格率[] variable; otherwise nothing is written.
            CellPosition averagePassRatePosition = CellUtils.GetCellPositionByCellVar(cell, "平均合格率[]");
            if (averagePassRatePosition != null)
            {
                int percentCount = 0;
                double percentTotal = 0.0d;

                List<VarInfo> varInfos = CellUtils.GetVarInfos(cell);
                foreach (VarInfo varInfo in varInfos)
                {
                    if (varInfo.Type == VarType.Unknown)
                    {
                        // Picks the pass-rate cells named by GetPassRateVarName. Pass-count names
                        // have 数量 before the bracket and do not match.
                        if (varInfo.Name.IndexOf("&合格率[") != -1)
                        {
                            CellPosition position = CellUtils.GetCellPositionByCellVar(cell, varInfo.Name);
                            string strValue = CellUtils.GetCellString(cell, position);
                            if (strValue != null)
                            {
                                // The stored rate ends in "%", which is stripped before parsing.
                                // An empty rate cell, which UpdateStatInfo writes for a 0 rate,
                                // fails TryParse and is left out of the average.
                                strValue = strValue.Replace("%", string.Empty).Trim();
                            }
                            double value;
                            if (double.TryParse(strValue, out value))
                            {
                                percentCount++;
                                percentTotal += value;
                            }
                        }
                    }
                }
                string averagePassRatePercentValue;
                // Each area's rate weighs equally, however many cells it tested. For example, 95
                // and 90.5 average to 92.75, which gives "92.8%" with 1 digit, while with 0 digits
                // Math.Floor gives "92%".
                if (percentCount > 0)
                {
                    if (passRateDecimalDigits > 0)
                    {
                        averagePassRatePercentValue = $"{Math.Round(percentTotal / percentCount, passRateDecimalDigits)}%";
                    }
                    else
                    {
                        averagePassRatePercentValue = $"{Math.Floor(percentTotal / percentCount)}%";
                    }
                }
                else
                {
                    averagePassRatePercentValue = string.Empty;
                }
                CellUtils.SetCellString(cell, averagePassRatePosition, averagePassRatePercentValue);
            }
        }

        /// <summary>
        /// Computes one pass rate over the cells of every SinglePingDing and MultiplePingDing
        /// formula in the sheet's links. It counts cells directly instead of averaging the per-area
        /// rates, then writes the result to the 平均合格率[] cell.
        /// </summary>
        public static void UpdateAveratePassRate(AxCell cell, int passRateDecimalDigits)
        {
            CellPosition averagePassRatePosition = CellUtils.GetCellPositionByCellVar(cell, "平均合格率[]");//重新refresh，因为如果一行全在可扩展区域，那么postion可能会变
            if (averagePassRatePosition != null)
            {
                #region 计算出所有的取样位置
                // cellPositions and cellLimits are parallel lists. Entry i of cellLimits holds
                // [min, max] of the formula whose area produced position i, so each cell is judged
                // by its own formula's limits.
                List<CellPosition> cellPositions = new List<CellPosition>();
                List<double[]> cellLimits = new List<double[]>();
                List<LinkModel> linkModels = LinkUtils.GetCellLinkModels(cell);
                foreach (LinkModel linkModel in linkModels)
                {
                    if (!CollectionUtils.HasLength(linkModel.Formula))
                    {
                        continue;
                    }
                    foreach (string item in linkModel.Formula)
                    {
                        CellArea randomCellArea = null;
                        double[] limits = null;
                        // Formula text that AnalyzeModel cannot parse, or that yields another
                        // model type, leaves randomCellArea null and adds no cells.
                        FormulaModelBase formulaModelBase = Analyzer.AnalyzeModel(item);
                        if (formulaModelBase != null)
                        {
                            if (formulaModelBase is SinglePingDingModel)
                            {
                                SinglePingDingModel model = (SinglePingDingModel)formulaModelBase;
                                limits = new double[] { model.AllowMinValue, model.AllowMaxValue };
                                randomCellArea = new CellArea
                                {
                                    Sheet = model.Sheet,
                                    StartRow = model.StartRow,
                                    StartCol = model.StartCol,
                                    EndRow = model.EndRow,
                                    EndCol = model.EndCol
                                };
                            }
                            else if (formulaModelBase is MultiplePingDingModel)
                            {
                                MultiplePingDingModel model = (MultiplePingDingModel)formulaModelBase;
                                limits = new double[] { model.AllowMinValue, model.AllowMaxValue };
                                randomCellArea = new CellArea
                                {
                                    Sheet = model.Sheet,
                                    StartRow = model.StartRow,
                                    StartCol = model.StartCol,
                                    EndRow = model.EndRow,
                                    EndCol = model.EndCol
                                };
                            }
                        }
                        if (randomCellArea != null)
                        {
                            List<CellPosition> p = CellUtils.GetCellPositions(cell, randomCellArea);
                            // A null or empty position list adds nothing. A cell covered by two
                            // formulas is added once per formula and so is counted twice.
                            if (p?.Count > 0)
                            {
                                cellPositions.AddRange(p);
                                for (int k = 0; k < p.Count; k++)
                                {
                                    cellLimits.Add(limits);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 
                int totalNumber = 0;
                int totalPassNumber = 0;
                for (int i = 0; i < cellPositions.Count; i++)
                {
                    CellPosition p = cellPositions[i];
                    string strValue = CellUtils.GetCellString(cell, p);
                    double dValue;
                    // Blank or non-numeric cells are skipped, as in UpdateStatInfo.
                    if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out dValue))
                    {
                        totalNumber++;
                        // Each cell is compared against its formula's inclusive limits, as the
                        // per-area statistics do, whether or not failing cells are marked.
                        if (dValue >= cellLimits[i][0] && dValue <= cellLimits[i][1])
                        {
                            totalPassNumber++;
                        }
                    }
                }
                // For example, 45 passing out of 50 numeric cells gives 90, written as "90%", and
                // 6 of 7 with 2 digits gives "85.71%".
                double passRate = totalNumber > 0 ? totalPassNumber * 100.0 / totalNumber : 0.0;
                if (passRateDecimalDigits == 0)
                {
                    passRate = Math.Round(passRate);
                }
                else
                {
                    passRate = Math.Round(passRate, passRateDecimalDigits);
                }
                string averagePassRatePercentValue;
                // Unlike UpdateStatInfo, a 0 rate is written as "0%" when cells were tested; only
                // the case with no numeric cells leaves the cell empty.
                if (totalNumber > 0)
                {
                    averagePassRatePercentValue = $"{passRate}%";
                }
                else
                {
                    averagePassRatePercentValue = string.Empty;
                }
                CellUtils.SetCellString(cell, averagePassRatePosition, averagePassRatePercentValue);
                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Accepts the type name SinglePingDing in any letter case, with exactly eleven parameters
        /// in this order: start col, start row, end col, end row, sheet, min, max, pass rate
        /// percent, overweight multiples, limited min, limited max. Any parameter that is missing
        /// or fails to parse makes the result null.
        /// </summary>
        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;
            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }
            if (!"SinglePingDing".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (parameters == null || parameters.Length != 11)
            {
                return null;
            }
            SinglePingDingModel newModel = new SinglePingDingModel();
            int startCol;
            if (int.TryParse(parameters[0] ?? string.Empty, out startCol))
            {
                newModel.StartCol = startCol;
            }
            else
            {
                return null;
            }
            int startRow;
            if (int.TryParse(parameters[1] ?? string.Empty, out startRow))
            {
                newModel.StartRow = startRow;
            }
            else
            {
                return null;
            }
            int endCol;
            if (int.TryParse(parameters[2] ?? string.Empty, out endCol))
            {
                newModel.EndCol = endCol;
            }
            else
            {
                return null;
            }
            int endRow;
            if (int.TryParse(parameters[3] ?? string.Empty, out endRow))
            {
                newModel.EndRow = endRow;
            }
            else
            {
                return null;
            }
            int sheet;
            if (int.TryParse(parameters[4] ?? string.Empty, out sheet))
            {
                newModel.Sheet = sheet;
            }
            else
            {
                return null;
            }
            double allowMinValue;
            if (double.TryParse(parameters[5] ?? string.Empty, out allowMinValue))
            {
                newModel.AllowMinValue = allowMinValue;
            }
            else
            {
                return null;
            }
            double allowMaxValue;
            if (double.TryParse(parameters[6] ?? string.Empty, out allowMaxValue))
            {
                newModel.AllowMaxValue = allowMaxValue;
            }
            else
            {
                return null;
            }
            double passRatePercent;
            // PassRatePercent must still be numeric for the formula to parse.
            if (double.TryParse(parameters[7] ?? string.Empty, out passRatePercent))
            {
                newModel.PassRatePercent = passRatePercent;
            }
            else
            {
                return null;
            }
            double overweightMultiples;
            if (double.TryParse(parameters[8] ?? string.Empty, out overweightMultiples))
            {
                newModel.OverweightMultiples = overweightMultiples;
            }
            else
            {
                return null;
            }
            bool limitedMinValue;
            // bool.TryParse accepts only "true" or "false" in any letter case, so 1/0 makes the
            // formula invalid.
            if (bool.TryParse(parameters[9] ?? string.Empty, out limitedMinValue))
            {
                newModel.LimitedMinValue = limitedMinValue;
            }
            else
            {
                return null;
            }
            bool limitedMaxValue;
            if (bool.TryParse(parameters[10] ?? string.Empty, out limitedMaxValue))
            {
                newModel.LimitedMaxValue = limitedMaxValue;
            }
            else
            {
                return null;
            }

            #region 取min/max
            // Reorders swapped limits: a formula written as 20;10 yields min 10 and max 20, and
            // serializing afterwards writes them in that new order.
            double maxValue = Math.Max(newModel.AllowMaxValue, newModel.AllowMinValue);
            double minValue = Math.Min(newModel.AllowMaxValue, newModel.AllowMinValue);
            newModel.AllowMaxValue = maxValue;
            newModel.AllowMinValue = minValue;
            #endregion

            return newModel;
        }

        /// <summary>
        /// Writes the fields in the order Analyze reads them, separated by ';' inside braces; the
        /// doubled braces emit literal ones. Numbers use the current culture's default formatting,
        /// and the bools come out as True/False, which bool.TryParse reads back.
        /// </summary>
        public override string SerializeFormula()
        {
            return
                $"SinglePingDing{{{StartCol};{StartRow};{EndCol};{EndRow};{Sheet};{AllowMinValue};{AllowMaxValue};{PassRatePercent};{OverweightMultiples};{LimitedMinValue};{LimitedMaxValue}}}";
        }

        public override void Execute(ExecuteParameter parameters1)
        {
            // The parameter must be a RandomExecuteParameter; any other type throws
            // InvalidCastException at this cast.
            RandomExecuteParameter parameters = (RandomExecuteParameter)parameters1;

            // The selection is read once and used only by the SelectedCells mode.
            CellArea selectedArea = CellUtils.GetSelectedArea(parameters.Cell);

            #region 取得范围
            List<CellPosition> cellPositions = new List<CellPosition>();
            for (int row = this.StartRow; row <= this.EndRow; row++)
            {
                for (int col = this.StartCol; col <= this.EndCol; col++)
                {
                    int sheet = this.Sheet;

                    bool isAdd = false;
                    // A range type not listed here adds no cells.
                    switch (parameters.RandomFillingRange)
                    {
                        case RandomFillingRangeType.All:
                            isAdd = true;
                            break;
                        case RandomFillingRangeType.HasValueCells:
                            {
                                // In this mode only cells whose trimmed text is non-empty are
                                // refilled.
                                if (!string.IsNullOrEmpty(StringUtils.Trim(parameters.Cell.GetCellString(col, row, sheet))))
                                {
                                    isAdd = true;
                                }
                            }
                            break;
                        case RandomFillingRangeType.SelectedCells:
                            {
                                if (CellUtils.CheckAreaIncludePostion(selectedArea, new CellPosition { Sheet = sheet, Col = col, Row = row }))
                                {
                                    isAdd = true;
                                }
                            }
                            break;
                    }

                    if (isAdd)
                    {
                        cellPositions.Add(new CellPosition { Sheet = sheet, Col = col, Row = row });
                    }

                    // col jumps to the column GetMergeRangeEndPosition returns, and the loop's
                    // col++ then moves past it, so the columns in between are skipped in that row.
                    CellPosition mergeRangeEndPosition = CellUtils.GetMergeRangeEndPosition(parameters.Cell, sheet, col, row);//此方法必须是原始区域
                    col = mergeRangeEndPosition.Col;
                }
            }
            // With nothing to fill, the method returns before styles and statistics are touched,
            // so they keep their previous state.
            if (cellPositions.Count == 0)
            {
                return;
            }

            #endregion

            bool isClear = false;

            #region 如果上下限都没有（既0～0），那就清空里面的值
            // Clearing happens only when all four conditions hold; any other combination fills the
            // area.
            if (this.LimitedMinValue && this.LimitedMaxValue)
            {
                if (this.AllowMinValue == 0 && this.AllowMaxValue == 0)//说明是没有限制
                {
                    if (this.OverweightMultiples == NoPassMultiple)//说明没有设置倍数
                    {
                        isClear = true;
                    }
                }
            }
            #endregion


            if (!isClear)
            {
                double maxValue = Math.Max(this.AllowMaxValue, this.AllowMinValue);
                double minValue = Math.Min(this.AllowMaxValue, this.AllowMinValue);

                // bl is the smaller of the run's NoPassMultiple and the model's
                // OverweightMultiples.
                double bl = Math.Min(parameters.NoPassMultiple, this.OverweightMultiples);

                double maxDomain;//取值区间
                if (this.LimitedMaxValue)
                {
                    maxDomain = maxValue;
                }
                else
                {
                    // The widening scales with |max|, so a limit of 0 gives no room whatever bl
                    // is. For example, max 10 with bl 1.5 gives 15, and max -4 gives -2.
                    maxDomain = maxValue + Math.Abs(maxValue) * (bl - 1);
                }

                double minDomain;//取值区间
                if (this.LimitedMinValue)
                {
                    minDomain = minValue;
                }
                else
                {
                    // For example, min 4 with bl 1.5 gives 2, and min -4 gives -6; a limit of 0
                    // stays 0.
                    minDomain = minValue - Math.Abs(minValue) * (bl - 1);
                }

                int passPercent;//本次生成的随机数的合格率
                // A pass share is only requested when the domain reaches past the allowed range on
                // some side. When both sides are limited, or both widenings come out as zero,
                // passPercent is 100.
                if (minDomain < minValue || maxDomain > maxValue)
                {
                    passPercent = parameters.GetPassPercentFunc();
                }
                else
                {
                    passPercent = 100;
                }

                // Ceiling rounds the pass count up: 7 cells at 90% gives 6.3, which becomes 7, so
                // a small area can come out fully passing.
                int passNumber = Convert.ToInt32(Math.Ceiling(1.0d * cellPositions.Count * passPercent / 100.0));//本次生成的合格数

                // The RandomLess2Precision setting applies only when the whole allowed range lies
                // within [-2, 2].
                int randomPrecision = minValue >= -2 && maxValue <= 2 ? parameters.RandomLess2Precision : parameters.RandomPrecision;

                // Values are read below by index, one per position, so the list needs at least
                // cellPositions.Count entries.
                List<double> randomNumbers = CommonUtils.CreateRandomNumber(cellPositions.Count, passNumber, randomPrecision, minValue, maxValue,
                    minDomain, maxDomain);

                for (int i = 0; i < cellPositions.Count; i++)
                {
                    CellPosition position = cellPositions[i];//由外部指定行列。
                    double randomTestValue = randomNumbers[i];
                    parameters.Cell.D(position.Col, position.Row, position.Sheet, randomTestValue);//set random value.
                }
            }
            else
            {
                // The clear branch blanks only the collected positions.
                for (int i = 0; i < cellPositions.Count; i++)
                {
                    CellPosition position = cellPositions[i];
                    parameters.Cell.S(position.Col, position.Row, position.Sheet, string.Empty);
                }
            }

            // Styles and statistics are then refreshed over the whole model area, so cells not
            // refilled in this run are also re-marked and recounted.
            UpdateRandomCellStyle(parameters.Cell, this, parameters.UnPassRandomNumberShowTag, parameters.FailNumberIcon,
                isClear);
            // The limits are passed as stored, not reordered.
            UpdateStatInfo(parameters.Cell, new CellArea
            {
                Sheet = this.Sheet,
                StartCol = this.StartCol,
                StartRow = this.StartRow,
                EndCol = this.EndCol,
                EndRow = this.EndRow
            }, this.AllowMinValue, this.AllowMaxValue,
                parameters.PassRateDecimalDigits, isClear);
        }



    }
}
