/*
 * Dialog for a work-name setting with two options: auto-fill, built from a table name plus
 * additional content, or manual text. The constructor checks the form type and fills the radio
 * buttons and three text boxes according to FillType. The overrides serve the base form:
 * InterfaceAdjust places the two labelled boxes, the two ConcatStr methods give each option's
 * text, RevertData resets one option's boxes, and LoadReturnData writes the choice back. A null
 * stored value stands for the default, so the constructor and RevertData fall back to defaults
 * with ??, and LoadReturnData stores null when a text equals its default.
 */
using NY.Common.Extensions;
using NY.Common.Utils;
using BraroRia.BaoYan;
using BraroRia.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.BaoYanDataSettings
{
    internal class WorkNameSettingsWithTableNameAndAdditionalContentForm : WorkNameSettingBaseForm
    {

        public WorkNameSettingsWithTableNameAndAdditionalContentForm(BydDataSettingsModel bydDataSettings)
            : base(bydDataSettings)
        {
            var _bydWorkNameDataSettings = bydDataSettings as BydWorkNameDataSettings;

            // Only the table-name-with-additional-content form type is accepted; any other type throws
            // before any control is filled.
            if (_bydWorkNameDataSettings.formType != WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm)
            {
                throw new FormTypeMismatchException(_bydWorkNameDataSettings.formType.GetDisplay(), WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm.GetDisplay());
            }

            // RevertData later reads from _originalBydWorkNameDataSettings, while LoadReturnData
            // writes through _bydWorkNameDataSettings.
            _originalBydWorkNameDataSettings = _bydWorkNameDataSettings;
            this._bydWorkNameDataSettings = _bydWorkNameDataSettings;

            // NeverSet always shows the defaults and ignores saved values; the other two modes
            // show saved values and fall back to the default only when a value is null.
            switch (_bydWorkNameDataSettings.FillType)
            {
                // A FillType matching none of these three cases leaves both radio buttons and all
                // three boxes untouched.
                case BydDataSettingsFillModeType.NeverSet:
                    AutoFillRadioButton.Checked = true;
                    ManualInputRadioButton.Checked = false;
                    TableNameTextBox.Text = _bydWorkNameDataSettings.TableNameDefault;
                    AdditionalContentTextBox.Text = _bydWorkNameDataSettings.AdditionalContentDefault;
                    ManualInputTextBox.Text = _bydWorkNameDataSettings.ManualInputTextDefault;
                    break;
                case BydDataSettingsFillModeType.AutoFill:
                    AutoFillRadioButton.Checked = true;
                    ManualInputRadioButton.Checked = false;
                    TableNameTextBox.Text = _bydWorkNameDataSettings.TableName ?? _bydWorkNameDataSettings.TableNameDefault;
                    AdditionalContentTextBox.Text = _bydWorkNameDataSettings.AdditionalContent ?? _bydWorkNameDataSettings.AdditionalContentDefault;
                    ManualInputTextBox.Text = _bydWorkNameDataSettings.ManualInputText ?? _bydWorkNameDataSettings.ManualInputTextDefault;
                    break;
                case BydDataSettingsFillModeType.ManualInput:
                    ManualInputRadioButton.Checked = true;
                    AutoFillRadioButton.Checked = false;
                    TableNameTextBox.Text = _bydWorkNameDataSettings.TableName ?? _bydWorkNameDataSettings.TableNameDefault;
                    AdditionalContentTextBox.Text = _bydWorkNameDataSettings.AdditionalContent ?? _bydWorkNameDataSettings.AdditionalContentDefault;
                    ManualInputTextBox.Text = _bydWorkNameDataSettings.ManualInputText ?? _bydWorkNameDataSettings.ManualInputTextDefault;
                    break;
            }
        }

        /// <summary>
        /// Hides the form during layout, then puts the table-name pair in the first position and
        /// the additional-content pair in the second; SetFirstRowVisible(false) runs again after
        /// DynamicAdjustment so the first row ends hidden.
        /// </summary>
        protected override void InterfaceAdjust(BydDataSettingsModel bydDataSettings)
        {
            this.Visible = false;

            SetFirstRowVisible(false);
            SetFirstRowPos2Default();

            DynamicAdjustment(InterfaceSizeType.AddControl1Content1);

            SetFirstRowVisible(false);

            SetControlCombination2Pos(TableNameLabel, TableNameTextBox, SetPositionType.First);
            SetControlCombination2Pos(AdditionalContentLabel, AdditionalContentTextBox, SetPositionType.Second);
        }

        protected override string GetFirstOptionConcatStr()
        {
            // Joins the two boxes with no separator, e.g. "Pile" and "(A)" give "Pile(A)".
            return TableNameTextBox.Text + AdditionalContentTextBox.Text;
        }

        protected override string GetSecondOptionConcatStr()
        {
            return ManualInputTextBox.Text;
        }

        protected override void RevertData(OptionDataType optionDataType)
        {
            // FirstOption resets both auto-fill boxes and SecondOption only the manual box, each
            // from _originalBydWorkNameDataSettings with the default used when the saved value is
            // null; any other value changes nothing.
            switch (optionDataType)
            {
                case OptionDataType.FirstOption:
                    TableNameTextBox.Text = _originalBydWorkNameDataSettings.TableName ?? _originalBydWorkNameDataSettings.TableNameDefault;
                    AdditionalContentTextBox.Text = _originalBydWorkNameDataSettings.AdditionalContent ?? _originalBydWorkNameDataSettings.AdditionalContentDefault;
                    break;
                case OptionDataType.SecondOption:
                    ManualInputTextBox.Text = _originalBydWorkNameDataSettings.ManualInputText ?? _originalBydWorkNameDataSettings.ManualInputTextDefault;
                    break;
            }
        }

        /// <summary>
        /// NeverSet is never written back; choosing the auto-fill button saves
        /// AutoFill so that edited values are shown next time.
        /// </summary>
        protected override void LoadReturnData()
        {
            _bydWorkNameDataSettings.FillType = AutoFillRadioButton.Checked ?
               BydDataSettingsFillModeType.AutoFill : BydDataSettingsFillModeType.ManualInput;

            // All three texts are saved whichever radio button is checked, so the unused option
            // keeps its edits.
            _bydWorkNameDataSettings.TableName = TableNameTextBox.Text;
            _bydWorkNameDataSettings.AdditionalContent = AdditionalContentTextBox.Text;
            _bydWorkNameDataSettings.ManualInputText = ManualInputTextBox.Text;

            // A text equal to its default, ignoring case, is stored as null so the default is used
            // next time; e.g. default "Pile" and text "PILE" save null and reopen showing "Pile".
            if (_bydWorkNameDataSettings.TableNameDefault.Equals(TableNameTextBox.Text, StringComparison.OrdinalIgnoreCase))
            {
                _bydWorkNameDataSettings.TableName = null;
            }

            if (_bydWorkNameDataSettings.AdditionalContentDefault.Equals(AdditionalContentTextBox.Text, StringComparison.OrdinalIgnoreCase))
            {
                _bydWorkNameDataSettings.AdditionalContent = null;
            }

            if (_bydWorkNameDataSettings.ManualInputTextDefault.Equals(ManualInputTextBox.Text, StringComparison.OrdinalIgnoreCase))
            {
                _bydWorkNameDataSettings.ManualInputText = null;
            }
        }
    }
}
