/*
 * Edits the highway evaluation-table setting of the open sheet through a grid of check projects
 * and two sheet-note text boxes. LoadSetting fills the controls from the stored model. Save starts
 * again from the stored model, so fields the form does not show are kept, replaces the projects
 * and notes, and writes the whole model back as JSON. Cell fields are typed as text and converted
 * by the base class's Format/Parse helpers. The per-capacity point settings can only be changed
 * through a separate dialog, and the grid shows them read-only.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BraroRia.GongLus;
using NY.Common.Logging;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 公路评定表设置: the check projects of a highway evaluation table (value area, result cells,
    /// points per capacity) and the sheet notes of the form-2 pages, kept as JSON in the sheet's
    /// GongLuUtils.PingDingBiaoVarName variable.
    /// </summary>
    public class GongLuPingDingBiaoSettingForm : CellSettingFormBase
    {
        private readonly ILog _log;
        private readonly TextBox _capacityNumberTextBox;
        private readonly TextBox _totalSheetNoteTextBox;
        private readonly TextBox _startSheetNoteTextBox;
        private readonly SettingGrid<PingDingBiaoProject> _grid;

        public GongLuPingDingBiaoSettingForm(NY.Common.Bus.ICommandSender commandSender, ILogFactory logFactory)
            : base("评定表设置", 800, 420)
        {
            _log = logFactory.Create<GongLuPingDingBiaoSettingForm>();
            _capacityNumberTextBox = AddRow("容量编号", new TextBox { Width = 120 });
            _totalSheetNoteTextBox = AddRow("表二总页数标记", new TextBox { Width = 200 });
            _startSheetNoteTextBox = AddRow("表二起始页标记", new TextBox { Width = 200 });
            // New rows get an empty point-settings dictionary, so neither the 点数设置 column nor the
            // amount dialog starts from null.
            _grid = AddFill(new SettingGrid<PingDingBiaoProject>(() => new PingDingBiaoProject { CapacityAmountSettings = new Dictionary<string, AmountSetting>() }));
            _grid.AddColumn("编号", m => m.Number, (m, v) => m.Number = v);
            _grid.AddColumn("值区域", m => FormatArea(m.RandomArea), (m, v) => m.RandomArea = ParseArea(v));
            _grid.AddColumn("记录格", m => FormatPosition(m.RecordPosition), (m, v) => m.RecordPosition = ParsePosition(v));
            _grid.AddColumn("平均值格", m => FormatPosition(m.AverageValuePosition), (m, v) => m.AverageValuePosition = ParsePosition(v));
            _grid.AddColumn("合格率格", m => FormatPosition(m.PassRatePosition), (m, v) => m.PassRatePosition = ParsePosition(v));
            _grid.AddColumn("合格说明格", m => FormatPosition(m.PassDescriptionPosition), (m, v) => m.PassDescriptionPosition = ParsePosition(v));
            _grid.AddColumn("名称后缀格", m => FormatPosition(m.NameSuffixPosition), (m, v) => m.NameSuffixPosition = ParsePosition(v));
            _grid.AddColumn("随机文字格", m => FormatPosition(m.RandomTextPosition), (m, v) => m.RandomTextPosition = ParsePosition(v));
            _grid.AddColumn("附页名称后缀格", m => FormatPosition(m.SubPageNameSuffixPosition), (m, v) => m.SubPageNameSuffixPosition = ParsePosition(v));
            _grid.AddColumn("附页随机文字格", m => FormatPosition(m.SubPageRandomTextPosition), (m, v) => m.SubPageRandomTextPosition = ParsePosition(v));
            // The setter ignores what is typed, because this column only displays the dictionary
            // that the 点数设置 button edits.
            _grid.AddColumn("点数设置", m => FormatAmountSettings(m.CapacityAmountSettings), (m, v) => { });
            // The last column is the point-settings column just added. Making it read-only stops
            // typing into a cell whose text would have no effect.
            _grid.Columns[_grid.Columns.Count - 1].ReadOnly = true;

            AddButton("选区→所选项", () => _grid.SetCurrentCellText(FormatArea(NY.Cell.CellUtils.GetSelectedArea(Cell))));
            AddButton("当前格→所选项", () => _grid.SetCurrentCellText(FormatPosition(GetCurrentPosition())));
            // If the current project has no dictionary, one is created on it before editing, and
            // the capacity number typed above is passed along. Afterwards the grid items are set
            // again so the read-only column is redrawn with the new settings.
            AddButton("点数设置", () => EditAmountSetting(_grid.GetCurrentItem() is PingDingBiaoProject p ? (p.CapacityAmountSettings ??= new Dictionary<string, AmountSetting>()) : null, _capacityNumberTextBox.Text, () => _grid.SetItems(_grid.GetItems())));
            AddButton("重新读取", LoadSetting);
            AddButton("保存", Save);
        }

        protected override void LoadSetting()
        {
            var model = GongLuUtils.GetPingDingBiao(Cell, false);
            // With no stored model, both note boxes are cleared.
            _totalSheetNoteTextBox.Text = model?.Table2FormTotalSheetNoteValue;
            _startSheetNoteTextBox.Text = model?.Table2FormStartSheetNoteValue;
            _grid.SetItems(model?.Projects);
        }

        private void Save()
        {
            // Reading the stored model first keeps the fields not shown here. When nothing is
            // stored, a fresh model is used.
            var model = GongLuUtils.GetPingDingBiao(Cell, false) ?? new PingDingBiaoModel();
            model.Projects = _grid.GetItems();
            // Notes are stored trimmed, so spaces typed around them are not kept.
            model.Table2FormTotalSheetNoteValue = _totalSheetNoteTextBox.Text.Trim();
            model.Table2FormStartSheetNoteValue = _startSheetNoteTextBox.Text.Trim();
            Cell.DefineStringVar(GongLuUtils.PingDingBiaoVarName, Newtonsoft.Json.JsonConvert.SerializeObject(model));
            _log.Info($"pingdingbiao setting saved, {model.Projects.Count} projects");
        }
    }
}
