/*
 * Parameter design window for a highway report sheet. LoadSetting shows the projects stored in the
 * sheet's report setting. Fill turns the entered capacities and ranges into point values through
 * BuildValues and sends them in one HandleBaoGaoDangCommand. For the appendix pages it builds a
 * separate template from the record template bytes supplied by the caller. The command is given
 * that template and the caller's fill action so it can make and fill extra pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AxCELL50LibU;
using BraroRia.Commands.GongLus;
using BraroRia.GongLus;
using BraroRia.GongLus.UserDatas;
using BraroRia.Links;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 报告单参数设计: fills the projects of a highway report sheet (its GongLuBaoGaoDangSettingForm
    /// setting) with measured values (HandleBaoGaoDangCommand). The appendix pages are made from the
    /// sheets of the record's template that follow its main pages, and filled by the fill action.
    /// </summary>
    public class GongLuBaoGaoDangParameterDesignForm : GongLuParameterDesignFormBase
    {
        private readonly XFunc<byte[]> _getMbCellDataFunc;
        private readonly Action<AxCell> _fillInfoAction;

        public GongLuBaoGaoDangParameterDesignForm(ICommandSender commandSender, XFunc<byte[]> getMbCellDataFunc, Action<AxCell> fillInfoAction)
            : base("报告单参数设计", commandSender)
        {
            _getMbCellDataFunc = getMbCellDataFunc;
            _fillInfoAction = fillInfoAction;
        }

        protected override void LoadSetting()
        {
            // The false argument lets an empty sheet just clear the grids; Fill passes true and
            // treats a null result as an error.
            var projects = GongLuUtils.GetBaoGaoDang(Cell, false)?.Projects ?? new List<BaoGaoDangProject>();
            SetProjects(projects.Select(m => (m.Number, m.Name, m.CapacityAmountSettings)).ToList());
        }

        protected override void Fill()
        {
            var projects = GongLuUtils.GetBaoGaoDang(Cell, true)?.Projects ?? throw new BizException("报告单项设置为空");
            var values = BuildValues(projects, null);
            var mbCell = CellUtils.GetCell(_getMbCellDataFunc());
            // the appendix template: the template's sheet after the main pages, with that sheet's links only
            int mainSheetCount = projects.Max(m => m.Position.Sheet) + 1;
            // The main pages run from sheet 0 to the highest sheet any project sits on, e.g.
            // projects on sheets 0 and 1 give 2, so template sheet 2 supplies the appendix.
            var subPageCell = CellUtils.GetCell(CellUtils.GetContent(mbCell));
            LinkUtils.GetCellLinkModels(subPageCell).ForEach(m => LinkUtils.DeleteCellLinkModel(subPageCell, m.Position));
            LinkUtils.CopySheetVar(mbCell, mainSheetCount, subPageCell, 0);
            subPageCell.DeleteSheet(0, mainSheetCount);
            // Both cell copies are released in finally, so they are freed even when the command
            // throws; mbCell is also handed out through GetMbCellFunc, so it must stay alive until
            // Send returns.
            try
            {
                // Each project's design value from the grid is set on the project and repeated on
                // every value cell; the user data starts with an empty project list.
                _commandSender.Send(new HandleBaoGaoDangCommand
                {
                    Cell = Cell,
                    ProjectDatas = values.Select(m => new HandleBaoGaoDangCommand.ProjectDataModel
                    {
                        Number = m.Key,
                        DesignValue = GetDesignValue(m.Key),
                        ValueCells = m.Value.Select(v => new HandleBaoGaoDangCommand.ValueCellModel { Value = v.Value, DesignValue = GetDesignValue(m.Key), OverProof = v.OverProof }).ToList()
                    }).ToList(),
                    UserData = new BaoGaoDangUserData { ProjectDatas = new List<BaoGaoDangUserData.ProjectDataModel>() },
                    SubPageCellTemplate = CellUtils.GetContent(subPageCell),
                    GetMbCellFunc = () => mbCell,
                    SubPageFillInfoAction = _fillInfoAction
                });
            }
            finally
            {
                CellUtils.Release(subPageCell);
                CellUtils.Release(mbCell);
            }
        }
    }
}
