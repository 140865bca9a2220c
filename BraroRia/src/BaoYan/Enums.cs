/*
 * Declares three enums for BaoYan settings; TableNameSettingFormType has one member, pinned to 0.
 */
namespace BraroRia.BaoYan
{
    public enum TableNameSettingFormType
    {
        TableNameSettingsWithTableNameAndAdditionalContentForm = 0
    }

    public enum WorkNameSettingFormType
    {
        WorkNameSettingsWithAllForm,
        WorkNameSettingsWithPartNameAndAdditionalContentForm,
        WorkNameSettingsWithTableNameAndAdditionalContentForm
    }

    public enum BydDataSettingsFillModeType
    {
        /// <summary>
        /// Being 0, NeverSet is the value any unassigned field of this type holds.
        /// </summary>
        NeverSet,
        AutoFill,
        ManualInput
    }
}
