/*
 * Builds the work-name settings dialog whose first option joins only the part name and the
 * additional content. The second option is manual input, left to the base form. The constructor
 * rejects settings meant for another dialog type with FormTypeMismatchException, keeps the
 * settings as both original and working copy, and seeds the part name box. InterfaceAdjust hides
 * the table name pair and moves the additional content pair up so that no gap is left where the
 * table name was.
 */
using BraroRia.BaoYan;
using NY.Common.Extensions;

namespace GarroRa.Forms.Common.BaoYanDataSettings
{
    /// <summary>
    /// 工程名称设置：部位 + 附加内容（第一项），或手动输入（第二项）
    /// </summary>
    internal class WorkNameSettingsWithPartNameAndAdditionalContentForm : WorkNameSettingBaseForm
    {
        public WorkNameSettingsWithPartNameAndAdditionalContentForm(BydDataSettingsModel bydDataSettings)
            : base(bydDataSettings)
        {
            var settings = (BydWorkNameDataSettings)bydDataSettings;
            if (settings.formType != WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm)
            {
                throw new FormTypeMismatchException(settings.formType.GetDisplay(), WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm.GetDisplay());
            }
            _originalBydWorkNameDataSettings = settings;
            _bydWorkNameDataSettings = settings;
            PartNameTextBox.Text = settings.PartNameDefault ?? settings.PartNameDefaultEmpty;
            LoadSettingTexts(settings);
        }

        protected override void InterfaceAdjust(BydDataSettingsModel bydDataSettings)
        {
            // 部位在第一行，附加内容在第二行，不显示表名
            SetFirstRowVisible(true);
            // The first row is reset to its default position before the table name pair is hidden,
            // so the part name pair stays where it was.
            SetFirstRowPos2Default();
            TableNameLabel.Visible = false;
            TableNameTextBox.Visible = false;
            // The layout size type differs from the all-parts dialog, which uses
            // AddControl2Content1, because one control pair fewer is shown.
            DynamicAdjustment(InterfaceSizeType.AddControl1Content1);
            // Moves the additional content label and box into the second position, which the
            // hidden table name pair would otherwise hold.
            SetControlCombination2Pos(AdditionalContentLabel, AdditionalContentTextBox, SetPositionType.Second);
        }

        protected override string GetFirstOptionConcatStr()
        {
            // For example, part "基础" and additional content "一层" give "基础一层"; the hidden table
            // name box never contributes.
            return PartNameTextBox.Text + AdditionalContentTextBox.Text;
        }
    }
}
