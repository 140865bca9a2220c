/*
 * Sets up the shared name-setting dialog for a table name. The part row is hidden, the table name
 * and additional content move up to the first two rows, and the auto-filled text is the two joined
 * with no separator.
 */
using BraroRia.BaoYan;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.BaoYanDataSettings
{
    /// <summary>
    /// 报验单表名设置：表名 + 附加内容（第一项），或手动输入（第二项）
    /// </summary>
    internal class TableNameSettingsWithTableNameAndAdditionalContentForm : WorkNameSettingBaseForm
    {
        /// <summary>
        /// The base constructor has already run InterfaceAdjust before this body, so that override
        /// cannot use the fields set here. Both fields hold the same object, and LoadSettingTexts
        /// then fills the boxes from it.
        /// </summary>
        public TableNameSettingsWithTableNameAndAdditionalContentForm(BydTableNameDataSettings bydDataSettings)
            : base(bydDataSettings)
        {
            Text = "表名设置";
            _originalBydWorkNameDataSettings = bydDataSettings;
            _bydWorkNameDataSettings = bydDataSettings;
            LoadSettingTexts(bydDataSettings);
        }

        /// <summary>
        /// 确定后的设置（取消时为 null）
        /// </summary>
        public new BydTableNameDataSettings Result => DialogResult == DialogResult.OK ? (BydTableNameDataSettings)_bydWorkNameDataSettings : null;

        protected override void InterfaceAdjust(BydDataSettingsModel bydDataSettings)
        {
            SetFirstRowVisible(false);
            DynamicAdjustment(InterfaceSizeType.AddControl1Content1);
            SetControlCombination2Pos(TableNameLabel, TableNameTextBox, SetPositionType.First);
            SetControlCombination2Pos(AdditionalContentLabel, AdditionalContentTextBox, SetPositionType.Second);
        }

        protected override string GetFirstOptionConcatStr()
        {
            return TableNameTextBox.Text + AdditionalContentTextBox.Text;
        }
    }
}
