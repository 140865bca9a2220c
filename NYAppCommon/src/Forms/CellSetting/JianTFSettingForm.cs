/*
 * Edits the TF inspection-batch setting of the sheet: the capacity cell and part=unit text at the
 * top, and one grid row per project below. LoadSetting reads the stored batch into the controls.
 * Save starts from the stored batch so unshown fields are kept, replaces the capacity, parts and
 * projects, and writes it through JianTFUtils. When the form is opened non-editable, the grid is
 * read-only and the save and clear buttons are never created. Only reloading and copying cell
 * positions remain in that mode.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BraroRia.Jians.JianTF;
using NY.Common.Logging;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 结构实验室检验批设置: the TF inspection-batch setting of the sheet (JianTFUtils: capacity cell,
    /// parts with their units, and the projects with their result texts, random ranges, parts and
    /// cells).
    /// </summary>
    public class JianTFSettingForm : CellSettingFormBase
    {
        private readonly ILog _log;
        private readonly TextBox _capacityTextBox;
        private readonly TextBox _partsTextBox;
        private readonly SettingGrid<Project> _grid;

        public JianTFSettingForm(NY.Common.Bus.ICommandSender commandSender, ILogFactory logFactory, bool editable)
            : base("结构实验室检验批设置", 800, 380)
        {
            _log = logFactory.Create<JianTFSettingForm>();
            _capacityTextBox = AddRow("容量位置", new TextBox { Width = 120 });
            _partsTextBox = AddRow("部位=单位", new TextBox { Width = 400 });
            // New rows start with no random setting and no result format. Random and Format create
            // these on the first edit that needs them.
            _grid = AddFill(new SettingGrid<Project>(() => new Project()));
            _grid.AddColumn("名称", m => m.Name, (m, v) => m.Name = v);
            _grid.AddColumn("编号", m => m.Number, (m, v) => m.Number = v);
            _grid.AddCheckColumn("主控", m => m.IsPrimary, (m, v) => m.IsPrimary = v);
            _grid.AddCheckColumn("全检", m => m.IsCheckAll, (m, v) => m.IsCheckAll = v);
            _grid.AddCheckColumn("预留", m => m.IsReserve, (m, v) => m.IsReserve = v);
            // Reading with ?. shows blank text while the result format is absent. Writing goes
            // through Format, so the first text typed creates it.
            _grid.AddColumn("合格文字", m => m.ResultFormat?.QualifiedContent, (m, v) => Format(m).QualifiedContent = v);
            _grid.AddColumn("不合格文字", m => m.ResultFormat?.UnqualifiedContent, (m, v) => Format(m).UnqualifiedContent = v);
            // SetNumber receives the column name for parsing. Its lambda goes through Random, so
            // storing a value creates the random setting when the row has none. Until then, all
            // four range columns show blank.
            _grid.AddColumn("合格下限", m => m.RandomSetting?.StartValue.ToString(), (m, v) => SetNumber(v, "合格下限", d => Random(m).StartValue = d));
            _grid.AddColumn("合格上限", m => m.RandomSetting?.EndValue.ToString(), (m, v) => SetNumber(v, "合格上限", d => Random(m).EndValue = d));
            _grid.AddColumn("最小值", m => m.RandomSetting?.MinValue.ToString(), (m, v) => SetNumber(v, "最小值", d => Random(m).MinValue = d));
            _grid.AddColumn("最大值", m => m.RandomSetting?.MaxValue.ToString(), (m, v) => SetNumber(v, "最大值", d => Random(m).MaxValue = d));
            // Parts are split on commas exactly as typed, so "a, b" gives "a" and " b". Empty text
            // stores null rather than an empty list.
            _grid.AddColumn("部位(逗号分隔)", m => m.RelationParts == null ? "" : string.Join(",", m.RelationParts),
                (m, v) => m.RelationParts = string.IsNullOrEmpty(v) ? null : new List<string>(v.Split(',')));
            _grid.AddColumn("记录格", m => FormatPosition(m.RecordPosition), (m, v) => m.RecordPosition = ParsePosition(v));
            _grid.AddColumn("数量格", m => FormatPosition(m.AmountPosition), (m, v) => m.AmountPosition = ParsePosition(v));
            _grid.AddColumn("抽检数格", m => FormatPosition(m.CheckAmountPosition), (m, v) => m.CheckAmountPosition = ParsePosition(v));
            _grid.AddColumn("总数格", m => FormatPosition(m.AmountTotalPosition), (m, v) => m.AmountTotalPosition = ParsePosition(v));
            _grid.AddColumn("抽检总数格", m => FormatPosition(m.CheckAmountTotalPosition), (m, v) => m.CheckAmountTotalPosition = ParsePosition(v));
            _grid.AddColumn("不合格数格", m => FormatPosition(m.UnqualifiedAmountPosition), (m, v) => m.UnqualifiedAmountPosition = ParsePosition(v));
            _grid.AddColumn("结果格", m => FormatPosition(m.ResultPosition), (m, v) => m.ResultPosition = ParsePosition(v));
            _grid.AddColumn("最小抽样格", m => FormatPosition(m.MinCheckAmountPosition), (m, v) => m.MinCheckAmountPosition = ParsePosition(v));
            _grid.ReadOnly = !editable;

            // Fills the capacity box only. The value reaches the sheet when Save runs.
            AddButton("当前格→容量位置", () => _capacityTextBox.Text = FormatPosition(GetCurrentPosition()));
            AddButton("当前格→所选项", () => _grid.SetCurrentCellText(FormatPosition(GetCurrentPosition())));
            AddButton("重新读取", LoadSetting);
            if (editable)
            {
                AddButton("保存", Save);
                // Clears the stored setting and then reloads, so the controls show what GetJian
                // returns for the cleared sheet.
                AddButton("清除设置", () => { JianTFUtils.ClearJian(Cell); LoadSetting(); });
            }
        }

        private static RandomSetting Random(Project project)
        {
            // Creates and attaches the random setting on first use, so the grid setters always
            // have an object to write into. Format below follows the same pattern for the result
            // texts.
            return project.RandomSetting ?? (project.RandomSetting = new RandomSetting());
        }

        private static ResultFormat Format(Project project)
        {
            return project.ResultFormat ?? (project.ResultFormat = new ResultFormat());
        }

        protected override void LoadSetting()
        {
            var jian = JianTFUtils.GetJian(Cell);
            // With no stored batch, jian is null, and both boxes get whatever the format helpers
            // return for null.
            _capacityTextBox.Text = FormatPosition(jian?.CapacityPosition);
            _partsTextBox.Text = FormatParts(jian?.PartAndUnits);
            _grid.SetItems(jian?.Projects);
        }

        private void Save()
        {
            // Reading the stored batch first keeps the fields this form does not edit. Only the
            // capacity, parts and projects are replaced.
            var jian = JianTFUtils.GetJian(Cell) ?? new JianTF();
            jian.CapacityPosition = ParsePosition(_capacityTextBox.Text);
            jian.PartAndUnits = ParseParts(_partsTextBox.Text);
            jian.Projects = _grid.GetItems();
            JianTFUtils.SaveJian(Cell, jian);
            _log.Info($"jian tf setting saved, {jian.Projects.Count} projects");
        }
    }
}
