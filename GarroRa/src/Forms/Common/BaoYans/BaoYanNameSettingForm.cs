/*
 * Builds a fixed-size dialog for a report name that is either auto-filled or typed by hand. The
 * auto-filled name is the fixed auto text plus a suffix the user types. The base constructor lays
 * out all controls, seeds them from the saved choice, and wires every input to RefreshState.
 * RefreshState enables only the box that belongs to the selected mode and rebuilds the preview
 * line. The OK button packs the radio choice, suffix and manual text into Result. The derived
 * dialogs differ only in their title and in how they build the auto text from a part name and a
 * table name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.BaoYans
{
    /// <summary>
    /// 报验单名称（表名 e901、工程名称 e902）的设置窗口：自动填写（由部位、表名拼成，可加后缀）或手动填写。
    /// </summary>
    internal class BaoYanNameSettingForm : Form
    {
        /// <summary>
        /// Holds the user's choice after OK. The suffix and the manual text are both kept,
        /// whichever mode is selected.
        /// </summary>
        public class ResultModel
        {
            public bool AutoFill { get; set; }
            public string AutoFillSubFixx { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Fixed for the dialog's lifetime; the preview always prefixes it to the current suffix.
        /// </summary>
        private readonly string _autoText;
        private readonly RadioButton _autoFillRadioButton = new RadioButton { Text = "自动填写", Left = 12, Top = 12, AutoSize = true };
        private readonly Label _autoTextLabel = new Label { Left = 32, Top = 40, Width = 373, AutoEllipsis = true };
        private readonly Label _subffixLabel = new Label { Text = "后缀：", Left = 32, Top = 71, Width = 60 };
        private readonly TextBox _subffixTextBox = new TextBox { Left = 95, Top = 68, Width = 310 };
        private readonly RadioButton _manualRadioButton = new RadioButton { Text = "手动填写", Left = 12, Top = 102, AutoSize = true };
        private readonly TextBox _textTextBox = new TextBox { Left = 32, Top = 128, Width = 373, Height = 48, Multiline = true };
        private readonly Label _previewLabel = new Label { Left = 12, Top = 186, Width = 393, Height = 36, AutoEllipsis = true };

        /// <summary>
        /// Protected, so the dialog is created only through the derived classes, which supply the
        /// title and the auto text.
        /// </summary>
        protected BaoYanNameSettingForm(string title, string autoText, bool autoFill, string autoFillSubffix, string text)
        {
            // A null auto text becomes empty, so the label and the preview show only the suffix.
            _autoText = autoText ?? string.Empty;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 268);
            var okButton = new Button { Text = "确定", Left = 249, Top = 230, Width = 75 };
            // Because DialogResult is Cancel, clicking this button closes a modal dialog without
            // the OK handler running, and Result stays null.
            var cancelButton = new Button { Text = "取消", Left = 330, Top = 230, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _autoFillRadioButton, _autoTextLabel, _subffixLabel, _subffixTextBox, _manualRadioButton, _textTextBox, _previewLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            _autoTextLabel.Text = _autoText;
            // Both radios are set so that exactly one starts checked, matching the saved autoFill
            // flag.
            _autoFillRadioButton.Checked = autoFill;
            _manualRadioButton.Checked = !autoFill;
            _subffixTextBox.Text = autoFillSubffix;
            _textTextBox.Text = text;
            // Called before the handlers are attached, so the enabled states and the preview are
            // right on first show.
            RefreshState();
            // Only the auto radio is watched: checking the manual radio unchecks it in the shared
            // container, so this event fires for both switches.
            _autoFillRadioButton.CheckedChanged += (s, e) => RefreshState();
            _subffixTextBox.TextChanged += (s, e) => RefreshState();
            _textTextBox.TextChanged += (s, e) => RefreshState();
            // Result is assigned only here, so callers must check for DialogResult.OK before
            // reading it.
            okButton.Click += (s, e) =>
            {
                Result = new ResultModel
                {
                    AutoFill = _autoFillRadioButton.Checked,
                    AutoFillSubFixx = _subffixTextBox.Text,
                    Text = _textTextBox.Text
                };
                DialogResult = DialogResult.OK;
                Close();
            };
        }

        /// <summary>
        /// 确定后的选择
        /// </summary>
        public ResultModel Result { get; private set; }

        private void RefreshState()
        {
            bool auto = _autoFillRadioButton.Checked;
            _subffixTextBox.Enabled = auto;
            _textTextBox.Enabled = !auto;
            // For example, auto text "基础模板" with suffix "安装" previews "预览：基础模板安装"; in manual mode
            // the typed text is shown instead.
            _previewLabel.Text = "预览：" + (auto ? _autoText + _subffixTextBox.Text : _textTextBox.Text);
        }
    }

    /// <summary>
    /// 工程名称设置（没有部位时）：表名 + 后缀
    /// </summary>
    internal class WorkNameSettingForm : BaoYanNameSettingForm
    {
        public WorkNameSettingForm(string fbfxName, bool autoFill, string autoFillSubffix, string text)
            : base("工程名称设置", fbfxName, autoFill, autoFillSubffix, text)
        {
        }
    }

    /// <summary>
    /// 工程名称设置：部位 + 表名 + 后缀
    /// </summary>
    internal class WorkNameWithPartSettingForm : BaoYanNameSettingForm
    {
        /// <summary>
        /// The auto text is the plain concatenation of the two names; a null name adds nothing.
        /// </summary>
        public WorkNameWithPartSettingForm(string partName, string fbfxName, bool autoFill, string autoFillSubffix, string text)
            : base("工程名称设置", partName + fbfxName, autoFill, autoFillSubffix, text)
        {
        }
    }

    /// <summary>
    /// 工程名称设置（没有表名时）：部位 + 后缀
    /// </summary>
    internal class WorkNameWithPartWithoutTableNameSettingForm : BaoYanNameSettingForm
    {
        /// <summary>
        /// The auto text is the part name alone.
        /// </summary>
        public WorkNameWithPartWithoutTableNameSettingForm(string partName, bool autoFill, string autoFillSubffix, string text)
            : base("工程名称设置", partName, autoFill, autoFillSubffix, text)
        {
        }
    }

    /// <summary>
    /// 表名设置：表名 + 后缀
    /// </summary>
    internal class TableNameSettingForm : BaoYanNameSettingForm
    {
        public TableNameSettingForm(string fbfxName, bool autoFill, string autoFillSubffix, string text)
            : base("表名设置", fbfxName, autoFill, autoFillSubffix, text)
        {
        }
    }
}
