/*
 * Editing window for the report sheet's project layout: a grid of BaoGaoDangProject rows whose
 * columns format and parse positions, areas and the value area type. Buttons copy the current
 * selection or cell into the selected grid cell. Saving reads the stored model, or starts a new
 * one, and replaces only its project list. The whole model is then written back as JSON to the
 * sheet's string variable, so its other fields survive. The point-settings column is read-only;
 * its dictionary is edited through the point-settings button, keyed by the capacity number typed
 * above the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraroRia.GongLus;
using NY.Common.Exceptions;
using NY.Common.Logging;
using NY.Common.Utils;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 公路报告单设置: the check projects of a highway report sheet (where each project's cells and
    /// value area are, and how many points each capacity gets), kept as JSON in the sheet's
    /// GongLuUtils.BaoGaoDangVarName variable.
    /// </summary>
    public class GongLuBaoGaoDangSettingForm : CellSettingFormBase
    {
        private readonly ILog _log;
        private readonly TextBox _capacityNumberTextBox;
        private readonly SettingGrid<BaoGaoDangProject> _grid;

        public GongLuBaoGaoDangSettingForm(NY.Common.Bus.ICommandSender commandSender, ILogFactory logFactory)
            : base("报告单设置", 800, 380)
        {
            _log = logFactory.Create<GongLuBaoGaoDangSettingForm>();
            _capacityNumberTextBox = AddRow("容量编号", new TextBox { Width = 120 });
            // New rows start with an empty point-settings dictionary, so the editor always has one
            // to add entries to.
            _grid = AddFill(new SettingGrid<BaoGaoDangProject>(() => new BaoGaoDangProject { CapacityAmountSettings = new Dictionary<string, AmountSetting>() }));
            _grid.AddColumn("编号", m => m.Number, (m, v) => m.Number = v);
            _grid.AddColumn("序号", m => m.No, (m, v) => m.No = v);
            _grid.AddColumn("名称", m => m.Name, (m, v) => m.Name = v);
            _grid.AddColumn("值说明", m => m.ValueDescription, (m, v) => m.ValueDescription = v);
            // A value area type of 0 means none and shows as an empty cell; ParseValueAreaType
            // maps empty text back to 0.
            _grid.AddColumn("值区域类型", m => m.ValueAreaType == 0 ? "" : EnumUtils.GetDisplay(m.ValueAreaType), (m, v) => m.ValueAreaType = ParseValueAreaType(v));
            _grid.AddColumn("值区域", m => FormatArea(m.RandomArea), (m, v) => m.RandomArea = ParseArea(v));
            _grid.AddColumn("项目格", m => FormatPosition(m.Position), (m, v) => m.Position = ParsePosition(v));
            _grid.AddColumn("设计值格", m => FormatPosition(m.DesignValuePosition), (m, v) => m.DesignValuePosition = ParsePosition(v));
            _grid.AddColumn("随机文字格", m => FormatPosition(m.RandomTextPosition), (m, v) => m.RandomTextPosition = ParsePosition(v));
            _grid.AddColumn("名称后缀格", m => FormatPosition(m.NameSuffixPosition), (m, v) => m.NameSuffixPosition = ParsePosition(v));
            // The setter ignores input; this column only displays the dictionary, which the button
            // below edits.
            _grid.AddColumn("点数设置", m => FormatAmountSettings(m.CapacityAmountSettings), (m, v) => { });
            _grid.Columns[_grid.Columns.Count - 1].ReadOnly = true;

            AddButton("选区→所选项", () => _grid.SetCurrentCellText(FormatArea(NY.Cell.CellUtils.GetSelectedArea(Cell))));
            AddButton("当前格→所选项", () => _grid.SetCurrentCellText(FormatPosition(GetCurrentPosition())));
            // A project without a dictionary gets one created on the spot, and null is passed when
            // no project row is current; afterwards the items are set again so the grid redraws
            // the formatted settings.
            AddButton("点数设置", () => EditAmountSetting(_grid.GetCurrentItem() is BaoGaoDangProject p ? (p.CapacityAmountSettings ??= new Dictionary<string, AmountSetting>()) : null, _capacityNumberTextBox.Text, () => _grid.SetItems(_grid.GetItems())));
            AddButton("重新读取", LoadSetting);
            AddButton("保存", Save);
        }

        private static BaoGaoDangValueAreaType ParseValueAreaType(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            // Accepts either the display name or the enum member name; any other non-empty text
            // raises a BizException.
            foreach (BaoGaoDangValueAreaType type in Enum.GetValues(typeof(BaoGaoDangValueAreaType)))
            {
                if (text == EnumUtils.GetDisplay(type) || text == type.ToString())
                {
                    return type;
                }
            }
            throw new BizException($"值区域类型应为：实测值偏差值、实测值、偏差值、设计值实测值偏差值");
        }

        protected override void LoadSetting()
        {
            _grid.SetItems(GongLuUtils.GetBaoGaoDang(Cell, false)?.Projects);
        }

        private void Save()
        {
            // Reusing the stored model keeps any fields other than Projects when the JSON is
            // written back.
            var model = GongLuUtils.GetBaoGaoDang(Cell, false) ?? new BaoGaoDangModel();
            model.Projects = _grid.GetItems();
            Cell.DefineStringVar(GongLuUtils.BaoGaoDangVarName, Newtonsoft.Json.JsonConvert.SerializeObject(model));
            _log.Info($"baogaodang setting saved, {model.Projects.Count} projects");
        }
    }
}
