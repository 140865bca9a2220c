/*
 * Holds the link set on one cell (its code in Note, its formula list and an optional alias), keyed
 * by column, row and sheet. Extension methods on AxCell hand lookups to LinkUtils. CellColors
 * collects the colours used to mark each kind of linked cell.
 */
using System.Collections.Generic;
using System.Drawing;
using AxCELL50LibU;
using NY.Cell.Models;

namespace BraroRia.Links
{
    /// <summary>
    /// 格子上的联动：联动编码（Note）、公式与别名
    /// </summary>
    public class LinkModel
    {
        /// <summary>
        /// Name is not a constructor parameter and stays null until assigned.
        /// </summary>
        public LinkModel(int col, int row, int sheet, string note, List<string> formula)
        {
            Col = col;
            Row = row;
            Sheet = sheet;
            Note = note;
            Formula = formula;
        }

        public int Col { get; set; }
        public int Row { get; set; }
        public int Sheet { get; set; }
        /// <summary>
        /// 联动编码，如 e13、e902
        /// </summary>
        public string Note { get; set; }
        public List<string> Formula { get; set; }
        /// <summary>
        /// 当前格的自定义别名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Every read builds a new CellPosition from the current Col, Row and Sheet. Changing the
        /// returned object leaves the model unchanged, and later changes to the model do not reach
        /// an earlier result.
        /// </summary>
        public CellPosition Position => GetPosition();

        public CellPosition GetPosition()
        {
            return new CellPosition { Col = Col, Row = Row, Sheet = Sheet };
        }
    }

    /// <summary>
    /// 联动在 AxCell 上的写法：cell.GetCellLinkModel(position)、cell.GetLinkPositions(code)
    /// </summary>
    public static class LinkCellExtensions
    {
        public static LinkModel GetCellLinkModel(this AxCell cell, CellPosition position)
        {
            // Both extensions only forward to LinkUtils, so results and null handling are those of
            // LinkUtils.
            return LinkUtils.GetCellLinkModel(cell, position);
        }

        public static List<CellPosition> GetLinkPositions(this AxCell cell, string linkCode)
        {
            return LinkUtils.GetLinkPositions(cell, linkCode);
        }
    }

    /// <summary>
    /// 设置联动时格子使用的颜色
    /// </summary>
    public static class CellColors
    {
        /// <summary>其他设置（e*）</summary>
        public static readonly Color SpecialBackgroundColor = Color.FromArgb(255, 242, 204);
        /// <summary>验收结论（b*）</summary>
        public static readonly Color PingDingBackgroundColor = Color.FromArgb(226, 239, 218);
        /// <summary>区域变量</summary>
        public static readonly Color AreaLinkBackgroundColor = Color.FromArgb(221, 235, 247);
        /// <summary>公式</summary>
        public static readonly Color FormulaLinkBackgroundColor = Color.FromArgb(237, 226, 246);
        /// <summary>工程概况等其他联动</summary>
        public static readonly Color OtherDefaultBackgroundColor = Color.FromArgb(234, 234, 234);
        /// <summary>签字</summary>
        public static readonly Color SignBackgroundColor = Color.FromArgb(252, 228, 214);
        public static readonly Color SignTextColor = Color.FromArgb(192, 0, 0);
        /// <summary>签字图片（f*）</summary>
        public static readonly Color SignaturePictureColor = Color.FromArgb(255, 217, 102);
    }
}
