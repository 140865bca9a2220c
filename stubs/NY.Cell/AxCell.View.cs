// Stand-in for AxCELL50LibU.AxCell (the ActiveX spreadsheet control, which can't be had): its screen.
// It is the renderer, kept plain: the current sheet painted as a grid of texts (merged ranges, back colours,
// check boxes, marks), a click selects the current cell (drag or shift+click a range), typing / F2 / Enter /
// a double click opens a TextBox over the cell, Enter or leaving commits, Esc cancels; arrows move;
// Ctrl+PageUp/PageDown change the sheet; a click on a check box cell toggles it.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AxCELL50LibU {
    public partial class AxCell {
        private TextBox _editor;
        private int _editSheet = -1, _editCol, _editRow;
        private int _firstCol = 1, _firstRow = 1;
        private bool _selecting;
        private bool _raisingEdit;
        private readonly System.Collections.Generic.Dictionary<int, Tuple<string, Image>> _images = new System.Collections.Generic.Dictionary<int, Tuple<string, Image>>();
        private const int HeaderWidth = 40;
        private const int SheetBarHeight = 20;

        public AxCell() {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            TabStop = true;
            Font = ChineseFont();
        }

        /// <summary>A font that can show Chinese (Mono's drawing has no font fallback); the default where none is found.</summary>
        private static Font ChineseFont() {
            if (_chineseFont == null) {
                var names = new[] { "SimSun", "Microsoft YaHei", "WenQuanYi Micro Hei", "Noto Sans CJK SC", "Droid Sans Fallback" };
                var installed = FontFamily.Families.Select(f => f.Name).ToList();
                var name = names.FirstOrDefault(installed.Contains);
                _chineseFont = name == null ? DefaultFont : new Font(name, DefaultFont.SizeInPoints);
            }
            return _chineseFont;
        }

        private static Font _chineseFont;

        #region current cell and editor
        internal void ClampCurrent() {
            var b = Book;
            if (b.CurSheet < 0 || b.CurSheet >= b.Sheets.Count) b.CurSheet = 0;
            if (b.CurCol < 1) b.CurCol = 1;
            if (b.CurRow < 1) b.CurRow = 1;
            _firstCol = Math.Max(1, Math.Min(_firstCol, b.CurCol));
            _firstRow = Math.Max(1, Math.Min(_firstRow, b.CurRow));
        }

        internal void SelectCell(int sheet, int col, int row, bool extend) {
            CommitEditorIfOpen();
            if (Book.GetSheet(sheet) == null || col < 1 || row < 1) return;
            if (sheet != Book.CurSheet) {
                _firstCol = _firstRow = 1;
            }
            Book.CurSheet = sheet;
            Book.CurCol = col;
            Book.CurRow = row;
            if (!extend) {
                Book.SelStartCol = col;
                Book.SelStartRow = row;
            }
            Book.SelEndCol = col;
            Book.SelEndRow = row;
            EnsureVisible(col, row);
            Invalidate();
        }

        /// <summary>The editor's text when it is open on that cell, else null.</summary>
        internal string EditingText(int col, int row, int sheet) {
            if (_editor != null && _editSheet == sheet && _editCol == col && _editRow == row) {
                return _editor.Text;
            }
            return null;
        }

        /// <summary>The user may change the cell: not read-only, not a fixed-data cell.</summary>
        private bool UserMayEdit(int col, int row, int sheet) {
            var item = Item(col, row, sheet);
            return !ReadOnly && (item == null || item.InputType != (int)NY.Cell.Models.InputType.FixedData);
        }

        private void OpenEditor(string initial) {
            CloseEditor(true);
            if (!UserMayEdit(Book.CurCol, Book.CurRow, Book.CurSheet)) return;
            if (_editor == null) {
                _editor = new TextBox { BorderStyle = BorderStyle.FixedSingle, Visible = false };
                _editor.KeyDown += Editor_KeyDown;
                _editor.Leave += (s, e) => CommitEditorIfOpen();
                Controls.Add(_editor);
            }
            _editSheet = Book.CurSheet;
            _editCol = Book.CurCol;
            _editRow = Book.CurRow;
            _editor.Text = initial ?? GetCellString(_editCol, _editRow, _editSheet);
            _editor.Bounds = CellBounds(_editCol, _editRow);
            _editor.Visible = true;
            if (IsHandleCreated) {
                _editor.Focus();
                _editor.SelectionStart = _editor.Text.Length;
            }
        }

        internal void CommitEditorIfOpen() {
            CloseEditor(true);
        }

        internal void CloseEditor(bool commit) {
            if (_editor == null || _editSheet < 0 || _raisingEdit) return;
            int sheet = _editSheet;
            string stored = GetCellString(_editCol, _editRow, sheet);
            bool changed = commit && _editor.Text != stored;
            try {
                // raised while the editor still holds the typed text, as the control does: handlers read it beside the stored one
                _raisingEdit = changed;
                if (changed) RaiseCellEdited(_editCol, _editRow, sheet);
            } finally {
                _raisingEdit = false;
                _editSheet = -1;
                // what a handler wrote to the cell meanwhile (the capacity with its unit) stands: on the control it lands after the commit
                if (changed && GetCellString(_editCol, _editRow, sheet) == stored) SetCellString(_editCol, _editRow, sheet, _editor.Text);
                _editor.Visible = false;
                Invalidate();
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                e.SuppressKeyPress = true;
                CommitEditorIfOpen();
                SelectCell(Book.CurSheet, Book.CurCol, Book.CurRow + 1, false);
                Focus();
            } else if (e.KeyCode == Keys.Escape) {
                e.SuppressKeyPress = true;
                CloseEditor(false);
                Focus();
            }
        }
        #endregion

        #region geometry
        private int ColLeft(int col) {
            var s = Book.GetSheet(Book.CurSheet);
            int x = HeaderWidth;
            for (int c = _firstCol; c < col; c++) x += s == null ? CellSheet.DefaultColWidth : s.GetColWidth(c);
            return x;
        }

        private Rectangle CellBounds(int col, int row) {
            var s = Book.GetSheet(Book.CurSheet);
            var m = s?.FindMerge(col, row);
            int endCol = m != null && m.StartCol == col && m.StartRow == row ? m.EndCol : col;
            int endRow = m != null && m.StartCol == col && m.StartRow == row ? m.EndRow : row;
            int x = ColLeft(col);
            int width = 0;
            for (int c = col; c <= endCol; c++) width += s == null ? CellSheet.DefaultColWidth : s.GetColWidth(c);
            int y = CellSheet.RowHeight + (row - _firstRow) * CellSheet.RowHeight;
            return new Rectangle(x, y, width, (endRow - row + 1) * CellSheet.RowHeight);
        }

        private bool HitTest(Point p, out int col, out int row) {
            col = row = 0;
            var s = Book.GetSheet(Book.CurSheet);
            if (s == null || p.X < HeaderWidth || p.Y < CellSheet.RowHeight) return false;
            row = _firstRow + (p.Y - CellSheet.RowHeight) / CellSheet.RowHeight;
            int x = HeaderWidth;
            for (int c = _firstCol; c <= s.Cols; c++) {
                x += s.GetColWidth(c);
                if (p.X < x) {
                    col = c;
                    break;
                }
            }
            if (col == 0 || row > s.Rows) return false;
            var m = s.FindMerge(col, row);
            if (m != null) {
                col = m.StartCol;
                row = m.StartRow;
            }
            return true;
        }

        private void EnsureVisible(int col, int row) {
            var s = Book.GetSheet(Book.CurSheet);
            if (s == null) return;
            if (col < _firstCol) _firstCol = col;
            if (row < _firstRow) _firstRow = row;
            int visibleRows = Math.Max(1, (Height - CellSheet.RowHeight - SheetBarHeight) / CellSheet.RowHeight);
            if (row >= _firstRow + visibleRows) _firstRow = row - visibleRows + 1;
            while (_firstCol < col && ColLeft(col) + s.GetColWidth(col) > Width) _firstCol++;
        }
        #endregion

        #region painting
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            var g = e.Graphics;
            var s = Book.GetSheet(Book.CurSheet);
            if (s == null) return;
            int sc = 0, sr = 0, ec = 0, er = 0;
            GetSelectRange(ref sc, ref sr, ref ec, ref er);
            using (var gridPen = new Pen(Color.LightGray))
            using (var headBrush = new SolidBrush(Color.FromArgb(236, 236, 236)))
            using (var selBrush = new SolidBrush(Color.FromArgb(60, 51, 153, 255)))
            using (var format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap }) {
                int bottom = Height - SheetBarHeight;
                // headers
                g.FillRectangle(headBrush, 0, 0, Width, CellSheet.RowHeight);
                g.FillRectangle(headBrush, 0, 0, HeaderWidth, bottom);
                format.Alignment = StringAlignment.Center;
                int x = HeaderWidth;
                for (int c = _firstCol; c <= s.Cols && x < Width; c++) {
                    int w = s.GetColWidth(c);
                    g.DrawString(ColumnName(c), Font, Brushes.Black, new RectangleF(x, 0, w, CellSheet.RowHeight), format);
                    g.DrawLine(gridPen, x, 0, x, bottom);
                    x += w;
                }
                g.DrawLine(gridPen, x, 0, x, bottom);
                for (int r = _firstRow, y = CellSheet.RowHeight; r <= s.Rows && y < bottom; r++, y += CellSheet.RowHeight) {
                    g.DrawString(r.ToString(), Font, Brushes.Black, new RectangleF(0, y, HeaderWidth, CellSheet.RowHeight), format);
                    g.DrawLine(gridPen, 0, y, x, y);
                }
                // cells
                format.Alignment = StringAlignment.Near;
                for (int r = _firstRow; r <= s.Rows && CellSheet.RowHeight + (r - _firstRow) * CellSheet.RowHeight < bottom; r++) {
                    for (int c = _firstCol; c <= s.Cols && ColLeft(c) < Width; c++) {
                        var m = s.FindMerge(c, r);
                        if (m != null && (m.StartCol != c || m.StartRow != r)) continue;
                        var rect = CellBounds(c, r);
                        var item = s.Get(c, r);
                        if (item?.BackColor != null) {
                            using (var back = new SolidBrush(Color.FromArgb(item.BackColor.Value))) g.FillRectangle(back, rect.X + 1, rect.Y + 1, rect.Width - 1, rect.Height - 1);
                        } else {
                            g.FillRectangle(Brushes.White, rect.X + 1, rect.Y + 1, rect.Width - 1, rect.Height - 1);
                        }
                        if (c >= sc && c <= ec && r >= sr && r <= er) g.FillRectangle(selBrush, rect);
                        if (item == null) continue;
                        var textRect = new RectangleF(rect.X + 2, rect.Y, rect.Width - 4, rect.Height);
                        if (item.CellType == (int)NY.Cell.Models.CellType.Check) {
                            var box = new Rectangle(rect.X + 3, rect.Y + (rect.Height - 11) / 2, 11, 11);
                            ControlPaint.DrawCheckBox(g, box, item.CheckState == 1 ? ButtonState.Checked : ButtonState.Normal);
                            textRect = new RectangleF(rect.X + 17, rect.Y, rect.Width - 19, rect.Height);
                        }
                        if (!string.IsNullOrEmpty(item.Text)) {
                            using (var brush = new SolidBrush(item.TextColor != null ? Color.FromArgb(item.TextColor.Value) : Color.Black)) {
                                g.DrawString(item.Text, Font, brush, textRect, format);
                            }
                        }
                        if (item.Mark != null) {
                            DrawMark(g, rect, item.Mark);
                        } else if (GetImage(item.ImageIndex) is Image image) {
                            g.DrawImage(image, Fit(image.Size, rect));
                        }
                        if (!string.IsNullOrEmpty(item.Tip)) g.FillPolygon(Brushes.Red, new[] { new Point(rect.Right - 5, rect.Y + 1), new Point(rect.Right, rect.Y + 1), new Point(rect.Right, rect.Y + 6) });
                    }
                }
                // floating images, placed in sheet pixels from the top-left of column 1 / row 1
                int scrollX = 0;
                for (int c = 1; c < _firstCol; c++) scrollX += s.GetColWidth(c);
                foreach (var f in s.FloatImages) {
                    var image = GetImage(f.ImageIndex);
                    if (image == null) continue;
                    g.DrawImage(image, HeaderWidth + f.X - scrollX, CellSheet.RowHeight + f.Y - (_firstRow - 1) * CellSheet.RowHeight,
                        f.Width < 0 ? image.Width : f.Width, f.Height < 0 ? image.Height : f.Height);
                }
                // current cell
                var cur = CellBounds(Book.CurCol, Book.CurRow);
                g.DrawRectangle(Pens.Black, cur.X, cur.Y, cur.Width, cur.Height);
                // sheet bar
                g.FillRectangle(headBrush, 0, bottom, Width, SheetBarHeight);
                g.DrawString(string.Format("{0} ({1}/{2})", s.Label, Book.CurSheet + 1, Book.Sheets.Count), Font, Brushes.Black, 4, bottom + 3);
            }
        }

        /// <summary>An image of the workbook's image list, decoded once.</summary>
        private Image GetImage(int index) {
            if (index < 0 || index >= Book.Images.Count) return null;
            var data = Book.Images[index];
            Tuple<string, Image> cached;
            if (!_images.TryGetValue(index, out cached) || !ReferenceEquals(cached.Item1, data)) {
                Image image = null;
                try {
                    image = Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(data)));
                } catch (ArgumentException) {
                } catch (FormatException) {
                }
                cached = Tuple.Create(data, image);
                _images[index] = cached;
            }
            return cached.Item2;
        }

        private static Rectangle Fit(Size size, Rectangle rect) {
            double scale = Math.Min(1.0, Math.Min((rect.Width - 2) / (double)size.Width, (rect.Height - 2) / (double)size.Height));
            int w = Math.Max(1, (int)(size.Width * scale)), h = Math.Max(1, (int)(size.Height * scale));
            return new Rectangle(rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
        }

        private static void DrawMark(Graphics g, Rectangle rect, string mark) {
            using (var pen = new Pen(Color.Red)) {
                switch (mark) {
                    case "ShangJiao":
                        g.FillPolygon(Brushes.Red, new[] { new Point(rect.X + 1, rect.Y + 1), new Point(rect.X + 8, rect.Y + 1), new Point(rect.X + 1, rect.Y + 8) });
                        break;
                    case "Yuan":
                        g.DrawEllipse(pen, rect.X + 2, rect.Y + 2, rect.Width - 5, rect.Height - 5);
                        break;
                    case "Fang":
                        g.DrawRectangle(pen, rect.X + 2, rect.Y + 2, rect.Width - 5, rect.Height - 5);
                        break;
                }
            }
        }

        private static string ColumnName(int col) {
            string name = "";
            for (; col > 0; col = (col - 1) / 26) name = (char)('A' + (col - 1) % 26) + name;
            return name;
        }
        #endregion

        #region mouse and keys
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            Focus();
            int col, row;
            if (e.Button != MouseButtons.Left || !HitTest(e.Location, out col, out row)) return;
            bool extend = (ModifierKeys & Keys.Shift) == Keys.Shift;
            SelectCell(Book.CurSheet, col, row, extend);
            if (extend) {
                Book.CurCol = Book.SelStartCol;
                Book.CurRow = Book.SelStartRow;
            }
            _selecting = true;
            var item = Item(col, row, Book.CurSheet);
            if (!extend && item != null && item.CellType == (int)NY.Cell.Models.CellType.Check && e.X < CellBounds(col, row).X + 16 && UserMayEdit(col, row, Book.CurSheet)) {
                item.CheckState = item.CheckState == 1 ? 0 : 1;
                Invalidate();
                RaiseCheckChanged(col, row, Book.CurSheet);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            int col, row;
            if (_selecting && HitTest(e.Location, out col, out row) && (col != Book.SelEndCol || row != Book.SelEndRow)) {
                Book.SelEndCol = col;
                Book.SelEndRow = row;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            _selecting = false;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e) {
            base.OnMouseDoubleClick(e);
            int col, row;
            if (e.Button == MouseButtons.Left && HitTest(e.Location, out col, out row)) OpenEditor(null);
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            _firstRow = Math.Max(1, _firstRow - Math.Sign(e.Delta) * 3);
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData) {
            switch (keyData & Keys.KeyCode) {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Enter:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            if (e.Handled) return;
            int sheet = Book.CurSheet, col = e.Shift ? Book.SelEndCol : Book.CurCol, row = e.Shift ? Book.SelEndRow : Book.CurRow;
            var s = Book.GetSheet(sheet);
            if (s == null) return;
            switch (e.KeyCode) {
                case Keys.Up: row--; break;
                case Keys.Down: case Keys.Enter: row++; break;
                case Keys.Left: col--; break;
                case Keys.Right: col++; break;
                case Keys.PageUp when e.Control: sheet--; col = row = 1; break;
                case Keys.PageDown when e.Control: sheet++; col = row = 1; break;
                case Keys.F2: OpenEditor(null); return;
                case Keys.Delete:
                    if (GetCellString(col, row, sheet) != "" && UserMayEdit(col, row, sheet)) {
                        SetCellString(col, row, sheet, "");
                        RaiseCellEdited(col, row, sheet);
                    }
                    return;
                default: return;
            }
            if (sheet >= 0 && sheet < Book.Sheets.Count && col >= 1 && row >= 1 && col <= Book.Sheets[sheet].Cols && row <= Book.Sheets[sheet].Rows) {
                int anchorCol = Book.CurCol, anchorRow = Book.CurRow;
                SelectCell(sheet, col, row, e.Shift && sheet == Book.CurSheet);
                if (e.Shift && sheet == Book.CurSheet) {
                    Book.CurCol = anchorCol;
                    Book.CurRow = anchorRow;
                }
            }
            e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            base.OnKeyPress(e);
            if (!e.Handled && !char.IsControl(e.KeyChar)) {
                OpenEditor(e.KeyChar.ToString());
                e.Handled = true;
            }
        }
        #endregion
    }
}
