// Stand-in for AxCELL50LibU.AxCell, the ActiveX spreadsheet control (Windows-only COM), which can't be had.
// A plain Control holding an in-memory workbook (CellBook): the native int (col,row,sheet) API that the
// program calls. Sheets are 0-based; cols and rows 1-based (0 = the header column/row: reads give empty
// values, writes are ignored, as are writes to sheets that don't exist). Painting and typing: AxCell.View.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AxCELL50LibU {
    public partial class AxCell : Control {
        internal CellBook Book { get; private set; } = CellBook.CreateBlank();

        /// <summary>Set by every change of the content (as the control marks its workbook changed) and CellUtils.SetModified; cleared when new content is loaded.</summary>
        internal bool Modified { get; set; }

        /// <summary>When true the user can select but not edit, delete or toggle check boxes (API writes still work).</summary>
        public bool ReadOnly { get; set; }

        /// <summary>Raised when the user's edit of a cell is committed: an editor commit that changes the text raises it before storing the text, while GetCellStringInEditing still gives it; Delete raises it after clearing a text.</summary>
        public event Action<NY.Cell.Models.CellPosition> CellEdited;

        /// <summary>Raised after a click toggled a check box cell.</summary>
        public event Action<NY.Cell.Models.CellPosition> CheckChanged;

        internal void RaiseCellEdited(int col, int row, int sheet) {
            Modified = true;
            CellEdited?.Invoke(new NY.Cell.Models.CellPosition { Col = col, Row = row, Sheet = sheet });
        }

        internal void RaiseCheckChanged(int col, int row, int sheet) {
            Modified = true;
            CheckChanged?.Invoke(new NY.Cell.Models.CellPosition { Col = col, Row = row, Sheet = sheet });
        }

        /// <summary>Manual calculation switch. The stand-in holds no formulas, so it changes nothing.</summary>
        public bool CalcManaually { get; set; }

        #region content (CellUtils.GetContent/SetContent go through these)
        /// <summary>The workbook's bytes; text still in the open editor is not part of them until SaveEdit.</summary>
        internal byte[] GetContentBytes() {
            return Book.ToBytes();
        }

        internal void LoadContent(byte[] content) {
            CloseEditor(false);
            Book = CellBook.FromBytes(content);
            Modified = false;
            ClampCurrent();
            Repaint();
        }

        internal void SetBook(CellBook book) {
            CloseEditor(false);
            Book = book;
            Modified = true;
            ClampCurrent();
            Repaint();
        }

        public int OpenFile(string fileName, string password) {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) {
                return -1;
            }
            LoadContent(File.ReadAllBytes(fileName));
            return 1;
        }

        public int SaveFile(string fileName, int type) {
            File.WriteAllBytes(fileName, GetContentBytes());
            return 1;
        }
        #endregion

        #region sheets
        internal CellSheet Sheet(int sheet) {
            return Book.GetSheet(sheet);
        }

        internal CellItem Item(int col, int row, int sheet) {
            var s = Book.GetSheet(sheet);
            return s == null ? null : s.Get(col, row);
        }

        /// <summary>The cell to write to, created if needed; null when the address is outside the workbook.</summary>
        internal CellItem WriteItem(int col, int row, int sheet) {
            var s = Book.GetSheet(sheet);
            Modified |= s != null;
            return s == null ? null : s.GetOrAdd(col, row);
        }

        public int GetTotalSheets() {
            return Book.Sheets.Count;
        }

        public int GetCurSheet() {
            return Book.CurSheet;
        }

        public int GetCurrentCol() {
            return Book.CurCol;
        }

        public int GetCurrentRow() {
            return Book.CurRow;
        }

        /// <summary>Column count including the header column 0, so columns run 0..GetCols-1.</summary>
        public int GetCols(int sheet) {
            var s = Book.GetSheet(sheet);
            return s == null ? 0 : s.Cols + 1;
        }

        /// <summary>Row count including the header row 0, so rows run 0..GetRows-1.</summary>
        public int GetRows(int sheet) {
            var s = Book.GetSheet(sheet);
            return s == null ? 0 : s.Rows + 1;
        }

        /// <summary>Column width in pixels (the unit argument is not told apart).</summary>
        public float GetColWidth(int type, int col, int sheet) {
            var s = Book.GetSheet(sheet);
            return s == null ? 0 : s.GetColWidth(col);
        }

        public void SetSheetLabel(int sheet, string label) {
            var s = Book.GetSheet(sheet);
            if (s != null) {
                s.Label = label;
                Modified = true;
                Repaint();
            }
        }

        public string GetSheetLabel(int sheet) {
            var s = Book.GetSheet(sheet);
            return s == null ? "" : s.Label ?? "";
        }

        /// <summary>Inserts <paramref name="count"/> blank sheets before <paramref name="sheet"/>.</summary>
        public void InsertSheet(int sheet, int count) {
            if (count <= 0) return;
            sheet = Math.Max(0, Math.Min(sheet, Book.Sheets.Count));
            Book.ShiftSheetVars(sheet, count);
            for (int i = 0; i < count; i++) {
                Book.Sheets.Insert(sheet + i, CellSheet.CreateBlank(sheet + i));
            }
            Modified = true;
            Repaint();
        }

        /// <summary>Deletes sheets; their cell and area variables go with them, later ones move up.</summary>
        public void DeleteSheet(int sheet, int count) {
            if (sheet < 0 || sheet >= Book.Sheets.Count || count <= 0) return;
            count = Math.Min(count, Book.Sheets.Count - sheet);
            CloseEditor(false);
            Book.Sheets.RemoveRange(sheet, count);
            Book.Vars.RemoveAll(v => (v.Type == CellVariable.TypeCell || v.Type == CellVariable.TypeArea) && v.Sheet >= sheet && v.Sheet < sheet + count);
            Book.ShiftSheetVars(sheet + count, -count);
            Modified = true;
            ClampCurrent();
            Repaint();
        }

        /// <summary>Copies everything on <paramref name="fromSheet"/> but its label into <paramref name="toSheet"/>.</summary>
        public void CopySheet(int toSheet, int fromSheet) {
            var from = Book.GetSheet(fromSheet);
            if (from == null || Book.GetSheet(toSheet) == null || toSheet == fromSheet) return;
            var copy = from.Clone();
            copy.Label = Book.Sheets[toSheet].Label;
            Book.Sheets[toSheet] = copy;
            Modified = true;
            Repaint();
        }

        /// <summary>Inserts sheets fromSheet..fromSheet+count-1 of a cell file before <paramref name="toSheet"/> (without its variables).</summary>
        public void InsertSheetFromFile(string fileName, int fromSheet, int count, int toSheet) {
            var from = CellBook.FromBytes(File.ReadAllBytes(fileName));
            Book.InsertSheetsFrom(from, fromSheet, count, toSheet, false);
            Modified = true;
            Repaint();
        }
        #endregion

        #region cell texts and attributes
        public string GetCellString(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return item == null ? "" : item.Text ?? "";
        }

        public void SetCellString(int col, int row, int sheet, string value) {
            var item = string.IsNullOrEmpty(value) ? Item(col, row, sheet) : WriteItem(col, row, sheet);
            if (item != null) {
                item.Text = value;
                Modified = true;
                Repaint();
            }
        }

        /// <summary>Sets a cell's text (short form).</summary>
        public void S(int col, int row, int sheet, string value) {
            SetCellString(col, row, sheet, value);
        }

        /// <summary>Sets a number; the cell holds its text as the current culture writes it.</summary>
        public void D(int col, int row, int sheet, double value) {
            SetCellString(col, row, sheet, value.ToString());
        }

        public string GetCellNote(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return item == null ? "" : item.Note ?? "";
        }

        public void SetCellNote(int col, int row, int sheet, string note) {
            var item = string.IsNullOrEmpty(note) ? Item(col, row, sheet) : WriteItem(col, row, sheet);
            if (item != null) item.Note = string.IsNullOrEmpty(note) ? null : note;
            Modified |= item != null;
        }

        public string GetCellTip(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return item == null ? "" : item.Tip ?? "";
        }

        public void SetCellTip(int col, int row, int sheet, string tip) {
            var item = string.IsNullOrEmpty(tip) ? Item(col, row, sheet) : WriteItem(col, row, sheet);
            if (item != null) item.Tip = string.IsNullOrEmpty(tip) ? null : tip;
            Modified |= item != null;
        }

        /// <summary>Date display style; 0 = none (the program uses 12 for its date format).</summary>
        public int GetCellDateStyle(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return item == null ? 0 : item.DateStyle;
        }

        public void SetCellDateStyle(int col, int row, int sheet, int style) {
            var item = style == 0 ? Item(col, row, sheet) : WriteItem(col, row, sheet);
            if (item != null) item.DateStyle = style;
            Modified |= item != null;
        }

        public int GetCellNumType(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return item == null ? 0 : item.NumType;
        }

        public void SetCellNumType(int col, int row, int sheet, int type) {
            var item = WriteItem(col, row, sheet);
            if (item != null) item.NumType = type;
        }

        public void SetCellFontAutoZoom(int col, int row, int sheet, int autoZoom) {
            var item = WriteItem(col, row, sheet);
            if (item != null) item.FontAutoZoom = autoZoom;
        }

        /// <summary>Makes the cell a check box cell with a text and a state (1 = checked).</summary>
        public void SetCheckCell(int col, int row, int sheet, string text, int state) {
            var item = WriteItem(col, row, sheet);
            if (item != null) {
                item.CellType = (int)NY.Cell.Models.CellType.Check;
                item.Text = text;
                item.CheckState = state;
                Repaint();
            }
        }

        /// <summary>Turns a check box cell back into a plain cell.</summary>
        public void SetNormalCell(int col, int row, int sheet) {
            var item = WriteItem(col, row, sheet);
            if (item != null) {
                item.CellType = 0;
                item.CheckState = 0;
                Repaint();
            }
        }
        #endregion

        #region images
        /// <summary>Sets the cell's image from the image list; -1 removes it.</summary>
        public void SetCellImage(int col, int row, int sheet, int imageIndex, int style, int halign, int valign) {
            var item = WriteItem(col, row, sheet);
            if (item != null) {
                item.ImageIndex = imageIndex < 0 ? -1 : imageIndex;
                item.ImageStyle = style;
                item.ImageHAlign = halign;
                item.ImageVAlign = valign;
                item.Mark = null;
                Repaint();
            }
        }

        /// <summary>Adds an image file to the workbook's image list; returns its 0-based index, -1 if the file can't be read.</summary>
        public int AddImage(string fileName) {
            try {
                var bytes = File.ReadAllBytes(fileName);
                Book.Images.Add(Convert.ToBase64String(bytes));
                Modified = true;
                return Book.Images.Count - 1;
            } catch (IOException) {
                return -1;
            } catch (UnauthorizedAccessException) {
                return -1;
            }
        }

        /// <summary>Places a named floating image of the image list at a cell.</summary>
        public void SetCellFloatImage(int col, int row, int sheet, string name, int imageIndex) {
            var s = Book.GetSheet(sheet);
            if (s == null) return;
            s.FloatImages.RemoveAll(f => f.Name == name);
            s.FloatImages.Add(new FloatImage { Name = name, Col = col, Row = row, ImageIndex = imageIndex });
            Modified = true;
            Repaint();
        }

        /// <summary>Moves/sizes a floating image; -1 keeps the value.</summary>
        public void MoveFloatImage(int sheet, string name, int x, int y, int width, int height) {
            var s = Book.GetSheet(sheet);
            var f = s?.FloatImages.FirstOrDefault(m => m.Name == name);
            if (f == null) return;
            if (x != -1) f.X = x;
            if (y != -1) f.Y = y;
            if (width != -1) f.Width = width;
            if (height != -1) f.Height = height;
            Modified = true;
            Repaint();
        }
        #endregion

        #region variables
        public void DefineStringVar(string name, string value) {
            if (string.IsNullOrEmpty(name)) return;
            Book.DefineVar(new CellVariable { Name = name, Type = CellVariable.TypeString, Value = value });
            Modified = true;
        }

        /// <summary>True and the value when a string variable of that name exists.</summary>
        public bool GetStringVar(string name, ref string value) {
            var v = Book.FindVar(name, CellVariable.TypeString);
            if (v == null) return false;
            value = v.Value ?? "";
            return true;
        }

        /// <summary>Index of a variable by name; -1 if there is none.</summary>
        public int GetIndex(string varName) {
            return Book.IndexOfVar(varName);
        }

        public void DeleteVar(int index) {
            if (index >= 0 && index < Book.Vars.Count) {
                Book.Vars.RemoveAt(index);
                Modified = true;
            }
        }

        /// <summary>Name of the cell variable on a cell; "" if none.</summary>
        public string FindCellVar(int col, int row, int sheet) {
            var v = Book.Vars.FirstOrDefault(m => m.Type == CellVariable.TypeCell && m.Col == col && m.Row == row && m.Sheet == sheet);
            return v == null ? "" : v.Name;
        }

        public int GetVarCount() {
            return Book.Vars.Count;
        }

        /// <summary>Name and type code (1 string, 2 cell, 3 area, 4 condition) of the variable at an index.</summary>
        public bool EnumVar(int index, ref string name, ref int type) {
            if (index < 0 || index >= Book.Vars.Count) return false;
            name = Book.Vars[index].Name;
            type = Book.Vars[index].Type;
            return true;
        }

        public bool GetAreaVar(string name, ref int left, ref int top, ref int right, ref int bottom, ref int sheet) {
            var v = Book.FindVar(name, CellVariable.TypeArea);
            if (v == null) return false;
            left = v.Col;
            top = v.Row;
            right = v.EndCol;
            bottom = v.EndRow;
            sheet = v.Sheet;
            return true;
        }
        #endregion

        #region helper-style members called on the control
        /// <summary>The workbook's bytes, as CellUtils.GetContent.</summary>
        public byte[] GetCellFileData() {
            return GetContentBytes();
        }

        /// <summary>The cell's note.</summary>
        public string GetCellNote(NY.Cell.Models.CellPosition position) {
            return GetCellNote(position.Col, position.Row, position.Sheet);
        }

        /// <summary>The date picker for a cell: the chosen date is written as yyyy年MM月dd日.</summary>
        public void ShowDateSet(NY.Cell.Models.CellPosition position) {
            ShowAndReturnDateSet(position);
        }

        /// <summary>The date picker for a cell; returns the chosen date as yyyy-MM-dd (null when cancelled).</summary>
        public string ShowAndReturnDateSet(NY.Cell.Models.CellPosition position) {
            if (ReadOnly) return null;
            DateTime value;
            var text = GetCellString(position.Col, position.Row, position.Sheet);
            if (!DateTime.TryParseExact(text, "yyyy年MM月dd日", null, System.Globalization.DateTimeStyles.None, out value) && !DateTime.TryParse(text, out value)) {
                value = DateTime.Today;
            }
            using (var form = new Form { Text = "选择日期", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(260, 90) })
            using (var picker = new DateTimePicker { Location = new Point(12, 12), Width = 236, Value = value }) {
                var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(92, 52) };
                var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(173, 52) };
                form.Controls.AddRange(new Control[] { picker, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(FindForm()) != DialogResult.OK) return null;
                SetCellString(position.Col, position.Row, position.Sheet, picker.Value.ToString("yyyy年MM月dd日"));
                RaiseCellEdited(position.Col, position.Row, position.Sheet);
                return picker.Value.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>True when the current sheet holds no text yet (a page not filled in).</summary>
        public bool IsPageIdleContent() {
            var s = Book.GetSheet(Book.CurSheet);
            return s == null || s.Map.Values.All(m => string.IsNullOrEmpty(m.Text));
        }

        /// <summary>A plain read-only form listing the fill-in hints (cell tips) of the current sheet.</summary>
        public void OpenQuestionForm() {
            var s = Book.GetSheet(Book.CurSheet);
            var lines = s == null ? new List<string>() : s.Map.Values.Where(m => !string.IsNullOrEmpty(m.Tip)).OrderBy(m => m.Row).ThenBy(m => m.Col)
                .Select(m => ColumnName(m.Col) + m.Row + ": " + m.Tip).ToList();
            using (var form = new Form { Text = "填写提示", StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 300) }) {
                form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = lines.Count == 0 ? "本页没有填写提示" : string.Join(Environment.NewLine, lines) });
                form.ShowDialog(FindForm());
            }
        }
        #endregion

        #region selection, editing, calculation
        public void GetSelectRange(ref int startCol, ref int startRow, ref int endCol, ref int endRow) {
            startCol = Math.Min(Book.SelStartCol, Book.SelEndCol);
            startRow = Math.Min(Book.SelStartRow, Book.SelEndRow);
            endCol = Math.Max(Book.SelStartCol, Book.SelEndCol);
            endRow = Math.Max(Book.SelStartRow, Book.SelEndRow);
        }

        /// <summary>Selects a range of the current sheet; the current cell becomes its start.</summary>
        public void SelectRange(int startCol, int startRow, int endCol, int endRow) {
            SelectCell(Book.CurSheet, startCol, startRow, false);
            Book.SelEndCol = Math.Max(1, endCol);
            Book.SelEndRow = Math.Max(1, endRow);
            Repaint();
        }

        /// <summary>Opens the in-place editor on a cell of the current sheet.</summary>
        public void StartEdit(int col, int row) {
            SelectCell(Book.CurSheet, col, row, false);
            OpenEditor(null);
        }

        /// <summary>Commits the in-place editor's text, if it is open.</summary>
        public void SaveEdit() {
            CommitEditorIfOpen();
        }

        /// <summary>The stand-in holds texts, not formulas: nothing to recalculate.</summary>
        public void CalculateAll() {
        }

        public void ReDraw() {
            Repaint();
        }

        /// <summary>Repaints on the control's own thread (handlers write cells from worker threads); nothing off screen.</summary>
        private volatile bool _repaintPending;

        internal void Repaint() {
            if (!IsHandleCreated || IsDisposed) return;
            if (InvokeRequired) {
                if (_repaintPending) return;
                _repaintPending = true;
                BeginInvoke(new Action(() => {
                    _repaintPending = false;
                    Invalidate();
                }));
            } else {
                Invalidate();
            }
        }
        #endregion
    }
}
