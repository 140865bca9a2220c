/*
 * Edits the inspection-batch setting of the sheet: the capacity cell and part=unit text at the
 * top, and a grid of check projects below. It uses the same load/save cycle as the TF form, with
 * fewer columns, and goes through JianUtils instead. Whatever stored format GetJian reads,
 * SaveJian writes the batch back in its own format. Per-part amount settings have no column here.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BraroRia.Jians.JianUnity;
using NY.Common.Logging;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 检验批设置: the inspection-batch setting of the sheet (JianUtils: capacity cell, parts with
    /// their units, and the check projects with their random ranges and cells), read in any stored
    /// format and saved in the current one. Amount settings per part are kept as they are; a new
    /// project checks all.
    /// </summary>
    public class JianV42SettingForm : CellSettingFormBase
    {
        private readonly ILog _log;
        private readonly TextBox _capacityTextBox;
        private readonly TextBox _partsTextBox;
        private readonly SettingGrid<Project> _grid;

        public JianV42SettingForm(NY.Common.Bus.ICommandSender commandSender, ILogFactory logFactory, bool editable)
            : base("检验批设置", 760, 380)
        {
            _log = logFactory.Create<JianV42SettingForm>();
            _capacityTextBox = AddRow("容量位置", new TextBox { Width = 120 });
            _partsTextBox = AddRow("部位=单位", new TextBox { Width = 400 });
            // A new project starts with one check-amount entry of type Full and an empty
            // total-amount dictionary. Neither dictionary is null for a new row.
            _grid = AddFill(new SettingGrid<Project>(() => new Project
            {
                PartCheckAmountSettings = new Dictionary<string, AmountSetting> { { "", new AmountSetting { Type = AmountSettingType.Full } } },
                PartTotalAmountSettings = new Dictionary<string, AmountSetting>()
            }));
            _grid.AddColumn("名称", m => m.Name, (m, v) => m.Name = v);
            _grid.AddColumn("编号", m => m.Number, (m, v) => m.Number = v);
            _grid.AddCheckColumn("主控", m => m.IsPrimary, (m, v) => m.IsPrimary = v);
            // Range columns show blank while the project has no random setting. The first parsed
            // value creates one through Random.
            _grid.AddColumn("合格下限", m => m.RandomSetting?.StartValue.ToString(), (m, v) => SetNumber(v, "合格下限", d => Random(m).StartValue = d));
            _grid.AddColumn("合格上限", m => m.RandomSetting?.EndValue.ToString(), (m, v) => SetNumber(v, "合格上限", d => Random(m).EndValue = d));
            _grid.AddColumn("最小值", m => m.RandomSetting?.MinValue.ToString(), (m, v) => SetNumber(v, "最小值", d => Random(m).MinValue = d));
            _grid.AddColumn("最大值", m => m.RandomSetting?.MaxValue.ToString(), (m, v) => SetNumber(v, "最大值", d => Random(m).MaxValue = d));
            _grid.AddColumn("总数格", m => FormatPosition(m.TotalPosition), (m, v) => m.TotalPosition = ParsePosition(v));
            _grid.AddColumn("最小抽样格", m => FormatPosition(m.MinCheckAmountPosition), (m, v) => m.MinCheckAmountPosition = ParsePosition(v));
            _grid.AddColumn("抽样数格", m => FormatPosition(m.CheckAmountPosition), (m, v) => m.CheckAmountPosition = ParsePosition(v));
            _grid.AddColumn("合格数格", m => FormatPosition(m.PassAmountPosition), (m, v) => m.PassAmountPosition = ParsePosition(v));
            _grid.AddColumn("记录格", m => FormatPosition(m.RecordPosition), (m, v) => m.RecordPosition = ParsePosition(v));
            _grid.AddColumn("结果格", m => FormatPosition(m.ResultPosition), (m, v) => m.ResultPosition = ParsePosition(v));
            // In non-editable mode the grid is read-only, and the save and clear buttons below are
            // skipped.
            _grid.ReadOnly = !editable;

            AddButton("当前格→容量位置", () => _capacityTextBox.Text = FormatPosition(GetCurrentPosition()));
            AddButton("当前格→所选项", () => _grid.SetCurrentCellText(FormatPosition(GetCurrentPosition())));
            AddButton("重新读取", LoadSetting);
            if (editable)
            {
                AddButton("保存", Save);
                // Clears the stored setting, then reloads so the grid and boxes match the sheet.
                AddButton("清除设置", () => { JianUtils.ClearJian(Cell); LoadSetting(); });
            }
        }

        private static RandomSetting Random(Project project)
        {
            return project.RandomSetting ?? (project.RandomSetting = new RandomSetting());
        }

        protected override void LoadSetting()
        {
            var jian = JianUtils.GetJian(Cell);
            _capacityTextBox.Text = FormatPosition(jian?.CapacityPosition);
            _partsTextBox.Text = FormatParts(jian?.PartAndUnits);
            _grid.SetItems(jian?.Projects);
        }

        private void Save()
        {
            // Starting from the stored batch keeps the batch fields this form does not show. Only
            // the capacity, parts and project list are replaced.
            var jian = JianUtils.GetJian(Cell) ?? new Jian();
            jian.CapacityPosition = ParsePosition(_capacityTextBox.Text);
            jian.PartAndUnits = ParseParts(_partsTextBox.Text);
            jian.Projects = _grid.GetItems();
            JianUtils.SaveJian(Cell, jian);
            _log.Info($"jian setting saved, {jian.Projects.Count} projects");
        }
    }
}
