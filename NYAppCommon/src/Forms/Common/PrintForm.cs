/*
 * Lists every sheet of the workbook, all ticked, and prints or previews only the ticked ones.
 * Print copies the whole workbook through its content and deletes the unticked sheets from the
 * copy. It then clears the copy's signature information and hands it to the print view. The cell
 * being edited keeps all its sheets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Cell;
using NYAppCommon.Utils;

namespace NYAppCommon.Forms.Common
{
    /// <summary>
    /// 打印: chooses the sheets to print and black-only printing, then previews or prints a copy of
    /// the workbook holding those sheets (signature information cleared, as for the print preview).
    /// The sheet being edited is not touched.
    /// </summary>
    public class PrintForm : Form
    {
        private readonly AxCell _cell;
        private readonly CheckedListBox _sheetListBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly CheckBox _singleColorCheckBox = new CheckBox { Text = "单色打印", AutoSize = true };

        public PrintForm(AxCell cell)
        {
            _cell = cell;

            Text = "打印";
            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 320);

            for (int i = 0; i < cell.GetTotalSheets(); i++)
            {
                string label = cell.GetSheetLabel(i);
                // List position i matches sheet index i, which Print relies on when deleting from
                // the copy. Unlabelled sheets are shown as 第n页, counting from 1.
                _sheetListBox.Items.Add(string.IsNullOrEmpty(label) ? $"第{i + 1}页" : label, true);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, AutoSize = true, Padding = new Padding(4) };
            buttons.Controls.Add(_singleColorCheckBox);
            var previewButton = new Button { Text = "打印预览", AutoSize = true };
            previewButton.Click += (s, e) => Print(true);
            var printButton = new Button { Text = "打印", AutoSize = true };
            printButton.Click += (s, e) => Print(false);
            var cancelButton = new Button { Text = "取消", AutoSize = true, DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { previewButton, printButton, cancelButton });
            CancelButton = cancelButton;

            Controls.Add(_sheetListBox);
            Controls.Add(buttons);
        }

        private void Print(bool preview)
        {
            if (_sheetListBox.CheckedIndices.Count == 0)
            {
                MessageBox.Show(this, "请选择要打印的表页");
                return;
            }
            var printCell = CellUtils.GetCell(CellUtils.GetContent(_cell));
            try
            {
                // Deleting from the last sheet down keeps the indices of the sheets not yet
                // visited unchanged, so they still match the list positions.
                for (int i = printCell.GetTotalSheets() - 1; i >= 0; i--)
                {
                    if (!_sheetListBox.GetItemChecked(i))
                    {
                        printCell.DeleteSheet(i, 1);
                    }
                }
                SkUtils.ClearCellSkInfo(printCell);
                CellUtils.PrintView(printCell, _singleColorCheckBox.Checked, preview);
            }
            finally
            {
                // The copy is released even if deleting or printing throws.
                CellUtils.Release(printCell);
            }
            // Only an actual print sets the OK result. After a preview the dialog stays open for
            // another choice.
            if (!preview)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
