/*
 * Builds a numbering dialog from labelled segments that subclasses add in their constructors. Each
 * added segment re-lays out the form and refreshes a live preview, and every text change refreshes
 * it again. On confirm, the non-empty trimmed segments are joined with "-", written into the given
 * cell and committed. Any project-code and unit-project values are then passed to the optional
 * save callback, so callers can offer them as defaults next time.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NYAppCommon.Forms.NumberSelectors
{
    /// <summary>
    /// 表格编号：编号由几段组成（如 工程代码-单位工程-表格编号-顺序号），逐段填写或选择，用“-”连接后写入单元格。
    /// 带工程代码、单位工程的编号在确定后把它们交给保存回调，下次填写时作为默认值。
    /// </summary>
    public class NumberDialogBase : Form
    {
        private const string Separator = "-";
        private readonly AxCell _cell;
        private readonly CellPosition _position;
        private readonly Action<string, string> _saveAction;
        private readonly List<Control> _parts = new List<Control>();
        /// <summary>
        /// Shows the joined number as it will be written, shortened with an ellipsis when longer
        /// than the label.
        /// </summary>
        private readonly Label _previewLabel = new Label { Left = 12, Width = 356, AutoEllipsis = true };
        private TextBox _codeTextBox;
        private ComboBox _projectComboBox;
        /// <summary>
        /// Vertical position for the next segment; each segment takes 30 pixels, so after four
        /// segments it is 132.
        /// </summary>
        private int _top = 12;

        protected NumberDialogBase(string title, AxCell cell, CellPosition position, Action<string, string> saveAction = null)
        {
            _cell = cell;
            _position = position;
            _saveAction = saveAction;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Layout runs again when the form is shown, so the buttons sit below the final segment
            // even if none were added.
            Shown += (s, e) => Layout2Bottom();
        }

        /// <summary>
        /// 一段可编辑的文字
        /// </summary>
        protected void AddPart(string label, string value)
        {
            AddControl(label, new TextBox { Text = value ?? string.Empty });
        }

        /// <summary>
        /// 工程代码（确定后交给保存回调）
        /// </summary>
        protected void AddCodePart(string code)
        {
            _codeTextBox = new TextBox { Text = code ?? string.Empty };
            AddControl("工程代码", _codeTextBox);
        }

        /// <summary>
        /// 单位工程：从已保存的名称（每行一个）中选择或输入新的（确定后交给保存回调）
        /// </summary>
        protected void AddProjectPart(string projects)
        {
            _projectComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            // The string is split on both CR and LF with empty entries removed, so "A\r\nB" yields
            // two names, A and B, and A becomes the default text.
            var names = (projects ?? string.Empty).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            _projectComboBox.Items.AddRange(names);
            if (names.Length > 0) _projectComboBox.Text = names[0];
            AddControl("单位工程", _projectComboBox);
        }

        private void AddControl(string label, Control control)
        {
            Controls.Add(new Label { Text = label + "：", Left = 12, Top = _top + 3, Width = 96 });
            control.Left = 112;
            control.Top = _top;
            control.Width = 256;
            // Any edit, including picking a combo item, updates the preview immediately.
            control.TextChanged += (s, e) => RefreshPreview();
            Controls.Add(control);
            _parts.Add(control);
            _top += 30;
            // Layout is redone after every segment, so the preview and buttons always move below
            // the newest one.
            Layout2Bottom();
        }

        private void Layout2Bottom()
        {
            _previewLabel.Top = _top + 6;
            // The preview label doubles as a marker: the buttons are created only on the first
            // layout, and later calls just move them.
            if (!Controls.Contains(_previewLabel))
            {
                Controls.Add(_previewLabel);
                var okButton = new Button { Text = "确定", Width = 75, Name = "ok" };
                var cancelButton = new Button { Text = "取消", Width = 75, Name = "cancel", DialogResult = DialogResult.Cancel };
                okButton.Click += (s, e) => Submit();
                Controls.Add(okButton);
                Controls.Add(cancelButton);
                AcceptButton = okButton;
                CancelButton = cancelButton;
            }
            // The buttons are found again by their Name, which is why both are given fixed names
            // when created.
            var ok = Controls["ok"];
            var cancel = Controls["cancel"];
            ok.Top = cancel.Top = _previewLabel.Bottom + 8;
            ok.Left = 212;
            cancel.Left = 293;
            // The client height follows the button bottom, so the dialog grows by 30 pixels per
            // added segment.
            ClientSize = new Size(380, ok.Bottom + 12);
            RefreshPreview();
        }

        private string GetNumber()
        {
            var texts = new List<string>();
            foreach (var part in _parts)
            {
                var text = part.Text.Trim();
                // Blank segments are dropped, so parts " A ", "" and "001" produce "A-001".
                if (text.Length > 0) texts.Add(text);
            }
            return string.Join(Separator, texts);
        }

        private void RefreshPreview()
        {
            _previewLabel.Text = "编号：" + GetNumber();
        }

        private void Submit()
        {
            // The number is written and committed before the callback runs, so a throwing callback
            // leaves the cell already updated.
            CellUtils.SetCellString(_cell, _position, GetNumber());
            _cell.SaveEdit();
            // A part that was never added is passed as null, so dialogs without a unit-project
            // segment send null for it.
            _saveAction?.Invoke(_codeTextBox?.Text.Trim(), _projectComboBox?.Text.Trim());
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
