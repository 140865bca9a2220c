/*
 * Builds a fixed-size dialog for one 报验单 name setting with two modes: a name assembled
 * automatically from label and text-box rows, or manually typed text. The constructor lays out
 * three default rows and lets the subclass rearrange them through InterfaceAdjust. It then links
 * every text and mode change to RefreshState, which switches the inputs on or off and redraws the
 * preview. OK writes the boxes into the working settings through LoadReturnData, and Revert
 * reloads the active mode from the original settings. The exception at the end reports a settings
 * type this dialog cannot edit.
 */
using BraroRia.BaoYan;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.BaoYanDataSettings
{
    /// <summary>
    /// 报验单名称设置窗口的基类：第一项“自动填写”由若干名称行加附加内容拼成，第二项“手动输入”为一段文字。
    /// 子类决定显示哪几行（InterfaceAdjust）和第一项拼出的文字；第二项、还原和确定时写回默认按各文本框与设置一一对应。
    /// </summary>
    internal class WorkNameSettingBaseForm : Form
    {
        protected enum InterfaceSizeType
        {
            /// <summary>一行名称加附加内容</summary>
            AddControl1Content1,
            /// <summary>两行名称加附加内容</summary>
            AddControl2Content1
        }

        protected enum SetPositionType
        {
            First,
            Second
        }

        protected enum OptionDataType
        {
            FirstOption,
            SecondOption
        }

        /// <summary>
        /// Name row i, counted from 0, starts at 40 + 30 × i pixels.
        /// </summary>
        private const int RowTop = 40;
        private const int RowHeight = 30;

        /// <summary>
        /// The working settings are written on OK, and the original settings are what Revert reads.
        /// Subclasses assign both, and the two may be the same object.
        /// </summary>
        protected BydDataSettingsModel _bydWorkNameDataSettings;
        protected BydDataSettingsModel _originalBydWorkNameDataSettings;

        protected readonly RadioButton AutoFillRadioButton = new RadioButton { Text = "自动填写", Left = 12, Top = 12, AutoSize = true };
        protected readonly RadioButton ManualInputRadioButton = new RadioButton { Text = "手动输入", Left = 12, AutoSize = true };
        protected readonly Label PartNameLabel = new Label { Text = "部位：", Left = 32, Width = 80 };
        /// <summary>
        /// The part row is display-only, and RefreshState never switches it on or off.
        /// </summary>
        protected readonly TextBox PartNameTextBox = new TextBox { Left = 115, Width = 290, ReadOnly = true };
        protected readonly Label TableNameLabel = new Label { Text = "表名：", Left = 32, Width = 80 };
        protected readonly TextBox TableNameTextBox = new TextBox { Left = 115, Width = 290 };
        protected readonly Label AdditionalContentLabel = new Label { Text = "附加内容：", Left = 32, Width = 80 };
        protected readonly TextBox AdditionalContentTextBox = new TextBox { Left = 115, Width = 290 };
        protected readonly TextBox ManualInputTextBox = new TextBox { Left = 32, Width = 373, Height = 48, Multiline = true };
        private readonly Label _previewLabel = new Label { Left = 12, Width = 393, Height = 36, AutoEllipsis = true };
        private readonly Button _revertButton = new Button { Text = "还原", Width = 75 };
        private readonly Button _okButton = new Button { Text = "确定", Width = 75 };
        /// <summary>
        /// A button with a DialogResult closes a modal form as Cancel by itself, so it needs no
        /// click handler.
        /// </summary>
        private readonly Button _cancelButton = new Button { Text = "取消", Width = 75, DialogResult = DialogResult.Cancel };

        public WorkNameSettingBaseForm(BydDataSettingsModel bydDataSettings)
        {
            Text = "名称设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 260);
            Controls.AddRange(new Control[]
            {
                AutoFillRadioButton, PartNameLabel, PartNameTextBox, TableNameLabel, TableNameTextBox,
                AdditionalContentLabel, AdditionalContentTextBox, ManualInputRadioButton, ManualInputTextBox,
                _previewLabel, _revertButton, _okButton, _cancelButton
            });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            // 默认位置：部位、表名、附加内容依次一行
            SetFirstRowPos2Default();
            SetControlCombination2Pos(TableNameLabel, TableNameTextBox, SetPositionType.Second);
            SetRowTop(AdditionalContentLabel, AdditionalContentTextBox, RowTop + 2 * RowHeight);
            // The dialog is sized for three rows before InterfaceAdjust may shrink it to two.
            DynamicAdjustment(InterfaceSizeType.AddControl2Content1);

            // This is a virtual call from the base constructor. The override runs before the
            // subclass constructor body, so it must not depend on fields that body sets.
            InterfaceAdjust(bydDataSettings);

            // The handlers are attached before the subclass fills the boxes, so filling them
            // already refreshes the preview. Shown refreshes it once more when the dialog appears.
            EventHandler changed = (s, e) => RefreshState();
            foreach (var box in new[] { PartNameTextBox, TableNameTextBox, AdditionalContentTextBox, ManualInputTextBox })
            {
                box.TextChanged += changed;
            }
            AutoFillRadioButton.CheckedChanged += changed;
            ManualInputRadioButton.CheckedChanged += changed;
            // Revert touches only the mode that is currently selected.
            _revertButton.Click += (s, e) => RevertData(AutoFillRadioButton.Checked ? OptionDataType.FirstOption : OptionDataType.SecondOption);
            _okButton.Click += (s, e) =>
            {
                // The settings are written before DialogResult is set, so Result already holds the
                // saved values.
                LoadReturnData();
                DialogResult = DialogResult.OK;
                Close();
            };
            Shown += changed;
        }

        /// <summary>
        /// 确定后的设置（取消时为 null）
        /// </summary>
        public BydWorkNameDataSettings Result => DialogResult == DialogResult.OK ? _bydWorkNameDataSettings as BydWorkNameDataSettings : null;

        protected virtual void InterfaceAdjust(BydDataSettingsModel bydDataSettings) { }

        /// <summary>
        /// The base returns empty text, so the auto-fill preview stays empty unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual string GetFirstOptionConcatStr() => string.Empty;

        protected virtual string GetSecondOptionConcatStr() => ManualInputTextBox.Text;

        protected virtual void RevertData(OptionDataType optionDataType) => RevertSettingTexts(_originalBydWorkNameDataSettings, optionDataType);

        protected virtual void LoadReturnData() => SaveSettingTexts(_bydWorkNameDataSettings);

        protected void SetFirstRowVisible(bool visible)
        {
            PartNameLabel.Visible = visible;
            PartNameTextBox.Visible = visible;
        }

        protected void SetFirstRowPos2Default()
        {
            SetRowTop(PartNameLabel, PartNameTextBox, RowTop);
        }

        protected void SetControlCombination2Pos(Label label, TextBox box, SetPositionType position)
        {
            SetRowTop(label, box, position == SetPositionType.First ? RowTop : RowTop + RowHeight);
        }

        /// <summary>
        /// 按显示的行数排列手动输入、预览和按钮，并调整窗口高度
        /// </summary>
        protected void DynamicAdjustment(InterfaceSizeType sizeType)
        {
            // AddControl1Content1 uses two rows and any other value uses three. With two rows the
            // manual radio sits at 106, its box at 132, the preview at 190 and the buttons at 234.
            // Three rows move all of these down by 30. The client height is the OK button's bottom
            // plus 12.
            int rows = sizeType == InterfaceSizeType.AddControl1Content1 ? 2 : 3;
            int top = RowTop + rows * RowHeight + 6;
            ManualInputRadioButton.Top = top;
            ManualInputTextBox.Top = top + 26;
            _previewLabel.Top = ManualInputTextBox.Bottom + 10;
            _revertButton.Top = _okButton.Top = _cancelButton.Top = _previewLabel.Bottom + 8;
            _revertButton.Left = 12;
            _okButton.Left = 249;
            _cancelButton.Left = 330;
            ClientSize = new Size(420, _okButton.Bottom + 12);
        }

        /// <summary>
        /// 由设置填写各文本框：从未设置时显示默认值，否则显示保存的值（为 null 时取默认值）
        /// </summary>
        protected void LoadSettingTexts(BydDataSettingsModel settings)
        {
            // NeverSet shows the defaults even where saved values exist. ManualInput selects
            // manual mode, and every other fill type, NeverSet included, selects auto fill.
            // Because ?? binds tighter than ?:, each saved value falls back to its own default.
            bool neverSet = settings.FillType == BydDataSettingsFillModeType.NeverSet;
            AutoFillRadioButton.Checked = settings.FillType != BydDataSettingsFillModeType.ManualInput;
            ManualInputRadioButton.Checked = settings.FillType == BydDataSettingsFillModeType.ManualInput;
            TableNameTextBox.Text = neverSet ? settings.TableNameDefault : settings.TableName ?? settings.TableNameDefault;
            AdditionalContentTextBox.Text = neverSet ? settings.AdditionalContentDefault : settings.AdditionalContent ?? settings.AdditionalContentDefault;
            ManualInputTextBox.Text = neverSet ? settings.ManualInputTextDefault : settings.ManualInputText ?? settings.ManualInputTextDefault;
        }

        /// <summary>
        /// 写回设置：等于默认值（不分大小写）的内容存为 null，以后默认值变化时仍然生效
        /// </summary>
        protected void SaveSettingTexts(BydDataSettingsModel settings)
        {
            // The saved FillType is always AutoFill or ManualInput, so a confirmed dialog ends the
            // NeverSet state.
            settings.FillType = AutoFillRadioButton.Checked ? BydDataSettingsFillModeType.AutoFill : BydDataSettingsFillModeType.ManualInput;
            // Example: with the default 检验批, typing 检验批 or 检验批 in another case saves null.
            settings.TableName = NullIfDefault(TableNameTextBox.Text, settings.TableNameDefault);
            settings.AdditionalContent = NullIfDefault(AdditionalContentTextBox.Text, settings.AdditionalContentDefault);
            settings.ManualInputText = NullIfDefault(ManualInputTextBox.Text, settings.ManualInputTextDefault);
        }

        protected void RevertSettingTexts(BydDataSettingsModel settings, OptionDataType optionDataType)
        {
            // Unlike LoadSettingTexts, revert ignores FillType and shows the saved value, or the
            // default when nothing is saved.
            if (optionDataType == OptionDataType.FirstOption)
            {
                TableNameTextBox.Text = settings.TableName ?? settings.TableNameDefault;
                AdditionalContentTextBox.Text = settings.AdditionalContent ?? settings.AdditionalContentDefault;
            }
            else
            {
                ManualInputTextBox.Text = settings.ManualInputText ?? settings.ManualInputTextDefault;
            }
        }

        private static string NullIfDefault(string text, string defaultText)
        {
            // A null default compares as an empty string, so an emptied box is also stored as
            // null.
            return string.Equals(text, defaultText ?? string.Empty, StringComparison.OrdinalIgnoreCase) ? null : text;
        }

        private static void SetRowTop(Label label, TextBox box, int top)
        {
            // The label sits 3 pixels below the top of its text box.
            label.Top = top + 3;
            box.Top = top;
        }

        private void RefreshState()
        {
            bool auto = AutoFillRadioButton.Checked;
            TableNameTextBox.Enabled = AdditionalContentTextBox.Enabled = auto;
            ManualInputTextBox.Enabled = !auto;
            // The preview shows the text of the selected mode, built by the overridable
            // concatenation methods.
            _previewLabel.Text = "预览：" + (auto ? GetFirstOptionConcatStr() : GetSecondOptionConcatStr());
        }
    }

    /// <summary>
    /// 单元格中保存的设置不是这个窗口能编辑的类型
    /// </summary>
    internal class FormTypeMismatchException : Exception
    {
        public FormTypeMismatchException(string actualFormType, string expectedFormType)
            : base($"名称设置类型“{actualFormType}”与窗口“{expectedFormType}”不符")
        {
        }
    }
}
