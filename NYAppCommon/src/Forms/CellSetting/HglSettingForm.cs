/*
 * Assigns the cell variables that mark where the statistics of one evaluation area are written,
 * plus the sheet-wide average pass-rate cell. The areas offered come from the SinglePingDing
 * formulas found on the sheet's links, so an area must be set in the random setting first. Each
 * button takes the current cell, removes whatever variable it held and moves the chosen name onto
 * it. ShowArea then re-reads every named cell, so the labels always reflect the sheet rather than
 * form state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraroRia.Formulas;
using BraroRia.Links;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 合格率设置: names the cells where the statistics of an evaluation area are written (checked
    /// points, passed points, pass rate; cell variables named by SinglePingDingModel) and the cell
    /// of the average pass rate of the sheet ("平均合格率[]").
    /// </summary>
    public class HglSettingForm : CellSettingFormBase
    {
        /// <summary>
        /// This is the fixed name for the sheet's single average pass-rate cell. Unlike the
        /// per-area names, it is not derived from an evaluation area.
        /// </summary>
        private const string AveragePassRateVarName = "平均合格率[]";

        private readonly ComboBox _areaComboBox;
        private readonly Label _positionLabel;
        private readonly Label _checkNumberLabel;
        private readonly Label _passNumberLabel;
        private readonly Label _passRateLabel;
        private readonly Label _averageLabel;

        public HglSettingForm() : base("合格率设置", 360, 260)
        {
            _areaComboBox = AddRow("评定区域", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 });
            _positionLabel = AddRow("当前格", new Label { AutoSize = true });
            _checkNumberLabel = AddRow("应测点数格", new Label { AutoSize = true });
            _passNumberLabel = AddRow("合格点数格", new Label { AutoSize = true });
            _passRateLabel = AddRow("合格率格", new Label { AutoSize = true });
            _averageLabel = AddRow("平均合格率格", new Label { AutoSize = true });
            _areaComboBox.SelectedIndexChanged += (s, e) => ShowArea();
            AddButton("设为应测点数", () => Define(SinglePingDingModel.GetCheckNumberVarName(GetArea())));
            AddButton("设为合格点数", () => Define(SinglePingDingModel.GetPassNumberVarName(GetArea())));
            AddButton("设为合格率", () => Define(SinglePingDingModel.GetPassRateVarName(GetArea())));
            AddButton("设为平均合格率", () => Define(AveragePassRateVarName));
            AddButton("清除当前格", ClearCurrent);
        }

        protected override void LoadSetting()
        {
            var areas = new List<string>();
            // Every link's formulas are scanned. Only those that analyse to a SinglePingDingModel
            // add an area, formatted the same way GetArea parses it back.
            foreach (var link in LinkUtils.GetCellLinkModels(Cell))
            {
                // A link without formulas is treated as an empty list.
                foreach (var formula in link.Formula ?? new List<string>())
                {
                    if (Analyzer.AnalyzeModel(formula) is SinglePingDingModel model)
                    {
                        areas.Add(FormatArea(new CellArea { StartCol = model.StartCol, StartRow = model.StartRow, EndCol = model.EndCol, EndRow = model.EndRow, Sheet = model.Sheet }));
                    }
                }
            }
            // The selection is remembered before the list is rebuilt, so a reload keeps the same
            // area while it still exists. Otherwise the first area is chosen. With no areas
            // nothing is selected, and the per-area labels stay blank.
            var selected = _areaComboBox.SelectedItem;
            _areaComboBox.Items.Clear();
            _areaComboBox.Items.AddRange(areas.ToArray());
            if (selected != null && areas.Contains((string)selected))
            {
                _areaComboBox.SelectedItem = selected;
            }
            else if (areas.Count > 0)
            {
                _areaComboBox.SelectedIndex = 0;
            }
            ShowArea();
        }

        private CellArea GetArea()
        {
            if (_areaComboBox.SelectedItem == null)
            {
                // Blocks the area-specific buttons when no area exists, since their variable names
                // are derived from the area.
                throw new BizException("请先在随机设置中设置评定区域");
            }
            return ParseArea((string)_areaComboBox.SelectedItem);
        }

        private void ShowArea()
        {
            _positionLabel.Text = FormatPosition(GetCurrentPosition());
            // The average cell is shown even when no area is selected.
            _averageLabel.Text = FormatPosition(CellUtils.GetCellPositionByCellVar(Cell, AveragePassRateVarName));
            var area = _areaComboBox.SelectedItem == null ? null : ParseArea((string)_areaComboBox.SelectedItem);
            _checkNumberLabel.Text = area == null ? "" : FormatPosition(CellUtils.GetCellPositionByCellVar(Cell, SinglePingDingModel.GetCheckNumberVarName(area)));
            _passNumberLabel.Text = area == null ? "" : FormatPosition(CellUtils.GetCellPositionByCellVar(Cell, SinglePingDingModel.GetPassNumberVarName(area)));
            _passRateLabel.Text = area == null ? "" : FormatPosition(CellUtils.GetCellPositionByCellVar(Cell, SinglePingDingModel.GetPassRateVarName(area)));
        }

        /// <summary>One cell holds one variable: the current cell's old name goes first.</summary>
        private void Define(string varName)
        {
            // The position is read before clearing, so the new name lands on the same cell.
            var position = GetCurrentPosition();
            ClearCurrent();
            // Deleting the name first moves it: any other cell holding this variable loses it,
            // leaving only the current cell with it.
            CellUtils.DeleteVar(Cell, varName);
            CellUtils.DefineCellVar(Cell, varName, position);
            ShowArea();
        }

        private void ClearCurrent()
        {
            var position = GetCurrentPosition();
            // Looks up the variable held by the current cell. An empty result means there is
            // nothing to delete, and only the labels are refreshed.
            var name = Cell.FindCellVar(position.Col, position.Row, position.Sheet);
            if (!string.IsNullOrEmpty(name))
            {
                CellUtils.DeleteVar(Cell, name);
            }
            ShowArea();
        }
    }
}
