// Stand-in for AxCELL50LibU.AxCell (the ActiveX spreadsheet control, which can't be had): its own dialogs,
// plain Windows Forms: page setup (kept in the workbook, used by printing and PDF export) and the cell
// property dialog (text colour, back colour, font, date style and number type of the selected cells).
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace AxCELL50LibU {
    public partial class AxCell {
        /// <summary>The page setup dialog; the workbook keeps orientation and margins.</summary>
        public void PrintPageSetup() {
            var page = Book.Page;
            var settings = new PageSettings {
                Landscape = page.Landscape,
                Margins = new Margins(page.MarginLeft, page.MarginRight, page.MarginTop, page.MarginBottom)
            };
            using (var dialog = new PageSetupDialog { PageSettings = settings, EnableMetric = true }) {
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return;
                page.Landscape = settings.Landscape;
                page.MarginLeft = settings.Margins.Left;
                page.MarginTop = settings.Margins.Top;
                page.MarginRight = settings.Margins.Right;
                page.MarginBottom = settings.Margins.Bottom;
                Modified = true;
            }
        }

        /// <summary>The cell property dialog for the selected cells of the current sheet.</summary>
        public void CellPropertyDlg() {
            int startCol = 0, startRow = 0, endCol = 0, endRow = 0;
            GetSelectRange(ref startCol, ref startRow, ref endCol, ref endRow);
            var sheet = Book.CurSheet;
            var first = Item(Book.CurCol, Book.CurRow, sheet);
            Color? textColor = first?.TextColor != null ? Color.FromArgb(first.TextColor.Value) : (Color?)null;
            Color? backColor = first?.BackColor != null ? Color.FromArgb(first.BackColor.Value) : (Color?)null;
            using (var form = new Form { Text = "单元格属性", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(320, 220) }) {
                var textButton = new Button { Text = "文字颜色...", Location = new Point(12, 12), Width = 140 };
                var backButton = new Button { Text = "背景颜色...", Location = new Point(164, 12), Width = 140 };
                var fontLabel = new Label { Text = "字体", Location = new Point(12, 56), AutoSize = true };
                var fontBox = new ComboBox { Location = new Point(100, 52), Width = 204 };
                fontBox.Items.AddRange(FontFamily.Families.Select(f => (object)f.Name).ToArray());
                fontBox.Text = first?.FontFamily ?? "";
                var dateLabel = new Label { Text = "日期样式", Location = new Point(12, 92), AutoSize = true };
                var dateBox = new NumericUpDown { Location = new Point(100, 88), Width = 80, Maximum = 1000, Value = first?.DateStyle ?? 0 };
                var numLabel = new Label { Text = "数字类型", Location = new Point(12, 128), AutoSize = true };
                var numBox = new NumericUpDown { Location = new Point(100, 124), Width = 80, Maximum = 1000, Value = first?.NumType ?? 0 };
                var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(148, 180) };
                var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(232, 180) };
                textButton.Click += (s, e) => { using (var cd = new ColorDialog { Color = textColor ?? Color.Black }) if (cd.ShowDialog(form) == DialogResult.OK) textColor = cd.Color; };
                backButton.Click += (s, e) => { using (var cd = new ColorDialog { Color = backColor ?? Color.White }) if (cd.ShowDialog(form) == DialogResult.OK) backColor = cd.Color; };
                form.Controls.AddRange(new Control[] { textButton, backButton, fontLabel, fontBox, dateLabel, dateBox, numLabel, numBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(FindForm()) != DialogResult.OK || ReadOnly) return;
                for (int row = startRow; row <= endRow; row++) {
                    for (int col = startCol; col <= endCol; col++) {
                        var item = WriteItem(col, row, sheet);
                        if (item == null) continue;
                        item.TextColor = textColor?.ToArgb();
                        item.BackColor = backColor?.ToArgb();
                        item.FontFamily = string.IsNullOrEmpty(fontBox.Text) ? null : fontBox.Text;
                        item.DateStyle = (int)dateBox.Value;
                        item.NumType = (int)numBox.Value;
                    }
                }
                Modified = true;
                Repaint();
            }
        }
    }
}
