/*
 * Shared core of the highway parameter design windows. The subclass's LoadSetting passes its
 * projects to SetProjects, which fills the project grid and the capacity grid. The user then
 * enters capacity values, design values, ranges, pass percents and decimals. The fill button runs
 * the subclass's Fill, which calls BuildValues. BuildValues first sends ComputeProjectPointCommand
 * to get each project's point count, then BuildProjectValueCommand to get the values. The subclass
 * writes those values to the sheet, reading rows back with GetDesignValue and IsPercenty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BraroRia.Commands.GongLus;
using BraroRia.GongLus;
using NY.Common.Bus;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// Base of the highway parameter design windows: the capacities, each project's design value and
    /// random range, and the pass-percent range and decimals, from which the points
    /// (ComputeProjectPointCommand) and the values (BuildProjectValueCommand) of the sheet's projects
    /// are made; the subclass reads the projects from its layout setting and fills the sheet.
    /// </summary>
    public abstract class GongLuParameterDesignFormBase : CellSettingFormBase
    {
        /// <summary>
        /// Protected so that subclasses can send their own fill commands through it.
        /// </summary>
        protected readonly ICommandSender _commandSender;
        private readonly SettingGrid<Capacity> _capacityGrid;
        private readonly SettingGrid<ProjectParameter> _projectGrid;
        private readonly TextBox _passPercentStartTextBox;
        private readonly TextBox _passPercentEndTextBox;
        private readonly TextBox _decimalDigitsTextBox;

        protected GongLuParameterDesignFormBase(string title, ICommandSender commandSender) : base(title, 640, 420)
        {
            _commandSender = commandSender;
            // Rows come only from SetProjects: users cannot add capacities, and the number column
            // is read-only.
            _capacityGrid = AddRow("容量", new SettingGrid<Capacity>(() => new Capacity()) { AllowUserToAddRows = false, Width = 300, Height = 90 });
            _capacityGrid.AddColumn("容量编号", m => m.Number, (m, v) => { });
            // The value is cleared first, so it stays null unless SetNumber hands back a number.
            _capacityGrid.AddColumn("容量", m => m.Value?.ToString(), (m, v) => { m.Value = null; SetNumber(v, "容量", d => m.Value = d); });
            _passPercentStartTextBox = AddRow("合格率下限(%)", new TextBox { Text = "80" });
            _passPercentEndTextBox = AddRow("合格率上限(%)", new TextBox { Text = "100" });
            _decimalDigitsTextBox = AddRow("小数位数", new TextBox { Text = "1" });
            _projectGrid = AddFill(new SettingGrid<ProjectParameter>(() => new ProjectParameter()) { AllowUserToAddRows = false });
            _projectGrid.AddColumn("编号", m => m.Number, (m, v) => { });
            _projectGrid.AddColumn("名称", m => m.Name, (m, v) => { });
            _projectGrid.AddColumn("设计值", m => m.DesignValue?.ToString(), (m, v) => { m.DesignValue = null; SetNumber(v, "设计值", d => m.DesignValue = d); });
            // RandomSetting always exists, so its bounds are set in place and keep their previous
            // value unless SetNumber supplies a new one.
            _projectGrid.AddColumn("合格下限", m => m.RandomSetting.StartValue.ToString(), (m, v) => SetNumber(v, "合格下限", d => m.RandomSetting.StartValue = d));
            _projectGrid.AddColumn("合格上限", m => m.RandomSetting.EndValue.ToString(), (m, v) => SetNumber(v, "合格上限", d => m.RandomSetting.EndValue = d));
            _projectGrid.AddColumn("允许下限", m => m.RandomSetting.MinValue.ToString(), (m, v) => SetNumber(v, "允许下限", d => m.RandomSetting.MinValue = d));
            _projectGrid.AddColumn("允许上限", m => m.RandomSetting.MaxValue.ToString(), (m, v) => SetNumber(v, "允许上限", d => m.RandomSetting.MaxValue = d));
            _projectGrid.AddCheckColumn("按设计值百分比", m => m.RandomSetting.IsPercenty, (m, v) => m.RandomSetting.IsPercenty = v);
            _projectGrid.Columns[0].ReadOnly = true;
            _projectGrid.Columns[1].ReadOnly = true;
            _capacityGrid.Columns[0].ReadOnly = true;
            AddButton("计算并填写", Fill);
        }

        /// <summary>Puts the projects (number, name, points per capacity) in the grids.</summary>
        protected void SetProjects(IEnumerable<(string Number, string Name, Dictionary<string, AmountSetting> Settings)> projects)
        {
            _projectGrid.SetItems(projects.Select(m => new ProjectParameter { Number = m.Number, Name = m.Name }));
            // Each capacity number appears once across all projects, and projects with no settings
            // add none, e.g. keys {A,B} and {B,C} give capacities A, B and C.
            _capacityGrid.SetItems(projects.SelectMany(m => m.Settings?.Keys ?? Enumerable.Empty<string>()).Distinct().Select(m => new Capacity { Number = m }));
        }

        /// <summary>Reads the projects of the sheet and fills it with the values of BuildValues.</summary>
        protected abstract void Fill();

        /// <summary>
        /// The points of each project from the capacities, then a value per point from its design
        /// value and random range; projects without points get none.
        /// </summary>
        protected Dictionary<string, List<BuildProjectValueCommand.ValueModel>> BuildValues(List<BaoGaoDangProject> baoGaoDangProjects, List<PingDingBiaoProject> pingDingBiaoProjects)
        {
            // Only capacities with a value are sent; numbers are already distinct from
            // SetProjects, so ToDictionary gets no duplicate keys.
            var capacityValues = _capacityGrid.GetItems().Where(m => m.Value.HasValue).ToDictionary(m => m.Number, m => m.Value);
            if (capacityValues.Count == 0)
            {
                throw new BizException("请填写容量");
            }
            var points = _commandSender.SendAndGetResult(new ComputeProjectPointCommand
            {
                CapacityValues = capacityValues,
                BaoGaoDangProjects = baoGaoDangProjects,
                PingDingBiaoProjects = pingDingBiaoProjects
            }, m => m.ReturnProjectPoints);
            var projectInfos = new Dictionary<string, BuildProjectValueCommand.ProjectInfoModel>();
            // Projects with a missing or zero point count are left out and get no values; each
            // kept project gets its design value, or 0 if none is entered, once per point, e.g. 3
            // points and design value 25 give [25, 25, 25].
            foreach (var parameter in _projectGrid.GetItems().Where(m => points.TryGetValue(m.Number, out int point) && point > 0))
            {
                projectInfos[parameter.Number] = new BuildProjectValueCommand.ProjectInfoModel
                {
                    Point = points[parameter.Number],
                    RandomSetting = parameter.RandomSetting,
                    DesignValues = Enumerable.Repeat(parameter.DesignValue ?? 0, points[parameter.Number]).ToList()
                };
            }
            // If every project was left out, no value command is sent.
            if (projectInfos.Count == 0)
            {
                throw new BizException("各项的应测点数都为0");
            }
            // Entries are parsed as double and truncated to int, e.g. 1.9 becomes 1; the same
            // digit count is also used for Less2RandomDecimalDigits.
            int decimalDigits = (int)ParseDouble(_decimalDigitsTextBox, "小数位数");
            return _commandSender.SendAndGetResult(new BuildProjectValueCommand
            {
                ProjectInfos = projectInfos,
                Config = new BuildProjectValueCommand.ConfigModel
                {
                    FillRandom = true,
                    RandomPassPercentStart = (int)ParseDouble(_passPercentStartTextBox, "合格率下限"),
                    RandomPassPercentEnd = (int)ParseDouble(_passPercentEndTextBox, "合格率上限"),
                    RandomDecimalDigits = decimalDigits,
                    Less2RandomDecimalDigits = decimalDigits
                }
            }, m => m.ReturnProjectValues);
        }

        /// <summary>The design value entered for a project (null when none).</summary>
        protected double? GetDesignValue(string number)
        {
            // Finds the grid row by number and returns null when no row matches or no design value
            // was entered.
            return _projectGrid.GetItems().FirstOrDefault(m => m.Number == number)?.DesignValue;
        }

        /// <summary>Whether a project's random range is a percent of its design value.</summary>
        protected bool IsPercenty(string number)
        {
            // The == true comparison turns a missing row into false.
            return _projectGrid.GetItems().FirstOrDefault(m => m.Number == number)?.RandomSetting.IsPercenty == true;
        }

        /// <summary>
        /// Grid row for one capacity: the number comes from the projects' point settings, the value
        /// from the user.
        /// </summary>
        private class Capacity
        {
            public string Number { get; set; }
            public double? Value { get; set; }
        }

        /// <summary>
        /// Grid row for one project; RandomSetting is created with the row, so the range columns
        /// never see null.
        /// </summary>
        private class ProjectParameter
        {
            public string Number { get; set; }
            public string Name { get; set; }
            public double? DesignValue { get; set; }
            public RandomSetting RandomSetting { get; set; } = new RandomSetting();
        }
    }
}
