/*
 * Collects a list of part names, one per line, along with two copy choices. On OK, each line is
 * trimmed and blank lines are dropped, and the dialog closes with DialogResult.OK only when at
 * least one part remains. The caller then reads ReturnResult together with IsCopyBy and IsCopyYs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 新建表格：填写部位（每行一个，每个部位新建一张表格），并选择是否同时复制报验单、原始记录。
    /// </summary>
    public class PartBuilderDialog : Form
    {
        public class ResultModel
        {
            public List<string> Parts { get; set; }
        }

        private readonly TextBox _partsTextBox = new TextBox { Left = 12, Top = 32, Width = 376, Height = 200, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
        private readonly CheckBox _copyByCheckBox = new CheckBox { Text = "复制报验单", Left = 12, Top = 242, AutoSize = true };
        private readonly CheckBox _copyYsCheckBox = new CheckBox { Text = "复制原始记录", Left = 120, Top = 242, AutoSize = true };

        /// <param name="isCopyBy">上次保存的“复制报验单”选择（未保存过为 null，按勾选处理）</param>
        public PartBuilderDialog(bool? isCopyBy)
        {
            Text = "新建表格";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 310);
            // A null saved choice counts as checked. The original-record box has no saved value
            // and always starts unchecked.
            _copyByCheckBox.Checked = isCopyBy ?? true;
            var okButton = new Button { Text = "确定", Left = 232, Top = 272, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 313, Top = 272, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "部位（每行一个，每个部位新建一张表格）：", Left = 12, Top = 10, Width = 376 },
                _partsTextBox, _copyByCheckBox, _copyYsCheckBox, okButton, cancelButton
            });
            // Only Cancel has a preset DialogResult. OK sets its own result after checking the
            // input, so an empty list keeps the dialog open.
            CancelButton = cancelButton;
            okButton.Click += (s, e) =>
            {
                var parts = new List<string>();
                foreach (var line in _partsTextBox.Lines)
                {
                    // Example: the lines "  A ", "", "   " and "B" give the parts ["A", "B"].
                    // Lines of only spaces are skipped, and duplicate parts are kept.
                    if (line.Trim().Length > 0) parts.Add(line.Trim());
                }
                if (parts.Count == 0)
                {
                    MessageBox.Show(this, "请填写部位", Text);
                    return;
                }
                // ReturnResult stays null unless this path ran, so callers should check for
                // DialogResult.OK first.
                ReturnResult = new ResultModel { Parts = parts };
                DialogResult = DialogResult.OK;
                Close();
            };
        }

        public ResultModel ReturnResult { get; private set; }

        /// <summary>
        /// Read from the checkbox at each access, not captured when OK is pressed.
        /// </summary>
        public bool IsCopyBy => _copyByCheckBox.Checked;

        public bool IsCopyYs => _copyYsCheckBox.Checked;

        /// <summary>新建的表格刷新关联数据</summary>
        public bool IsRefresh => true;

        /// <summary>新建不是删除</summary>
        public bool IsDelete => false;

        /// <summary>新建的表格不复制资源表格</summary>
        public bool IsCopyResourceTable => false;
    }
}
