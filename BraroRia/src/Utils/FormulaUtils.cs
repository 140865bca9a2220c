/*
 * Parses short formula texts into their parts and reads numbers out of a cell rectangle. The
 * parsed forms are "type{p1;p2}", "sheet&(col,row)" and "multiple<min". Each Split method fills
 * its out parameters and returns false on the first malformed part, so callers must check the
 * return value before using the outputs. GetCellNumberList scans the same rectangle on every sheet
 * of the workbook. It reads a merged block only once.
 */
using NY.Cell;
using NY.Common.Utils;
using System;
using System.Collections.Generic;
using AxCELL50LibU;
using NY.Cell.Models;

namespace BraroRia.Utils
{
    /// <summary>
    /// 公式工具
    /// </summary>
    internal class FormulaUtils
    {
        #region 类型和参数

        /// <summary>
        /// 拆分类型和参数
        /// </summary>
        /// <param name="text"></param>
        /// <param name="type"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static bool SplitTypeAndParameters(string text, out string type, out string[] parameters)
        {
            type = null;
            parameters = null;
            if (string.IsNullOrEmpty(text))
                return false;
            // The type is the text before the first '{', and the parameters are the text between
            // that brace and the last '}'. So "F{a{b}}" has the single parameter "a{b}", and
            // "Avg{1;2}" gives type "Avg" with parameters "1" and "2".
            int leftIndex = text.IndexOf('{');
            if (leftIndex == -1)
                return false;
            int rightIndex = text.LastIndexOf('}');
            if (rightIndex == -1)
                return false;
            if (leftIndex >= rightIndex)
                return false;
            type = StringUtils.CutByIndex(text, 0, leftIndex - 1);
            // StringSplitOptions.None keeps empty entries: "a;;b" gives three parameters, and an
            // empty span gives one empty parameter.
            parameters = (StringUtils.CutByIndex(text, leftIndex + 1, rightIndex - 1) ?? string.Empty).Split(";".ToCharArray(), StringSplitOptions.None);
            // parameters is already filled when an empty type makes the method return false.
            if (string.IsNullOrEmpty(type))
                return false;
            return true;
        }

        /// <summary>
        /// 拆分类型
        /// 拆分获取格子的数据
        /// </summary>
        /// <param name="text"></param>
        /// <param name="sheet"></param>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static bool SplitPosition(string text, out int sheet, out int col, out int row)
        {
            sheet = 0;
            col = 0;
            row = 0;
            if (string.IsNullOrEmpty(text))
                return false;
            // Only the first occurrence of each marker is used, and their order is not checked.
            // "1&(2,3)" gives sheet 1, column 2, row 3.
            int indexZ = text.IndexOf('&');
            int indexL = text.IndexOf('(');
            int indexD = text.IndexOf(',');
            int indexR = text.IndexOf(')');
            if (indexZ == -1)
                return false;
            if (indexL == -1)
                return false;
            if (indexD == -1)
                return false;
            if (indexR == -1)
                return false;
            // A failed parse returns false with the outputs filled so far; the one that failed is
            // 0.
            if (!int.TryParse(StringUtils.CutByIndex(text, 0, indexZ - 1), out sheet))
                return false;
            if (!int.TryParse(StringUtils.CutByIndex(text, indexL + 1, indexD - 1), out col))
                return false;
            if (!int.TryParse(StringUtils.CutByIndex(text, indexD + 1, indexR - 1), out row))
                return false;
            return true;
        }

        /// <summary>
        /// 拆分倍数和最小值
        /// </summary>
        /// <param name="text"></param>
        /// <param name="multiple"></param>
        /// <param name="minValue"></param>
        /// <returns></returns>
        public static bool SplitMutipleAndMinValue(string text, out double multiple, out double minValue)
        {
            multiple = 0;
            minValue = 0;
            if (string.IsNullOrEmpty(text))
                return false;
            // The text needs exactly one '<': "1.5<10" gives multiple 1.5 and minValue 10, while
            // "1<2<3" fails.
            string[] splits = text.Split("<".ToCharArray());
            if (splits == null || splits.Length != 2)
                return false;
            if (!double.TryParse(splits[0], out multiple))
                return false;
            if (!double.TryParse(splits[1], out minValue))
                return false;
            return true;
        }

        #endregion

        #region 表格数据

        #region 计算

        /// <summary>
        /// 获取报告单的所有数值信息
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="startCol"></param>
        /// <param name="startRow"></param>
        /// <param name="endCol"></param>
        /// <param name="endRow"></param>
        /// <returns></returns>
        public static double[] GetCellNumberList(AxCell cell, int startCol, int startRow, int endCol, int endRow)
        {
            List<double> values = new List<double>();
            var sheetCount = cell.GetTotalSheets();
            // Every sheet is scanned over the same inclusive rectangle, and the values are
            // collected sheet by sheet, row by row, then column by column. Cells that are empty or
            // not parseable as double are skipped.
            for (var sheetIndex = 0; sheetIndex < sheetCount; sheetIndex++)
            {
                for (var row = startRow; row <= endRow; row++)
                {
                    for (var col = startCol; col <= endCol; col++)
                    {
                        var content = cell.GetCellString(col, row, sheetIndex);
                        if (!string.IsNullOrEmpty(content))
                        {
                            var value = 0D;
                            if (double.TryParse(content, out value))
                            {
                                values.Add(value);
                            }
                        }
                        // Jumps to the end of any merged range on this row, so that a merged
                        // block is read once from its top-left cell.
                        var position = CellUtils.GetMergeRangeEndPosition(cell, sheetIndex, col, row);
                        // col is set to the merge end, and the loop's col++ then moves past it.
                        col = position.Col;
                    }
                }
            }
            return values.ToArray();
        }

        #endregion

        #endregion
    }
}
