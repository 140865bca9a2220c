/*
 * Keeps the report-form auto-fill settings inside the AxCell document itself, each as JSON in a
 * named string variable. Every read goes through CellUtils.GetStringVarContent and returns null
 * when the variable is empty or missing. Every write serializes the whole object with
 * Newtonsoft.Json and redefines the variable. BaoYanModel keeps the e901 and e902 flags together
 * in one variable. The two BydDataSettingsModel subclasses each own a separate variable and share
 * the base class's get, create and save helpers. A caller loads or creates a settings object,
 * changes it, then saves it back.
 */
using AxCELL50LibU;
using BraroRia.Links;
using Newtonsoft.Json;
using NY.Cell;

namespace BraroRia.BaoYan
{
    /// <summary>
    /// 报验单自动填写设置（表名 e901、工程名称 e902），以 JSON 保存在表格的字符串变量中
    /// </summary>
    public class BaoYanModel
    {
        /// <summary>
        /// This name is the storage key inside the cell document, so renaming it leaves previously
        /// saved settings unreadable.
        /// </summary>
        private const string VarName = "global_baoyan_setting";

        public bool TableNameAutoFill { get; set; }
        public string TableNameAutoFillSubffix { get; set; }
        public bool WorkNameAutoFill { get; set; }
        public string WorkNameAutoFillSubffix { get; set; }

        /// <summary>
        /// 表格中没有保存设置时返回null
        /// </summary>
        public static BaoYanModel GetBaoYanSetting(AxCell cell)
        {
            var json = CellUtils.GetStringVarContent(cell, VarName);
            // When the JSON lacks a property, that property keeps its default after
            // deserialization (false for the flags, null for the suffixes).
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<BaoYanModel>(json);
        }

        public static void SaveTableNameSetting(AxCell cell, bool autoFill, string autoFillSubffix)
        {
            // The existing JSON is read first so the work-name half saved earlier survives;
            // without this read-modify-write, saving the table-name setting would reset
            // WorkNameAutoFill to false and its suffix to null.
            var setting = GetBaoYanSetting(cell) ?? new BaoYanModel();
            setting.TableNameAutoFill = autoFill;
            setting.TableNameAutoFillSubffix = autoFillSubffix;
            cell.DefineStringVar(VarName, JsonConvert.SerializeObject(setting));
        }

        public static void SaveWorkNameSetting(AxCell cell, bool autoFill, string autoFillSubffix)
        {
            // This is the same read-modify-write as SaveTableNameSetting, so the table-name half
            // is preserved.
            var setting = GetBaoYanSetting(cell) ?? new BaoYanModel();
            setting.WorkNameAutoFill = autoFill;
            setting.WorkNameAutoFillSubffix = autoFillSubffix;
            cell.DefineStringVar(VarName, JsonConvert.SerializeObject(setting));
        }
    }

    /// <summary>
    /// 报验单数据设置（表名、工程名称共用部分）
    /// </summary>
    public abstract class BydDataSettingsModel
    {
        /// <summary>
        /// The subclasses serialize these shared properties together with their own through Save,
        /// so both JSON variables carry them.
        /// </summary>
        public BydDataSettingsFillModeType FillType { get; set; }
        public string TableName { get; set; }
        public string TableNameDefault { get; set; }
        public string AdditionalContent { get; set; }
        public string AdditionalContentDefault { get; set; }
        public string ManualInputText { get; set; }
        public string ManualInputTextDefault { get; set; }

        /// <summary>
        /// Each subclass calls this with its own variable name and type, and an empty variable
        /// yields null rather than an empty object.
        /// </summary>
        protected static T Get<T>(AxCell cell, string varName) where T : BydDataSettingsModel
        {
            var json = CellUtils.GetStringVarContent(cell, varName);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 表格有 linkCode 联动时才建立一份空设置（默认值为空字符串）
        /// </summary>
        protected static bool CreateEmpty<T>(AxCell cell, string linkCode, out T settings) where T : BydDataSettingsModel, new()
        {
            settings = null;
            // No cell linked to linkCode means no settings at all. For example, a table without an
            // e901 link gets false and a null table-name settings object.
            if (LinkUtils.GetLinkPositions(cell, linkCode).Count == 0)
            {
                return false;
            }
            // Only the three *Default strings start as empty strings. TableName, AdditionalContent
            // and ManualInputText stay null until set.
            settings = new T
            {
                FillType = BydDataSettingsFillModeType.NeverSet,
                TableNameDefault = string.Empty,
                AdditionalContentDefault = string.Empty,
                ManualInputTextDefault = string.Empty
            };
            return true;
        }

        protected void Save(AxCell cell, string varName)
        {
            // This serializes `this` by its runtime type, so subclass properties such as formType
            // and PartNameDefault are written into the same JSON.
            cell.DefineStringVar(varName, JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// 报验单工程名称（e902）设置
    /// </summary>
    public class BydWorkNameDataSettings : BydDataSettingsModel
    {
        private const string VarName = "global_byd_work_name_settings";

        /// <summary>
        /// The lower-case name is also the JSON key, so renaming it changes the stored format.
        /// </summary>
        public WorkNameSettingFormType formType { get; set; }
        public string PartNameDefault { get; set; }
        /// <summary>
        /// The initializer keeps this property non-null when deserialized JSON has no such key.
        /// </summary>
        public string PartNameDefaultEmpty { get; set; } = string.Empty;

        public static bool CreateBydEmptyDataSettings(AxCell cell, out BydWorkNameDataSettings settings)
        {
            return CreateEmpty(cell, "e902", out settings);
        }

        /// <summary>
        /// 有分部分项名和部位：全部；只有部位：部位+附加内容；没有部位：表名+附加内容
        /// </summary>
        public static WorkNameSettingFormType ConfirmWorkNameSettingFormType(string fbfxName, string partName)
        {
            // An empty or null part name decides first, whatever the other name is. For example,
            // ("x", null) gives the table-name form, (null, "p") gives the part-name form, and
            // ("x", "p") gives the full form.
            if (string.IsNullOrEmpty(partName))
            {
                return WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm;
            }
            return string.IsNullOrEmpty(fbfxName)
                ? WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm
                : WorkNameSettingFormType.WorkNameSettingsWithAllForm;
        }

        public static BydWorkNameDataSettings GetBaoYanSettingFromCell(AxCell cell)
        {
            // Returns null when the table holds no saved e902 settings.
            return Get<BydWorkNameDataSettings>(cell, VarName);
        }

        public void ResaveThisBaoYanSettings2Cell(AxCell cell)
        {
            // Overwrites the whole e902 variable with this object's current state.
            Save(cell, VarName);
        }
    }

    /// <summary>
    /// 报验单表名（e901）设置
    /// </summary>
    public class BydTableNameDataSettings : BydDataSettingsModel
    {
        private const string VarName = "global_byd_table_name_settings";

        public TableNameSettingFormType FormType { get; set; }

        public static bool CreateBydEmptyDataSettings(AxCell cell, out BydTableNameDataSettings settings)
        {
            return CreateEmpty(cell, "e901", out settings);
        }

        public static BydTableNameDataSettings GetBaoYanSettingFromCell(AxCell cell)
        {
            return Get<BydTableNameDataSettings>(cell, VarName);
        }

        public void ResaveThisBaoYanSettings2Cell(AxCell cell)
        {
            Save(cell, VarName);
        }
    }
}
