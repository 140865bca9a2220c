/*
 * Shows a dialog that lets the user pick one of a linked item's saved options, or type a value,
 * and returns the text to write into the cell. The options come from the `getOptions` delegate
 * each time the list is loaded. The "edit options" button lets the user rewrite the whole list,
 * one option per line, and passes the result to `saveOptions`. Picking an item copies it into the
 * text box. OK or double-click then publishes that text through `ReturnContent`.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Mains.UnitProjects
{
    /// <summary>
    /// 选择联动内容：列出该联动项保存的可选值（每行一个），选中或输入后写回单元格；可编辑并保存可选值列表。
    /// </summary>
    public class LinkContentSelectDialog : Form
    {
        private readonly Func<string[]> _getOptions;
        private readonly Action<string[]> _saveOptions;
        private readonly ListBox _optionListBox = new ListBox { Left = 12, Top = 12, Width = 376, Height = 220, IntegralHeight = false };
        private readonly TextBox _contentTextBox = new TextBox { Left = 60, Top = 242, Width = 328 };

        /// <param name="pathString">联动项的路径（显示在标题上）</param>
        /// <param name="getOptions">读取可选值</param>
        /// <param name="originalText">单元格现有内容</param>
        /// <param name="saveOptions">保存编辑后的可选值</param>
        /// <param name="allowInput">是否可以直接输入可选值以外的内容</param>
        public LinkContentSelectDialog(string pathString, Func<string[]> getOptions, string originalText, Action<string[]> saveOptions, bool allowInput)
        {
            _getOptions = getOptions;
            _saveOptions = saveOptions;
            Text = "选择内容 - " + pathString;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 312);
            _contentTextBox.Text = originalText;
            _contentTextBox.ReadOnly = !allowInput;
            var editButton = new Button { Text = "编辑选项", Left = 12, Top = 276, Width = 90 };
            var okButton = new Button { Text = "确定", Left = 232, Top = 276, Width = 75 };
            // Only Cancel closes the dialog by itself through `DialogResult`. OK has no
            // `DialogResult` set, because `Choose` sets it after storing the text.
            var cancelButton = new Button { Text = "取消", Left = 313, Top = 276, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _optionListBox, new Label { Text = "内容：", Left = 12, Top = 245, Width = 46 }, _contentTextBox, editButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Runs before the handlers are attached, so filling the list at startup leaves the
            // existing cell text in the box untouched.
            LoadOptions();
            _optionListBox.SelectedIndexChanged += (s, e) =>
            {
                // The null check matters when `LoadOptions` clears the list after an edit, which
                // can raise this event with no selection. This copy also works in read-only mode,
                // so choosing stays possible when typing is not allowed.
                if (_optionListBox.SelectedItem != null) _contentTextBox.Text = (string)_optionListBox.SelectedItem;
            };
            _optionListBox.DoubleClick += (s, e) =>
            {
                // A double-click that lands on no item does nothing.
                if (_optionListBox.SelectedItem != null) Choose();
            };
            editButton.Click += (s, e) => EditOptions();
            okButton.Click += (s, e) => Choose();
        }

        /// <summary>
        /// 确定后写入单元格的内容
        /// </summary>
        public string ReturnContent { get; private set; }

        private void LoadOptions()
        {
            _optionListBox.Items.Clear();
            var options = _getOptions();
            // A null result from `getOptions` leaves the list empty.
            if (options != null) _optionListBox.Items.AddRange(options);
        }

        private void Choose()
        {
            // The value is whatever the text box holds, which may not be one of the options.
            // `ReturnContent` stays null when the dialog is cancelled.
            ReturnContent = _contentTextBox.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void EditOptions()
        {
            using (var form = new Form { Text = "编辑选项（每行一项）", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(360, 300) })
            {
                var box = new TextBox { Left = 12, Top = 12, Width = 336, Height = 240, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
                var options = _getOptions();
                box.Text = options == null ? string.Empty : string.Join(Environment.NewLine, options);
                var okButton = new Button { Text = "保存", Left = 192, Top = 264, Width = 75, DialogResult = DialogResult.OK };
                var cancelButton = new Button { Text = "取消", Left = 273, Top = 264, Width = 75, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { box, okButton, cancelButton });
                form.CancelButton = cancelButton;
                // Cancelling or closing the editor leaves the stored options unchanged.
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // Splits on either newline character and drops empty pieces, so "a\r\n\r\nb" saves
                // as ["a","b"]. Lines holding only spaces are kept.
                _saveOptions(box.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                // Reads the options back through `getOptions`, so the list shows what was actually
                // stored.
                LoadOptions();
            }
        }
    }
}
