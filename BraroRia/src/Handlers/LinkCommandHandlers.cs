/*
 * Applies and removes link markings on cells of a spreadsheet control. Setting a link first
 * resolves the node through the injected lookup. Depending on the node's type, it then tags and
 * styles each cell's link model, defines one area variable over the whole area, or appends a
 * formula to each cell's link model. The single-cell command goes through the area path as a
 * one-cell area. Clearing removes link models, cell variables, notes, date formatting and fill,
 * either over a range or over every sheet. It also deletes the area variables that the cleared
 * cells fall in.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Utils;
using BraroRia.Commands.Links;
using BraroRia.Links;
using BraroRia.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BraroRia.Handlers
{
    public class LinkCommandHandlers :
        ICommandHandler<ClearAllLinkToCellCommand>,
        ICommandHandler<ClearLinkToCellCommand>,
        ICommandHandler<SetLinkToCellAreaCommand>,
        ICommandHandler<SetLinkToCellCommand>
    {
        /// <summary>
        /// Resolves a link node code to its node; a null result makes the set-link handler return
        /// without changing anything.
        /// </summary>
        private XFunc<LinkNodeModel, string> _getTagInfo;

        public LinkCommandHandlers(XFunc<LinkNodeModel, string> getTagInfo)
        {
            _getTagInfo = getTagInfo;
        }

        /// <summary>
        /// Marks a cell as a date cell; it is used only for the E1 and E13 link ids and is matched
        /// by the style-12 check in the range clear.
        /// </summary>
        static void SetDateStyle(AxCell cell, CellPosition position)
        {
            cell.SetCellDateStyle(position.Col, position.Row, position.Sheet, 12);
            cell.SetCellNumType(position.Col, position.Row, position.Sheet, 7);
        }

        /// <summary>
        /// Resets date formatting only where it is present: the date style is zeroed only when it
        /// is above 0, and the number type is set to 7 only when it reads 3 or 4, so other number
        /// types are left alone.
        /// </summary>
        static void ClearDateStyle(AxCell cell, CellPosition position)
        {
            int styleType1 = cell.GetCellDateStyle(position.Col, position.Row, position.Sheet);
            if (styleType1 > 0)
            {
                cell.SetCellDateStyle(position.Col, position.Row, position.Sheet, 0);
            }
            int styleType2 = cell.GetCellNumType(position.Col, position.Row, position.Sheet);
            if (styleType2 == 3 || styleType2 == 4)
            {
                cell.SetCellNumType(position.Col, position.Row, position.Sheet, 7);
            }
        }

        public void Handle(SetLinkToCellAreaCommand command)
        {
            var node = _getTagInfo(command.LinkNodeCode);
            if (node == null)
            {
                return;
            }

            var cell = command.Cell;
            var poss = NY.Cell.CellUtils.GetCellPositions(cell, command.Area);
            // Link nodes pick at most a fill colour, a text colour, sign text and a date note from
            // the id prefix, then apply them to every position in the area.
            if (node.Type == LinkNodeType.Link)
            {
                Color? foreColor = null, backColor = null;
                string sign = null;
                string date = null;
                // Prefixes are tested in order and only the first match applies; e15 is tested
                // inside the e branch because it also starts with e, so e15 carries its data as a
                // date note while every other e id gets the special fill.
                if (node.Id.StartsWith("e", StringComparison.OrdinalIgnoreCase))
                {
                    if (node.Id.StartsWith("e15", StringComparison.OrdinalIgnoreCase))
                    {
                        date = node.Data;
                    }
                    else
                    {
                        backColor = CellColors.SpecialBackgroundColor;
                    }
                }
                else if (node.Id.StartsWith("b", StringComparison.OrdinalIgnoreCase))
                {
                    backColor = CellColors.PingDingBackgroundColor;
                }
                else if (node.Id.StartsWith("f", StringComparison.OrdinalIgnoreCase))
                {
                    backColor = CellColors.SignaturePictureColor;
                }
                else if (node.Id.StartsWith("g", StringComparison.OrdinalIgnoreCase))
                {
                    // Ids starting with g1 or g2 get no colour, text or note here; other g ids
                    // write the node data as the cell text.
                    if (!node.Id.StartsWith("g1", StringComparison.OrdinalIgnoreCase) && !node.Id.StartsWith("g2", StringComparison.OrdinalIgnoreCase))
                    {//签字
                        backColor = CellColors.SignBackgroundColor;
                        foreColor = CellColors.SignTextColor;
                        sign = node.Data;
                    }
                }
                else if (node.Id.StartsWith("h", StringComparison.OrdinalIgnoreCase))
                {
                    date = node.Data;
                }
                else
                {
                    // Any id not starting with e, b, f, g or h falls back to this default fill.
                    backColor = CellColors.OtherDefaultBackgroundColor;
                }

                foreach (var pos in poss)
                {
                    // Reuses the cell's existing link model so formulas added by an earlier
                    // formula link are kept, creating an empty one otherwise; only the note is
                    // overwritten with the node id.
                    var linkModel = LinkUtils.GetCellLinkModel(cell, pos) ?? new LinkModel(pos.Col, pos.Row, pos.Sheet, null, null);
                    linkModel.Note = node.Id;
                    LinkUtils.SetLinkModel(cell, pos, linkModel);

                    if (backColor != null)
                    {
                        NY.Cell.CellUtils.SetBackgroundColor(cell, pos, backColor.Value);
                    }

                    if (foreColor != null)
                    {
                        NY.Cell.CellUtils.SetTextColor(cell, pos.Sheet, pos.Col, pos.Row, foreColor.Value);
                    }
                    if (sign != null)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, pos, sign);
                    }
                    // The note always ends up as either the date data or empty, so relinking a
                    // cell drops a note left by an earlier link.
                    if (date != null)
                    {
                        NY.Cell.CellUtils.SetCellNote(cell, pos, date);
                    }
                    else
                    {
                        NY.Cell.CellUtils.SetCellNote(cell, pos, "");
                    }

                    // E1 and E13 turn the cell into a date cell with a blank year-month-day
                    // template as its text; every other id clears date formatting, so relinking
                    // from E1 to another id does not leave a date cell behind.
                    if (SpecialSNotes.E1.Equals(node.Id, StringComparison.OrdinalIgnoreCase) || SpecialSNotes.E13.Equals(node.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        SetDateStyle(cell, pos);
                        NY.Cell.CellUtils.SetCellString(cell, pos, "  年  月  日");
                    }
                    else
                    {
                        ClearDateStyle(cell, pos);
                    }
                }
            }
            else if (node.Type == LinkNodeType.Area)
            {
                var backColor = CellColors.AreaLinkBackgroundColor;
                // Builds the variable name from the node data: "Name\r\n" loses the trailing \n,
                // then the \r, and becomes "Name[]"; null data gives just "[]" because
                // concatenating null with a string yields that string.
                string vcString = node.Data?.TrimEnd('\n')?.TrimEnd('\r') + "[]";
                foreach (var pos in poss)
                {
                    NY.Cell.CellUtils.SetBackgroundColor(cell, pos, backColor);
                    // The variable always spans the whole command area; only the fill is applied
                    // per position.
                    NY.Cell.CellUtils.DefineAreaVar(cell, vcString, command.Area);
                }
            }
            else if (node.Type == LinkNodeType.Formula)
            {
                var backColor = CellColors.FormulaLinkBackgroundColor;
                var formula = node.Data;
                // Formula links take effect only for ids starting with e and non-empty data; any
                // other formula node changes nothing.
                if (node.Id.StartsWith("e", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(formula))
                    {
                        foreach (var pos in poss)
                        {
                            var linkM = LinkUtils.GetCellLinkModel(cell, pos) ?? new LinkModel(pos.Col, pos.Row, pos.Sheet, null, null);
                            if (linkM.Formula == null)
                            {
                                linkM.Formula = new List<string>();
                            }
                            linkM.Note = node.Id;
                            // Adding only missing formulas means applying the same formula link
                            // twice keeps one copy, while different formulas accumulate on the
                            // cell.
                            if (!linkM.Formula.Contains(formula))
                            {
                                linkM.Formula.Add(formula);
                            }
                            NY.Cell.CellUtils.SetBackgroundColor(cell, pos, backColor);
                            LinkUtils.SetLinkModel(cell, pos, linkM);
                        }
                    }
                }
            }
            else if (node.Type == LinkNodeType.None)
            {
                // Any other node type also falls through without changes.
                return;
            }
        }

        public void Handle(SetLinkToCellCommand command)
        {
            // Wraps the single position as an area whose start and end are equal, so both commands
            // share one code path.
            Handle(new SetLinkToCellAreaCommand
            {
                Cell = command.Cell,
                LinkNodeCode = command.LinkNodeCode,
                Area = new NY.Cell.Models.CellArea
                {
                    Sheet = command.Position.Sheet,
                    StartCol = command.Position.Col,
                    EndCol = command.Position.Col,
                    StartRow = command.Position.Row,
                    EndRow = command.Position.Row,
                }
            });
        }

        /// <summary>
        /// Clears a rectangular range on one sheet. Row and column bounds are inclusive, so a
        /// one-cell area clears exactly that cell.
        /// </summary>
        public void Handle(ClearLinkToCellCommand command)
        {
            var cell = command.Cell;
            var sheet = command.Area.Sheet;
            var startRow = command.Area.StartRow;
            var endRow = command.Area.EndRow;
            var startCol = command.Area.StartCol;
            var endCol = command.Area.EndCol;

            //包含清理区域的变化区域
            var varAreaStrs = (cell.GetVarInfos()?.FindAll(m => m.Type == VarType.AreaVar)).Mapping(m => new KeyValuePair<string, NY.Cell.Models.CellArea>(m.Name, cell.GetAreaVarArea(m.Name)));
            // Collects each area variable, read once before any deletion, that contains a cleared
            // cell; the Contains check records each variable once even when many cleared cells lie
            // inside it.
            var varAreaLists = new List<KeyValuePair<string, NY.Cell.Models.CellArea>>();

            for (var row = startRow; row <= endRow; row++)
            {
                for (var col = startCol; col <= endCol; col++)
                {
                    //取消连接
                    LinkUtils.DeleteCellLinkModel(cell, new CellPosition { Col = col, Row = row, Sheet = sheet });
                    //还原格式
                    if (cell.GetCellDateStyle(col, row, sheet) == 12)
                    {
                        // Only cells with date style 12, the value SetDateStyle sets, are reset
                        // and given a blank date template as text; unlike ClearDateStyle, the
                        // number type is left unchanged.
                        cell.SetCellDateStyle(col, row, sheet, 0);
                        cell.SetCellString(col, row, sheet, "年   月   日");
                    }
                    //取消文单变量
                    cell.DeleteVar(cell.GetIndex(cell.FindCellVar(col, row, sheet)));
                    //去除备注
                    cell.SetCellNote(col, row, sheet, "");
                    //初始化填充色
                    NY.Cell.CellUtils.SetEmptyBackgroundColor(cell, new CellPosition { Col = col, Row = row, Sheet = sheet });
                    //判定包含了变化区域
                    foreach (var item in varAreaStrs)
                    {
                        if (!varAreaLists.Contains(item))
                        {
                            // One cleared cell inside a variable's area marks the whole variable
                            // for removal.
                            if (NY.Cell.CellUtils.CheckAreaIncludePostion(item.Value, new CellPosition { Sheet = sheet, Col = col, Row = row }))
                            {
                                varAreaLists.Add(item);
                            }
                        }
                    }
                }
            }
            // Each marked variable is deleted and its entire area loses its fill, including cells
            // outside the cleared range; clearing one cell of a three-cell area variable unfills
            // all three.
            foreach (var item in varAreaLists)
            {
                string varName = item.Key;
                var varArea = item.Value;
                cell.DeleteVar(cell.GetIndex(varName));
                NY.Cell.CellUtils.SetEmptyBackgroundColor(cell, varArea);
            }
        }

        /// <summary>
        /// Clears every cell of every sheet, each sheet bounded by its own column and row counts,
        /// then deletes all area variables and all 条件变量 variables.
        /// </summary>
        public void Handle(ClearAllLinkToCellCommand command)
        {
            var cell = command.Cell;
            //包含清理区域的变化区域
            var varAreaStrs = (cell.GetVarInfos()?.FindAll(m => m.Type == VarType.AreaVar)).Mapping(m => new KeyValuePair<string, NY.Cell.Models.CellArea>(m.Name, cell.GetAreaVarArea(m.Name)));

            var totalSheets = cell.GetTotalSheets();

            // Sheet indices run from 0 to totalSheets - 1.
            for (var sheet = 0; sheet < totalSheets; sheet++)
            {
                var cols = cell.GetCols(sheet);
                var rows = cell.GetRows(sheet);

                for (var row = 0; row < rows; row++)
                {
                    for (var col = 0; col < cols; col++)
                    {
                        var position = new CellPosition { Sheet = sheet, Row = row, Col = col };
                        //取消连接
                        LinkUtils.DeleteCellLinkModel(cell, new CellPosition { Col = col, Row = row, Sheet = sheet });
                        // Uses ClearDateStyle instead of the range clear's style-12 check, so no
                        // date template text is written here.
                        ClearDateStyle(cell, position);
                        cell.DeleteVar(cell.GetIndex(cell.FindCellVar(col, row, sheet)));
                        cell.SetCellNote(col, row, sheet, "");
                        //初始化填充色
                        NY.Cell.CellUtils.SetEmptyBackgroundColor(cell, new CellPosition { Col = col, Row = row, Sheet = sheet });
                    }
                }
            }
            // Area variables captured before the loop are deleted by name, whether or not any cell
            // was inside them.
            foreach (var item in varAreaStrs)
            {
                string varName = item.Key;
                var varArea = item.Value;
                cell.DeleteVar(cell.GetIndex(varName));
            }
            // Variable info is read again after the deletions above to find the 条件变量 variables; a
            // null list deletes nothing.
            var varInfos = NY.Cell.CellUtils.GetVarInfos(cell)?.FindAll(m => m.Type == VarType.条件变量);
            if (varInfos != null)
            {
                foreach (var varInfo in varInfos)
                {
                    cell.DeleteVar(cell.GetIndex(varInfo.Name));
                }
            }
        }
    }
}
