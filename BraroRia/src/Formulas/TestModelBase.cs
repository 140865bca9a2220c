/*
 * Computes the GB/T 50107 acceptance limits for concrete test-block strength from the group values
 * and the grade read from the sheet, and writes results to every sheet. Each limit method reads
 * both inputs again, so the calls share no state and can run in any order. Ten or more groups
 * enable the λ1 and λ2 statistical limits, and one to nine groups enable the λ3 and λ4
 * non-statistical ones. Every other case returns null, and the minimum checks pass that null on.
 */
using System;
using System.Linq;
using AxCELL50LibU;
using BraroRia.Utils;
using NY.Cell;

namespace BraroRia.Formulas
{
    /// <summary>
    /// 混凝土试块强度统计（GB/T 50107）公式的基类。
    /// 各组试块强度代表值取自区域变量“每组鉴定值[]”（每一页的同一区域），
    /// 强度等级 fcu,k 取自格子变量“强度等级[]”（如 C30）。
    /// </summary>
    public abstract class TestModelBase : FormulaModelBase
    {
        public const string MZJDZ_AREA_VAR = "每组鉴定值[]";
        public const string QDDJ_CELL_VAR = "强度等级[]";

        /// <summary>
        /// 各组试块强度代表值
        /// </summary>
        protected double[] GetMZJDZList(AxCell cell)
        {
            // Without the area variable n is 0, so every limit below returns null.
            var area = CellUtils.GetAreaVarArea(cell, MZJDZ_AREA_VAR);
            if (area == null)
            {
                return new double[0];
            }
            return FormulaUtils.GetCellNumberList(cell, area.StartCol, area.StartRow, area.EndCol, area.EndRow);
        }

        /// <summary>
        /// 强度等级值 fcu,k，没有设置时为null
        /// </summary>
        private static double? GetFcuk(AxCell cell)
        {
            var position = CellUtils.GetCellPositionByCellVar(cell, QDDJ_CELL_VAR);
            if (position == null)
            {
                return null;
            }
            // CommonUtils.TotalNumberInString turns the grade cell's text into fcu,k. A missing
            // cell variable means no limit is computed.
            return CommonUtils.TotalNumberInString(CellUtils.GetCellString(cell, position));
        }

        /// <summary>
        /// 统计方法（n≥10）：fcu,k + λ1·Sfcu，Sfcu 小于 2.5 时取 2.5
        /// </summary>
        protected double? GetFcukLambda1Sfcu(AxCell cell)
        {
            var values = GetMZJDZList(cell);
            var fcuk = GetFcuk(cell);
            int n = values.Length;
            if (n < 10 || !fcuk.HasValue)
            {
                return null;
            }
            // n = 12 gives 1.15, n = 16 gives 1.05, and n = 20 or more gives 0.95.
            double lambda1 = n <= 14 ? 1.15 : n <= 19 ? 1.05 : 0.95;
            double mean = values.Average();
            // This is the sample deviation with n − 1 as divisor, which is never zero here because
            // n ≥ 10. Example: fcu,k 30, n 12 and an Sfcu of 2.0 raised to 2.5 give 30 + 1.15 ×
            // 2.5 = 32.875.
            double sfcu = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (n - 1));
            if (sfcu < 2.5)
            {
                sfcu = 2.5;
            }
            return fcuk.Value + lambda1 * sfcu;
        }

        /// <summary>
        /// 统计方法（n≥10）：λ2·fcu,k
        /// </summary>
        protected double? GetFcukLambda2(AxCell cell)
        {
            int n = GetMZJDZList(cell).Length;
            var fcuk = GetFcuk(cell);
            if (n < 10 || !fcuk.HasValue)
            {
                return null;
            }
            // C30 with 12 groups gives 0.90 × 30 = 27; above 14 groups the factor is 0.85.
            return (n <= 14 ? 0.90 : 0.85) * fcuk.Value;
        }

        /// <summary>
        /// 非统计方法（n&lt;10）：λ3·fcu,k，C60 以下 λ3 = 1.15，否则 1.10
        /// </summary>
        protected double? GetFcukLambda3(AxCell cell)
        {
            int n = GetMZJDZList(cell).Length;
            var fcuk = GetFcuk(cell);
            if (n == 0 || n >= 10 || !fcuk.HasValue)
            {
                return null;
            }
            // Zero groups already returned null above. C30 with 5 groups gives 1.15 × 30 = 34.5.
            return (fcuk.Value < 60 ? 1.15 : 1.10) * fcuk.Value;
        }

        /// <summary>
        /// 非统计方法（n&lt;10）：λ4·fcu,k，λ4 = 0.95
        /// </summary>
        protected double? GetFcukLambda4(AxCell cell)
        {
            int n = GetMZJDZList(cell).Length;
            var fcuk = GetFcuk(cell);
            if (n == 0 || n >= 10 || !fcuk.HasValue)
            {
                return null;
            }
            return 0.95 * fcuk.Value;
        }

        /// <summary>
        /// fcu,min ≥ λ2·fcu,k
        /// </summary>
        protected bool? GetFcuMinLambda2fcuk(AxCell cell)
        {
            var limit = GetFcukLambda2(cell);
            if (!limit.HasValue)
            {
                return null;
            }
            // A non-null limit means at least ten values were read, so Min never sees an empty
            // list.
            return GetMZJDZList(cell).Min() >= limit.Value;
        }

        /// <summary>
        /// fcu,min ≥ λ4·fcu,k
        /// </summary>
        protected bool? GetFcuMinLambda4fcuk(AxCell cell)
        {
            var limit = GetFcukLambda4(cell);
            if (!limit.HasValue)
            {
                return null;
            }
            // Here a non-null limit means one to nine values, so Min again has at least one value.
            return GetMZJDZList(cell).Min() >= limit.Value;
        }

        /// <summary>
        /// 写到每一页的同一位置（数据也取自每一页）
        /// </summary>
        protected void WriteResult(AxCell cell, int col, int row, string value)
        {
            int totalSheets = cell.GetTotalSheets();
            for (int sheet = 0; sheet < totalSheets; sheet++)
            {
                // Null becomes an empty string, which clears the cell on every sheet.
                cell.SetCellString(col, row, sheet, value ?? string.Empty);
            }
        }

        protected void WriteResult(AxCell cell, int col, int row, double? value)
        {
            // The value is rounded to two decimals first, so 32.875 is written as 32.88.
            WriteResult(cell, col, row, value.HasValue ? Math.Round(value.Value, 2).ToString() : string.Empty);
        }
    }
}
