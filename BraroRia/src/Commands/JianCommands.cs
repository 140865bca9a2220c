/*
 * Declares the commands for inspection-lot tables. Two commands report a changed cell position in
 * a V4 or a TF table, together with random-generation inputs. Two more carry a pass-rate
 * precision, one as a format string and one as a digit count. Precision defaults and the
 * copy-source flag are set on the properties themselves.
 */
using AxCELL50LibU;
using BraroRia.Formulas;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.Jians
{
    /// <summary>
    /// 检验批表格内容变化
    /// </summary>
    public class JianV4CellChangeCommand : Command
    {
        /// <summary>
        /// 表格字符串变量名：有内容时表示不是复制源表
        /// </summary>
        public string IsCopySourceKey { get; } = "global_jian_is_copy_source";

        public AxCell Cell { get; set; }
        public CellPosition ChangePosition { get; set; }
        public bool BuildRandom { get; set; }
        public XFunc<int> GetPassPercentFunc { get; set; }
        public string CheckRecordFormatContent { get; set; }
        /// <summary>
        /// Defaults to true, so a sender that never sets this treats the table as a copy source.
        /// </summary>
        public bool IsCopySourceTable { get; set; } = true;
        public string OriginalCapacity { get; set; }
        public string JianCheckResultFormatContent { get; set; }
        public string JianCheckRecordAllCapacityFormat { get; set; }
        /// <summary>
        /// Both random precisions default to 2 decimal digits when the sender leaves them unset.
        /// </summary>
        public int RandomPrecision { get; set; } = 2;
        public int RandomLess2Precision { get; set; } = 2;
        public bool UnPassRandomNumberShowTag { get; set; }
        public RandomFailNumberIconType RandomFailNumberIcon { get; set; }
    }

    /// <summary>
    /// 检验批（TF）表格内容变化
    /// </summary>
    public class JianTFCellChangeCommand : Command
    {
        public AxCell Cell { get; set; }
        public CellPosition ChangePosition { get; set; }
        public bool BuildRandom { get; set; }
        public string CheckRecordFormatContent { get; set; }
        public string OriginalCapacity { get; set; }
        /// <summary>
        /// TF tables take separate primary and common pass percentages instead of the single
        /// GetPassPercentFunc.
        /// </summary>
        public XFunc<int> GetPrimaryProjectQualifiedPercentFunc { get; set; }
        public XFunc<int> GetCommonProjectQualifiedPercentFunc { get; set; }
    }

    /// <summary>
    /// 修改合格率精度（"0"、"0.0"、"0.00"、"0.000"）
    /// </summary>
    public class ChangePercisionCommand : Command
    {
        /// <summary>
        /// A format string, not a digit count, unlike DecimalPoint in InitialDecimalPoint.
        /// </summary>
        public string Decimalpoint { get; set; }
    }

    /// <summary>
    /// 按小数位数初始化合格率精度
    /// </summary>
    public class InitialDecimalPoint : Command
    {
        public int DecimalPoint { get; set; }
    }
}
