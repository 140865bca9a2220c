/*
 * Generates random measurement values that fall inside or outside a fitting range, works out
 * sample counts from a capacity, deletes and copies sheets of an AxCell workbook along with their
 * variables and link records, and converts capacity text to and from name/number/unit entries.
 * Both random generators choose a decimal precision first. They then draw a random integer on a
 * scale of 10^digits and divide it back down, so every result has at most that many decimals. The
 * sheet methods read the workbook's variable and link records before they change the sheet layout,
 * and then adjust them afterwards.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Models;
using NY.Common.Utils;
using BraroRia.Links;
using System;
using System.Collections.Generic;
using System.Text;

namespace BraroRia.Utils
{
    public class CommonUtils
    {

        #region 生成随机数

        /// <summary>
        /// 获取参与小数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static int GetDigLength(double value)
        {
            // Counts the digits after the decimal point in the value's default string form: 1.25
            // gives "25", so 2, and 7 gives 0.
            string val = value.ToString();
            if (val.IndexOf('.') != -1)
                return val.Split('.')[1].Length;
            else
                return 0;
        }

        /// <summary>
        /// 获取随机数
        /// </summary>
        /// <param name="pass">合格</param>
        /// <param name="minUseDigits"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        internal static double CreateRandomNumber(bool pass, int minUseDigits, double startValue, double endValue, double minValue, double maxValue)
        {
            // The precision is the largest decimal count of the two range ends, or minUseDigits if
            // that is larger. For example, startValue 1.2, endValue 3.45 and minUseDigits 1 give 2
            // digits, so mi is 100.
            int digits = Math.Max(Math.Max(GetDigLength(startValue), GetDigLength(endValue)), minUseDigits);
            double retValue;
            double mi = Math.Pow(10, digits);
            if (!pass)
            {
                // 随机判断是要大于上限还是小于下限
                bool canOut = false;
                // A failing value goes above endValue when minValue leaves no room below
                // startValue. It goes below startValue when maxValue leaves no room above
                // endValue. Otherwise a coin flip decides.
                if (minValue >= startValue)
                    canOut = true;
                else if (maxValue <= endValue)
                    canOut = false;
                else
                    canOut = RandomUtils.CreateRandom().Next(0, 2) == 0;
                double minCanValue;
                double maxCanValue;
                // The out-of-range span starts one step of 1/mi past the fitting range. With
                // endValue 3.45 and mi 100, the upper span starts at 3.46 and ends at maxValue;
                // the lower span runs from minValue to startValue minus 0.01.
                if (canOut)
                {
                    minCanValue = endValue + 1 / mi;
                    maxCanValue = maxValue;
                }
                else
                {
                    minCanValue = minValue;
                    maxCanValue = startValue - 1 / mi;
                }
                // 生产一个随机数
                retValue = RandomUtils.CreateRandom().Next(Convert.ToInt32(Math.Round(minCanValue * mi)), Convert.ToInt32(Math.Floor(maxCanValue * mi)) + 1) / mi;
                // The drawn value is clamped back into [minValue, maxValue].
                if (retValue >= maxValue)
                    retValue = maxValue;
                if (retValue < minValue)
                    retValue = minValue;
            }
            else
            {
                // 生产一个随机数
                retValue = RandomUtils.CreateRandom().Next(Convert.ToInt32(Math.Round(startValue * mi)), Convert.ToInt32(Math.Floor(endValue * mi)) + 1) / mi;
            }
            // A passing value comes from the scaled integers round(startValue*mi) to
            // floor(endValue*mi) inclusive, then is divided back by mi.
            return retValue;
        }

        /// <summary>
        /// 获取随机数
        /// </summary>
        /// <param name="count"></param>
        /// <param name="passCount"></param>
        /// <param name="minUseDigits">最少保留小数点后几位小数</param>
        /// <param name="fittingMinValue">拟合数值的范围</param>
        /// <param name="fittingMaxValue">拟合数值的范围</param>
        /// <param name="minValue">数值最小值</param>
        /// <param name="maxValue">数值最大值</param>
        /// <returns></returns>
        internal static List<double> CreateRandomNumber(int count, int passCount, int minUseDigits, double fittingMinValue, double fittingMaxValue, double minValue, double maxValue)
        {
            // Builds count values: the first count - passCount of them lie outside
            // [fittingMinValue, fittingMaxValue] and the rest lie inside it. Each value uses the
            // same precision and side rules as the single-value overload above. The list is then
            // reordered.
            int digits = Math.Max(Math.Max(GetDigLength(fittingMinValue), GetDigLength(fittingMaxValue)), minUseDigits);
            // If passCount is greater than count, failCount is negative, the i < failCount branch
            // never runs, and every value is drawn inside the range.
            int failCount = count - passCount;
            List<double> retValue = new List<double>();
            List<double> failed = new List<double>();
            for (var i = 0; i < count; i++)
            {
                double value;
                double mi = Math.Pow(10, digits);
                if (i < failCount)
                {
                    // 随机判断是要大于上限还是小于下限
                    bool canOut = false;
                    if (minValue >= fittingMinValue)
                        canOut = true;
                    else if (maxValue <= fittingMaxValue)
                        canOut = false;
                    else
                        canOut = RandomUtils.CreateRandom().Next(0, 2) == 0;
                    double minCanValue;
                    double maxCanValue;
                    if (canOut)
                    {
                        minCanValue = fittingMaxValue + 1 / mi;
                        maxCanValue = maxValue;
                    }
                    else
                    {
                        minCanValue = minValue;
                        maxCanValue = fittingMinValue - 1 / mi;
                    }
                    // 生产一个随机数
                    value = RandomUtils.CreateRandom().Next(Convert.ToInt32(Math.Round(minCanValue * mi)), Convert.ToInt32(Math.Floor(maxCanValue * mi)) + 1) / mi;
                    if (value > maxValue)
                        value = maxValue;
                    if (value < minValue)
                        value = minValue;
                    // Failing values are also kept in failed, so that the reorder check below can
                    // recognise them by value.
                    failed.Add(value);
                }
                else
                {
                    // 生产一个随机数
                    value = RandomUtils.CreateRandom().Next(Convert.ToInt32(Math.Round(fittingMinValue * mi)), Convert.ToInt32(Math.Floor(fittingMaxValue * mi)) + 1) / mi;
                }
                retValue.Add(value);
            }
            // 打乱顺序，避免不合格数据相邻
            var mixed = CollectionUtils.Intermingle<double>(retValue);
            // The reorder check runs only with at least two failures, at least three values, and
            // no more failures than passes + 1. That last condition is when an order with no two
            // failures side by side exists. For example, 5 values with 3 failures can be F P F P
            // F, but 5 values with 4 failures cannot, so that order is returned without checking.
            if (failed.Count > 1 && mixed.Count > 2 && failed.Count <= retValue.Count - failed.Count + 1)
            {
                bool reset;
                do
                {
                    reset = false;
                    // Walks each neighbouring pair (i, i+1) of the mixed list and looks for two
                    // values that are both in failed.
                    for (int i = 0, j = 1; i < mixed.Count - 1; i++, j++)
                    {
                        if (failed.Contains(mixed[i]) && failed.Contains(mixed[j]))
                        {
                            // On the first adjacent failing pair, the list is rebuilt from the
                            // unmixed retValue and the scan starts over. The loop ends only when
                            // one full pass finds no such pair.
                            mixed = CollectionUtils.Intermingle<double>(retValue);
                            reset = true;
                            break;
                        }
                    }
                } while (reset);
            }
            return mixed;
        }

        #endregion

        #region 计算抽样个数

        /// <summary>
        /// 计算容量分布最少进行多少次抽样
        /// </summary>
        /// <param name="capacity"></param>
        /// <returns></returns>
        public static int GetTallyAmount(double capacity)
        {
            // Maps capacity to a fixed sample count by tiers. For example, 100 falls in the (90,
            // 150] tier and gives 8, anything above 1200 gives 50, and zero or negative capacity
            // gives 0.
            if (capacity <= 0)
                return 0;
            int retValue;
            #region 必须进行计量检验项 检验项数量
            if (capacity <= 1)
                retValue = 1;
            else if (capacity <= 15)
                retValue = 2;
            else if (capacity <= 25)
                retValue = 3;
            else if (capacity <= 90)
                retValue = 5;
            else if (capacity <= 150)
                retValue = 8;
            else if (capacity <= 280)
                retValue = 13;
            else if (capacity <= 500)
                retValue = 20;
            else if (capacity <= 1200)
                retValue = 32;
            else if (capacity <= 3200)
                retValue = 50;
            else
                retValue = 50;
            #endregion
            return retValue;
        }

        /// <summary>
        /// 根据比率计算抽样个数
        /// </summary>
        /// <param name="number"></param>
        /// <param name="capacity"></param>
        /// <returns></returns>
        public static int GetBetweenAmount(double number, double capacity)
        {
            if (capacity <= 0)
                return 0;
            // The result is (capacity - 1) * number, truncated toward zero by the int cast. For
            // example, capacity 11 and number 0.25 give 10 * 0.25 = 2.5, so 2.
            return (int)((capacity - 1) * number);
        }

        #endregion

        #region 表格 & 数据互转

        /// <summary>
        /// 删除表格
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="sheet"></param>
        internal static void DeleteSheet(AxCell cell, int sheet)
        {
            // Sheet indexes are zero-based, so total is the last valid index. A negative index or
            // an index past total returns without any change.
            if (sheet < 0)  // 无效表
                return;
            var total = cell.GetTotalSheets() - 1;
            if (sheet > total)
                return;
            // Link records of the removed sheet are cleared, and MoveSheetLinkVarForward is called
            // for sheets sheet+1..total, before the sheet itself is deleted. When the last sheet
            // is removed there is nothing to move.
            LinkUtils.ClearSheetLink(cell, sheet);
            if (total > sheet)
            {
                LinkUtils.MoveSheetLinkVarForward(cell, sheet + 1, total);
            }
            cell.DeleteSheet(sheet, 1);
        }

        /// <summary>
        /// 复制表格
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="fromSheet"></param>
        /// <param name="toSheet"></param>
        internal static void CopySheet(AxCell cell, int fromSheet, int toSheet)
        {
            // Records every cell variable and area variable that sits on fromSheet, by name,
            // before the sheet layout changes. A variable whose position or area comes back null
            // fails the ?. comparison and is skipped.
            Dictionary<string, CellPosition> tCells = new Dictionary<string, CellPosition>();
            Dictionary<string, CellArea> tAreas = new Dictionary<string, CellArea>();
            foreach (VarInfo varValue in CellUtils.GetAllVars(cell))
            {
                if (varValue.Type == VarType.CellType)
                {
                    var position = CellUtils.GetCellPositionByCellVar(cell, varValue.Name);
                    if (position?.Sheet == fromSheet)
                        tCells.Add(varValue.Name, position);
                }
                else if (varValue.Type == VarType.AreaType)
                {
                    var area = CellUtils.GetAreaVarArea(cell, varValue.Name);
                    if (area?.Sheet == fromSheet)
                        tAreas.Add(varValue.Name, area);
                }
            }
            // A new sheet is inserted at toSheet and the source is copied into it; the source
            // index moves up by one when the insert lands at or before it.
            cell.InsertSheet(toSheet, 1);
            cell.CopySheet(toSheet, toSheet <= fromSheet ? fromSheet + 1 : fromSheet);
            // Each collected variable is defined again under the same name with the position or
            // area recorded before the insert.
            foreach (var value in tCells.Keys)
                CellUtils.DefineCellVar(cell, value, tCells[value]);
            foreach (var value in tAreas.Keys)
                CellUtils.DefineAreaVar(cell, value, tAreas[value]);

            // Each link model whose Sheet equals fromSheet is set again at the same column and row
            // on toSheet.
            foreach (var value in LinkUtils.GetCellLinkModels(cell))
            {
                if (value.Sheet == fromSheet)
                    LinkUtils.SetLinkModel(cell, new CellPosition() { Col = value.Col, Row = value.Row, Sheet = toSheet }, value);
            }
        }

        #endregion

        #region 容量和数量互转

        /// <summary>
        /// 获取这段文字中的全部数字之和
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        internal static double? TotalNumberInString(string content)
        {
            // Sums every run of digits and dots in the text. For example, "3件2.5kg" gives 3 + 2.5
            // = 5.5. Null or empty text, and text without any digit or dot, give null.
            if (string.IsNullOrEmpty(content))
                return null;
            bool find = false;
            double value = 0;
            string all = "";
            for (var i = 0; i < content.Length; i++)
            {
                var lastIndex = "0123456789".LastIndexOf(content[i]);
                // Digits and '.' extend the current run; any other character ends it.
                if (lastIndex != -1 || content[i] == '.')
                {
                    all = all.Insert(all.Length, content[i].ToString());
                }
                else
                {
                    if (all != "")
                    {
                        // find is set as soon as a run ends, even when the run does not parse. A
                        // run such as "1.2.3" adds nothing, but it still makes the result 0 rather
                        // than null.
                        find = true;
                        var numberValue = 0D;
                        if (double.TryParse(all, out numberValue))
                        {
                            value += numberValue;
                        }
                        all = "";
                    }
                }
            }
            // A run that reaches the end of the text is only handled here, after the loop.
            if (all != "")
            {
                find = true;
                var numberValue = 0D;
                if (double.TryParse(all, out numberValue))
                {
                    value += numberValue;
                }
                all = "";
            }
            if (find)
                return value;
            else
                return null;
        }

        /// <summary>
        /// 分析容量的单位和数量
        /// </summary>
        /// <param name="capacityText"></param>
        /// <returns></returns>
        public static Dictionary<string, XTuple<double, string>> AnayleCapacityAmountAndUnit(string capacityText)
        {
            Dictionary<string, XTuple<double, string>> retValue = new Dictionary<string, XTuple<double, string>>();
            // Splits on spaces and on the characters of Environment.NewLine, dropping empty words.
            // Null text yields an empty dictionary.
            var words = capacityText?.Split((" " + Environment.NewLine).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (words?.Length > 0)
            {
                List<char> numberFormat = new List<char>("0123456789.".ToCharArray());
                foreach (var word in words)
                {
                    var name = new StringBuilder();
                    var number = new StringBuilder();
                    var unit = new StringBuilder();
                    bool findNumber = false;
                    var data = word;
                    // Characters before the first digit or dot form the name. Every digit or dot
                    // goes to the number, even after letters. Other characters after the first
                    // number form the unit. For example, "A10ml" gives ("A", 10, "ml"), and
                    // "1.5L2" gives ("", 1.52, "L").
                    for (var i = 0; i < data.Length; i++)
                    {
                        var cur = data[i];
                        if (!numberFormat.Contains(cur))
                        {
                            if (findNumber)
                                unit.Append(cur);
                            else
                                name.Append(cur);
                        }
                        else
                        {
                            number.Append(cur);
                            findNumber = true;
                        }
                    }
                    if (number.Length > 0)
                    {
                        double numberValue;
                        // Leading and trailing dots are trimmed before parsing, so "5." parses as
                        // 5. A word whose number still fails to parse is dropped.
                        var numberText = number.ToString()?.Trim('.');
                        if (double.TryParse(numberText, out numberValue))
                        {
                            var nameText = name.Length == 0 ? string.Empty : name.ToString();
                            // When the same name appears more than once, the first parsed entry is
                            // kept and later ones are ignored.
                            if (!retValue.ContainsKey(nameText))
                            {
                                retValue.Add(nameText, new XTuple<double, string>(numberValue, unit.ToString()));
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// 组合容量的单位和数量
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ComposeCapacityAmountAndUnit(Dictionary<string, XTuple<double, string>> data)
        {
            // An empty or null dictionary gives null, not an empty string.
            if (data == null || data.Count == 0)
                return null;
            StringBuilder sb = new StringBuilder();
            var index = 0;
            // Writes each entry as trimmed name, then number, then trimmed unit, with entries
            // separated by a single space. For example, {"A": (10, "ml"), "": (5, "kg")} becomes
            // "A10ml 5kg".
            foreach (var item in data)
            {
                if (index > 0)
                    sb.Append(" ");
                sb.Append(item.Key?.Trim());
                sb.Append(item.Value.Item1);
                sb.Append(item.Value.Item2?.Trim());
                index++;
            }
            return sb.ToString();
        }

        #endregion

    }
}
