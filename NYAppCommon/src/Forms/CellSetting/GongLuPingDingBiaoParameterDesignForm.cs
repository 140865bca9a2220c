/*
 * Parameter design window for a highway evaluation table. LoadSetting lists the table's projects,
 * which carry no name. Fill computes point values from the entered parameters and sends them,
 * grouped by project, in one HandlePingDingBiaoCommand.
 */
using System.Collections.Generic;
using System.Linq;
using BraroRia.Commands.GongLus;
using BraroRia.GongLus;
using NY.Common.Bus;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 评定表参数设计: fills the projects of a highway evaluation table (its GongLuPingDingBiaoSettingForm
    /// setting) with point values, their counts, averages and pass rates (HandlePingDingBiaoCommand).
    /// </summary>
    public class GongLuPingDingBiaoParameterDesignForm : GongLuParameterDesignFormBase
    {
        public GongLuPingDingBiaoParameterDesignForm(ICommandSender commandSender) : base("评定表参数设计", commandSender)
        {
        }

        protected override void LoadSetting()
        {
            var projects = GongLuUtils.GetPingDingBiao(Cell, false)?.Projects ?? new List<PingDingBiaoProject>();
            SetProjects(projects.Select(m => (m.Number, (string)null, m.CapacityAmountSettings)).ToList());
        }

        protected override void Fill()
        {
            var projects = GongLuUtils.GetPingDingBiao(Cell, true)?.Projects ?? throw new BizException("评定表项设置为空");
            // Only the evaluation table projects are passed, with a null report-sheet list, so the
            // points are computed from these settings alone.
            var values = BuildValues(null, projects);
            // Unlike the report sheet, each value cell keeps its own design value from
            // BuildValues, and the project's percent flag is read back from its grid row.
            _commandSender.Send(new HandlePingDingBiaoCommand
            {
                Cell = Cell,
                ProjectValues = values.Select(m => new HandlePingDingBiaoCommand.ProjectValuesModel
                {
                    Number = m.Key,
                    IsPercentyRandom = IsPercenty(m.Key),
                    ValueCells = m.Value.Select(v => new HandlePingDingBiaoCommand.ValueCellModel { Value = v.Value, DesignValue = v.DesignValue, OverProof = v.OverProof }).ToList()
                }).ToList()
            });
        }
    }
}
