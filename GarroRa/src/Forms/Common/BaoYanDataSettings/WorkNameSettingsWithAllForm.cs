/*
 * Builds the work-name settings dialog whose first option joins the part name, table name and
 * additional content; the second option is manual input, left to the base form. The constructor
 * accepts only settings whose form type names this dialog. It keeps those settings as both the
 * original and the working copy, seeds the part name box, and then loads the saved texts.
 */
using BraroRia.BaoYan;
using NY.Common.Extensions;

namespace GarroRa.Forms.Common.BaoYanDataSettings
{
    /// <summary>
    /// 工程名称设置：部位 + 表名 + 附加内容（第一项），或手动输入（第二项）
    /// </summary>
    internal class WorkNameSettingsWithAllForm : WorkNameSettingBaseForm
    {
        public WorkNameSettingsWithAllForm(BydDataSettingsModel bydDataSettings)
            : base(bydDataSettings)
        {
            // The cast throws InvalidCastException when the model is not a
            // BydWorkNameDataSettings, before the form-type check is reached.
            var settings = (BydWorkNameDataSettings)bydDataSettings;
            if (settings.formType != WorkNameSettingFormType.WorkNameSettingsWithAllForm)
            {
                throw new FormTypeMismatchException(settings.formType.GetDisplay(), WorkNameSettingFormType.WorkNameSettingsWithAllForm.GetDisplay());
            }
            _originalBydWorkNameDataSettings = settings;
            _bydWorkNameDataSettings = settings;
            // A null PartNameDefault falls back to PartNameDefaultEmpty.
            PartNameTextBox.Text = settings.PartNameDefault ?? settings.PartNameDefaultEmpty;
            LoadSettingTexts(settings);
        }

        protected override void InterfaceAdjust(BydDataSettingsModel bydDataSettings)
        {
            SetFirstRowVisible(true);
            DynamicAdjustment(InterfaceSizeType.AddControl2Content1);
        }

        protected override string GetFirstOptionConcatStr()
        {
            return PartNameTextBox.Text + TableNameTextBox.Text + AdditionalContentTextBox.Text;
        }
    }
}
