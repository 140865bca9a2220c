// Stand-in for NY.Cell.CellUtils, the maker's helper library over the AxCELL50LibU.AxCell spreadsheet control
// (neither can be had). Written from the project's callers: sheets 0-based, cols/rows 1-based, positions are
// merge-aware where the callers need it (a merged range is addressed by its top-left cell).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AxCELL50LibU;
using NY.Cell.Models;

namespace NY.Cell {
    public static partial class CellUtils {
        public enum NextPositionDirection {
            Up,
            Left,
            Right,
            /// <summary>The cell below the range reached by going right.</summary>
            DownRight,
            /// <summary>Right, but null past the sheet's last column.</summary>
            RowNoBeyondArea
        }

        public enum MergeRangePositionDirection {
            TopLeft,
            BottomRight
        }

        #region workbook
        /// <summary>A cell control off screen, blank or holding <paramref name="content"/>; give it back with Release.</summary>
        public static AxCell GetCell(byte[] content = null) {
            var cell = new AxCell();
            if (content != null) {
                cell.LoadContent(content);
            }
            return cell;
        }

        public static void Release(AxCell cell) {
            cell?.Dispose();
        }

        /// <summary>The whole workbook as bytes (see CellBook for the format).</summary>
        public static byte[] GetContent(this AxCell cell) {
            return cell.GetContentBytes();
        }

        /// <summary>Loads a whole workbook; null or empty gives a blank one.</summary>
        public static void SetContent(this AxCell cell, byte[] content) {
            cell.LoadContent(content);
        }

        public static byte[] GetBlankCellContent() {
            return CellBook.CreateBlank().ToBytes();
        }

        public static int GetSheetCount(AxCell cell) {
            return cell.GetTotalSheets();
        }

        public static void SetModified(AxCell cell, bool modified) {
            cell.Modified = modified;
        }

        /// <summary>Whether the workbook's content was changed (or marked so) since it was loaded.</summary>
        public static bool GetModified(AxCell cell) {
            return cell.Modified;
        }

        /// <summary>Appends every sheet of <paramref name="fromCell"/> to <paramref name="cell"/> (the sheets only: variables stay behind).</summary>
        public static void MergeSheet(AxCell cell, AxCell fromCell) {
            var book = cell.Book;
            book.InsertSheetsFrom(fromCell.Book, 0, fromCell.Book.Sheets.Count, book.Sheets.Count, false);
            cell.Modified = true;
            cell.ReDraw();
        }

        /// <summary>One workbook holding the sheets of all the given ones in order; variables of the later ones come along where their names are free.</summary>
        public static byte[] MergeCell(List<byte[]> cellFileDatas) {
            CellBook merged = null;
            foreach (var data in cellFileDatas ?? new List<byte[]>()) {
                var book = CellBook.FromBytes(data);
                if (merged == null) {
                    merged = book;
                } else {
                    merged.InsertSheetsFrom(book, 0, book.Sheets.Count, merged.Sheets.Count, true);
                }
            }
            return (merged ?? CellBook.CreateBlank()).ToBytes();
        }
        #endregion

        #region texts
        /// <summary>The cell's text; null for a null position.</summary>
        public static string GetCellString(this AxCell cell, CellPosition position) {
            if (position == null) return null;
            return cell.GetCellString(position.Col, position.Row, position.Sheet);
        }

        public static void SetCellString(this AxCell cell, CellPosition position, string value) {
            if (position == null) return;
            cell.SetCellString(position.Col, position.Row, position.Sheet, value);
        }

        /// <summary>The text including what is typed in the open editor on that cell.</summary>
        public static string GetCellStringInEditing(this AxCell cell, CellPosition position) {
            if (position == null) return null;
            return cell.EditingText(position.Col, position.Row, position.Sheet) ?? cell.GetCellString(position.Col, position.Row, position.Sheet);
        }

        public static void SetCellNote(AxCell cell, CellPosition position, string note) {
            cell.SetCellNote(position.Col, position.Row, position.Sheet, note);
        }
        #endregion

        #region positions and areas
        /// <summary>Every position of the workbook (sheet by sheet, row by row); cells covered by a merge are left out.</summary>
        public static List<CellPosition> GetCellPositions(AxCell cell) {
            var list = new List<CellPosition>();
            for (int sheet = 0; sheet < cell.Book.Sheets.Count; sheet++) {
                var s = cell.Book.Sheets[sheet];
                list.AddRange(GetCellPositions(cell, new CellArea { Sheet = sheet, StartCol = 1, StartRow = 1, EndCol = s.Cols, EndRow = s.Rows }));
            }
            return list;
        }

        /// <summary>The positions of an area row by row; a merged range counts once, at its top-left. A null area gives none.</summary>
        public static List<CellPosition> GetCellPositions(AxCell cell, CellArea area) {
            var list = new List<CellPosition>();
            var s = area == null ? null : cell.Sheet(area.Sheet);
            if (s == null) return list;
            for (int row = Math.Max(1, area.StartRow); row <= area.EndRow; row++) {
                for (int col = Math.Max(1, area.StartCol); col <= area.EndCol; col++) {
                    var m = s.FindMerge(col, row);
                    if (m != null && (m.StartCol != col || m.StartRow != row)) continue;
                    list.Add(new CellPosition { Sheet = area.Sheet, Col = col, Row = row });
                }
            }
            return list;
        }

        public static CellPosition GetCurrentPosition(this AxCell cell) {
            return new CellPosition { Sheet = cell.GetCurSheet(), Col = cell.GetCurrentCol(), Row = cell.GetCurrentRow() };
        }

        public static CellArea GetSelectedArea(AxCell cell) {
            int startCol = 0, startRow = 0, endCol = 0, endRow = 0;
            cell.GetSelectRange(ref startCol, ref startRow, ref endCol, ref endRow);
            return new CellArea { Sheet = cell.GetCurSheet(), StartCol = startCol, StartRow = startRow, EndCol = endCol, EndRow = endRow };
        }

        public static bool CheckAreaIncludePostion(CellArea area, CellPosition position) {
            return area != null && position != null && area.Sheet == position.Sheet
                && position.Col >= area.StartCol && position.Col <= area.EndCol
                && position.Row >= area.StartRow && position.Row <= area.EndRow;
        }

        /// <summary>The neighbour in a direction, <paramref name="step"/> ranges away, merged ranges counting as one; null off the sheet.</summary>
        public static CellPosition GetNextPosition(AxCell cell, CellPosition position, NextPositionDirection direction, int step = 1) {
            if (position == null) return null;
            var s = cell.Sheet(position.Sheet);
            if (s == null) return null;
            var range = RangeOf(s, position.Col, position.Row);
            int col = range.StartCol, row = range.StartRow;
            var move = direction == NextPositionDirection.DownRight ? NextPositionDirection.Right : direction;
            for (int i = 0; i < step; i++) {
                switch (move) {
                    case NextPositionDirection.Up:
                        col = range.StartCol;
                        row = range.StartRow - 1;
                        break;
                    case NextPositionDirection.Left:
                        col = range.StartCol - 1;
                        row = range.StartRow;
                        break;
                    default:
                        col = range.EndCol + 1;
                        row = range.StartRow;
                        break;
                }
                if (col < 1 || row < 1 || (move == NextPositionDirection.RowNoBeyondArea && col > s.Cols)) return null;
                range = RangeOf(s, col, row);
            }
            if (direction == NextPositionDirection.DownRight) {
                range = RangeOf(s, range.StartCol, range.EndRow + 1);
            }
            return new CellPosition { Sheet = position.Sheet, Col = range.StartCol, Row = range.StartRow };
        }

        /// <summary>The merged range holding (col,row), or the cell alone.</summary>
        private static CellRange RangeOf(CellSheet sheet, int col, int row) {
            return sheet?.FindMerge(col, row) ?? new CellRange { StartCol = col, StartRow = row, EndCol = col, EndRow = row };
        }

        private static CellArea ToArea(CellRange range, int sheet) {
            return new CellArea { Sheet = sheet, StartCol = range.StartCol, StartRow = range.StartRow, EndCol = range.EndCol, EndRow = range.EndRow };
        }

        /// <summary>The area of the merged range holding the position, or the one cell.</summary>
        public static CellArea GetAreaOnPostion(AxCell cell, CellPosition position) {
            if (position == null) return null;
            return ToArea(RangeOf(cell.Sheet(position.Sheet), position.Col, position.Row), position.Sheet);
        }

        /// <summary>Bottom-right of the merged range holding the cell (the cell itself when not merged).</summary>
        public static CellPosition GetMergeRangeEndPosition(AxCell cell, int sheet, int col, int row) {
            var range = RangeOf(cell.Sheet(sheet), col, row);
            return new CellPosition { Sheet = sheet, Col = range.EndCol, Row = range.EndRow };
        }

        public static CellPosition GetMergeRangePosition(AxCell cell, CellPosition position, MergeRangePositionDirection direction) {
            if (position == null) return null;
            var range = RangeOf(cell.Sheet(position.Sheet), position.Col, position.Row);
            return direction == MergeRangePositionDirection.TopLeft
                ? new CellPosition { Sheet = position.Sheet, Col = range.StartCol, Row = range.StartRow }
                : new CellPosition { Sheet = position.Sheet, Col = range.EndCol, Row = range.EndRow };
        }

        /// <summary>Top-left of the merged range holding the position (the position itself when not merged).</summary>
        public static CellPosition GetMergeRangePostion(AxCell cell, CellPosition position) {
            return GetMergeRangePosition(cell, position, MergeRangePositionDirection.TopLeft);
        }

        /// <summary>Merges an area (ranges overlapping it are dissolved first); returns its top-left.</summary>
        public static CellPosition MergeCells(AxCell cell, CellArea area) {
            var s = area == null ? null : cell.Sheet(area.Sheet);
            if (s == null) return null;
            int startCol = Math.Min(area.StartCol, area.EndCol), endCol = Math.Max(area.StartCol, area.EndCol);
            int startRow = Math.Min(area.StartRow, area.EndRow), endRow = Math.Max(area.StartRow, area.EndRow);
            s.Merges.RemoveAll(m => m.Overlaps(startCol, startRow, endCol, endRow));
            if (endCol > startCol || endRow > startRow) {
                s.Merges.Add(new CellRange { StartCol = startCol, StartRow = startRow, EndCol = endCol, EndRow = endRow });
                if (endCol > s.Cols) s.Cols = endCol;
                if (endRow > s.Rows) s.Rows = endRow;
            }
            cell.Modified = true;
            cell.ReDraw();
            return new CellPosition { Sheet = area.Sheet, Col = startCol, Row = startRow };
        }

        public static CellPosition MergeCells(AxCell cell, CellPosition start, CellPosition end) {
            if (start == null || end == null) return null;
            return MergeCells(cell, new CellArea { Sheet = start.Sheet, StartCol = start.Col, StartRow = start.Row, EndCol = end.Col, EndRow = end.Row });
        }

        /// <summary>Dissolves the merged ranges overlapping an area; returns the area they and it covered.</summary>
        public static CellArea UnMergeCells(AxCell cell, CellArea area) {
            var s = area == null ? null : cell.Sheet(area.Sheet);
            if (s == null) return area;
            var result = new CellRange { StartCol = area.StartCol, StartRow = area.StartRow, EndCol = area.EndCol, EndRow = area.EndRow };
            foreach (var m in s.Merges.Where(m => m.Overlaps(area.StartCol, area.StartRow, area.EndCol, area.EndRow)).ToList()) {
                result.StartCol = Math.Min(result.StartCol, m.StartCol);
                result.StartRow = Math.Min(result.StartRow, m.StartRow);
                result.EndCol = Math.Max(result.EndCol, m.EndCol);
                result.EndRow = Math.Max(result.EndRow, m.EndRow);
                s.Merges.Remove(m);
            }
            cell.Modified = true;
            cell.ReDraw();
            return ToArea(result, area.Sheet);
        }

        /// <summary>Dissolves the merged range holding the position; returns its former area (the one cell when not merged).</summary>
        public static CellArea UnMergeCells(AxCell cell, CellPosition position) {
            if (position == null) return null;
            var area = GetAreaOnPostion(cell, position);
            return UnMergeCells(cell, area);
        }
        #endregion

        #region variables
        /// <summary>Every variable in index order with its kind.</summary>
        public static List<VarInfo> GetAllVars(AxCell cell) {
            return cell.Book.Vars.Select(v => new VarInfo { Name = v.Name, Type = (VarType)v.Type }).ToList();
        }

        public static List<VarInfo> GetVarInfos(this AxCell cell) {
            return GetAllVars(cell);
        }

        /// <summary>The area of an area variable; null when there is none of that name.</summary>
        public static CellArea GetAreaVarArea(this AxCell cell, string areaVarName) {
            var v = cell.Book.FindVar(areaVarName, CellVariable.TypeArea);
            return v == null ? null : new CellArea { Sheet = v.Sheet, StartCol = v.Col, StartRow = v.Row, EndCol = v.EndCol, EndRow = v.EndRow };
        }

        /// <summary>The position of a cell variable; null when there is none of that name.</summary>
        public static CellPosition GetCellPositionByCellVar(AxCell cell, string cellVarName) {
            var v = cell.Book.FindVar(cellVarName, CellVariable.TypeCell);
            return v == null ? null : new CellPosition { Sheet = v.Sheet, Col = v.Col, Row = v.Row };
        }

        /// <summary>Positions of the cell variables whose names start with the prefix, in index order.</summary>
        public static List<CellPosition> GetCellPositionsByCellVarNamePrefix(AxCell cell, string prefix) {
            return cell.Book.Vars.Where(v => v.Type == CellVariable.TypeCell && v.Name.StartsWith(prefix ?? "", StringComparison.Ordinal))
                .Select(v => new CellPosition { Sheet = v.Sheet, Col = v.Col, Row = v.Row }).ToList();
        }

        /// <summary>The value of a string variable; null when there is none.</summary>
        public static string GetStringVarContent(this AxCell cell, string varName) {
            string value = null;
            return cell.GetStringVar(varName, ref value) ? value : null;
        }

        public static void SetStringVarContent(AxCell cell, string varName, string content) {
            cell.DefineStringVar(varName, content);
        }

        public static void SetCellStringByCellVar(AxCell cell, string cellVarName, string value) {
            SetCellString(cell, GetCellPositionByCellVar(cell, cellVarName), value);
        }

        public static void DefineAreaVar(AxCell cell, string name, CellArea area) {
            if (string.IsNullOrEmpty(name) || area == null) return;
            cell.Book.DefineVar(new CellVariable {
                Name = name, Type = CellVariable.TypeArea, Sheet = area.Sheet,
                Col = area.StartCol, Row = area.StartRow, EndCol = area.EndCol, EndRow = area.EndRow
            });
            cell.Modified = true;
        }

        public static void DefineCellVar(AxCell cell, string name, CellPosition position) {
            if (string.IsNullOrEmpty(name) || position == null) return;
            cell.Book.DefineVar(new CellVariable { Name = name, Type = CellVariable.TypeCell, Sheet = position.Sheet, Col = position.Col, Row = position.Row });
            cell.Modified = true;
        }

        public static void DeleteVar(AxCell cell, string name) {
            cell.DeleteVar(cell.GetIndex(name));
        }

        public static void DeleteAllVar(AxCell cell) {
            cell.Book.Vars.Clear();
            cell.Modified = true;
        }
        #endregion

        #region cell attributes
        public static void SetTextColor(AxCell cell, int sheet, int col, int row, Color color) {
            var item = cell.WriteItem(col, row, sheet);
            if (item != null) item.TextColor = color.ToArgb();
            cell.ReDraw();
        }

        public static void SetFontFamily(AxCell cell, int sheet, int col, int row, string fontFamily) {
            var item = cell.WriteItem(col, row, sheet);
            if (item != null) item.FontFamily = fontFamily;
        }

        public static void SetBackgroundColor(AxCell cell, CellPosition position, Color color) {
            var item = cell.WriteItem(position.Col, position.Row, position.Sheet);
            if (item != null) item.BackColor = color.ToArgb();
            cell.ReDraw();
        }

        /// <summary>Takes the fill colour off a cell.</summary>
        public static void SetEmptyBackgroundColor(AxCell cell, CellPosition position) {
            var item = cell.Item(position.Col, position.Row, position.Sheet);
            if (item != null) item.BackColor = null;
            cell.Modified |= item != null;
            cell.ReDraw();
        }

        public static void SetEmptyBackgroundColor(AxCell cell, CellArea area) {
            foreach (var position in GetCellPositions(cell, area)) {
                SetEmptyBackgroundColor(cell, position);
            }
        }

        public static InputType GetInputType(this AxCell cell, int sheet, int col, int row) {
            var item = cell.Item(col, row, sheet);
            return item == null ? InputType.UserFill : (InputType)item.InputType;
        }

        public static void SetInputType(this AxCell cell, int sheet, int col, int row, InputType type) {
            var item = cell.WriteItem(col, row, sheet);
            if (item != null) item.InputType = (int)type;
        }

        public static CellType GetCellType(this AxCell cell, CellPosition position) {
            return GetCellType(cell, position.Col, position.Row, position.Sheet);
        }

        public static CellType GetCellType(AxCell cell, int col, int row, int sheet) {
            var item = cell.Item(col, row, sheet);
            return item == null ? CellType.Normal : (CellType)item.CellType;
        }

        /// <summary>Whether the cell's check box is ticked.</summary>
        public static bool GetCheckStatusInEditing(this AxCell cell, CellPosition position) {
            return GetCheckStatusInEditing(cell, position.Col, position.Row, position.Sheet);
        }

        public static bool GetCheckStatusInEditing(AxCell cell, int col, int row, int sheet) {
            var item = cell.Item(col, row, sheet);
            return item != null && item.CheckState == 1;
        }

        /// <summary>Records a border line on an area (kept with the sheet; the plain grid paints no borders).</summary>
        public static void DrawGridLine(AxCell cell, CellArea area, GridLineBorderType border, GridLineType type) {
            var s = area == null ? null : cell.Sheet(area.Sheet);
            if (s == null) return;
            s.GridLines.Add(new GridLine { StartCol = area.StartCol, StartRow = area.StartRow, EndCol = area.EndCol, EndRow = area.EndRow, Border = (int)border, LineType = (int)type });
            cell.Modified = true;
        }
        #endregion

        #region images and marks
        public static void DeleteImage(AxCell cell, CellPosition position) {
            var item = cell.Item(position.Col, position.Row, position.Sheet);
            if (item != null) {
                item.ImageIndex = -1;
                item.Mark = null;
                cell.Modified = true;
            }
            cell.ReDraw();
        }

        /// <summary>
        /// Marks take image slot 0; the kind is kept for painting.
        /// </summary>
        private static void SetMark(AxCell cell, CellPosition position, string mark) {
            var item = cell.WriteItem(position.Col, position.Row, position.Sheet);
            if (item != null) {
                item.ImageIndex = 0;
                item.Mark = mark;
            }
            cell.ReDraw();
        }

        /// <summary>A corner-triangle mark.</summary>
        public static void SetCellShangJiaoImage(AxCell cell, CellPosition position) {
            SetMark(cell, position, "ShangJiao");
        }

        /// <summary>A circle mark.</summary>
        public static void SetCellYuanImage(AxCell cell, CellPosition position) {
            SetMark(cell, position, "Yuan");
        }

        /// <summary>A square mark.</summary>
        public static void SetCellFangImage(AxCell cell, CellPosition position) {
            SetMark(cell, position, "Fang");
        }

        /// <summary>The blank mark: the value is marked as failed, nothing is drawn.</summary>
        public static void SetCellKongBai(AxCell cell, CellPosition position) {
            SetMark(cell, position, "KongBai");
        }
        #endregion
    }
}
