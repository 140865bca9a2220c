/*
 * Per-region numbering dialogs that only choose which segments NumberDialogBase shows and in what
 * order. Every segment except the sequence number starts empty, so the preview initially shows
 * just the sort number until the user fills in the codes.
 */
using AxCELL50LibU;
using NY.Cell.Models;

namespace NYAppCommon.Forms.NumberSelectors.BeiJingFangJian
{
    /// <summary>
    /// 北京房建施工资料编号：分部工程代号-子分部工程代号-资料类别编号-顺序号
    /// </summary>
    public class ShiNumberDialog : NumberDialogBase
    {
        public ShiNumberDialog(AxCell cell, CellPosition position, string sortNo) : base("资料编号", cell, position)
        {
            // The segments are joined in the order they are added; left blank, a segment is
            // skipped rather than leaving a double separator.
            AddPart("分部工程代号", null);
            AddPart("子分部工程代号", null);
            AddPart("资料类别编号", null);
            AddPart("顺序号", sortNo);
        }
    }
}

namespace NYAppCommon.Forms.NumberSelectors.BeiJingShiZheng
{
    /// <summary>
    /// 北京市政施工资料编号：单位工程代号-资料类别编号-顺序号
    /// </summary>
    public class ShiNumberDialog : NumberDialogBase
    {
        public ShiNumberDialog(AxCell cell, CellPosition position, string sortNo) : base("资料编号", cell, position)
        {
            // With the unit code "U1" and category "C2" typed in and sortNo "005", the cell gets
            // "U1-C2-005".
            AddPart("单位工程代号", null);
            AddPart("资料类别编号", null);
            AddPart("顺序号", sortNo);
        }
    }
}

namespace NYAppCommon.Forms.NumberSelectors.HeBeiShiZheng
{
    /// <summary>
    /// 河北市政资料编号：资料类别编号-顺序号
    /// </summary>
    public class CommonNumberDialog : NumberDialogBase
    {
        public CommonNumberDialog(AxCell cell, CellPosition position, string sortNo) : base("资料编号", cell, position)
        {
            AddPart("资料类别编号", null);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 河北市政检验批编号：分部工程代号-分项工程代号-检验批顺序号
    /// </summary>
    public class JianNumberDialog : NumberDialogBase
    {
        /// <summary>
        /// The caption differs from the general data-number dialog, but the sort number still fills
        /// the last segment.
        /// </summary>
        public JianNumberDialog(AxCell cell, CellPosition position, string sortNo) : base("检验批编号", cell, position)
        {
            AddPart("分部工程代号", null);
            AddPart("分项工程代号", null);
            AddPart("检验批顺序号", sortNo);
        }
    }
}
