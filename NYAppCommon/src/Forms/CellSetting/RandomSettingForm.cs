/*
 * Keeps one SinglePingDing formula per evaluation area, attached to the area's top-left cell.
 * LoadSetting shows the selection and, if that first cell already carries such a formula, its
 * stored bounds and options. Save rebuilds the model from the boxes for the current selection and
 * replaces any earlier SinglePingDing on that cell. Delete removes it. Other formulas on the cell
 * are always kept.
 */
using System.Windows.Forms;
using BraroRia.Formulas;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 随机设置: the evaluation range (SinglePingDing formula) of the selected area, kept on the link of
    /// the area's first cell, where random filling (FillRandomCommand) finds it.
    /// </summary>
    public class RandomSettingForm : CellSettingFormBase
    {
        private readonly Label _areaLabel;
        private readonly TextBox _minTextBox;
        private readonly TextBox _maxTextBox;
        private readonly CheckBox _limitedMinCheckBox;
        private readonly CheckBox _limitedMaxCheckBox;
        private readonly TextBox _multipleTextBox;

        public RandomSettingForm() : base("随机设置", 300, 230)
        {
            _areaLabel = AddRow("评定区域", new Label { AutoSize = true });
            _minTextBox = AddRow("下限", new TextBox());
            _maxTextBox = AddRow("上限", new TextBox());
            _limitedMinCheckBox = AddRow("", new CheckBox { Text = "不低于下限", AutoSize = true });
            _limitedMaxCheckBox = AddRow("", new CheckBox { Text = "不超过上限", AutoSize = true });
            // This is the default over-limit multiple. Save rejects values below 1.
            _multipleTextBox = AddRow("超限倍数", new TextBox { Text = "1.5" });
            AddButton("读取选区", LoadSetting);
            AddButton("设置", Save);
            AddButton("删除", Delete);
        }

        protected override void LoadSetting()
        {
            var area = CellUtils.GetSelectedArea(Cell);
            _areaLabel.Text = FormatArea(area);
            // The model is found through the selection's first cell only. A formula stored for a
            // larger or smaller area starting at that cell is therefore still found.
            var model = FindModel(area);
            if (model != null)
            {
                // Shows the stored model's own bounds, which differ from the selection when the
                // setting starting here was saved for another area size.
                _areaLabel.Text = $"{model.StartCol},{model.StartRow},{model.EndCol},{model.EndRow},{model.Sheet}";
                _minTextBox.Text = model.AllowMinValue.ToString();
                _maxTextBox.Text = model.AllowMaxValue.ToString();
                _limitedMinCheckBox.Checked = model.LimitedMinValue;
                _limitedMaxCheckBox.Checked = model.LimitedMaxValue;
                _multipleTextBox.Text = model.OverweightMultiples.ToString();
            }
        }

        private static CellPosition GetStart(CellArea area)
        {
            return new CellPosition { Col = area.StartCol, Row = area.StartRow, Sheet = area.Sheet };
        }

        private SinglePingDingModel FindModel(CellArea area)
        {
            // Returns the first SinglePingDing formula on the cell. Save leaves at most one there.
            foreach (var formula in GetFormulas(GetStart(area)))
            {
                if (Analyzer.AnalyzeModel(formula) is SinglePingDingModel model)
                {
                    return model;
                }
            }
            return null;
        }

        private void Save()
        {
            var area = CellUtils.GetSelectedArea(Cell);
            var model = new SinglePingDingModel
            {
                StartCol = area.StartCol,
                StartRow = area.StartRow,
                EndCol = area.EndCol,
                EndRow = area.EndRow,
                Sheet = area.Sheet,
                AllowMinValue = ParseDouble(_minTextBox, "下限"),
                AllowMaxValue = ParseDouble(_maxTextBox, "上限"),
                OverweightMultiples = ParseDouble(_multipleTextBox, "超限倍数"),
                LimitedMinValue = _limitedMinCheckBox.Checked,
                LimitedMaxValue = _limitedMaxCheckBox.Checked
            };
            // The check runs after parsing but before any formula is touched, so a rejected
            // multiple leaves the cell unchanged. For example, 0.8 is refused, while 1 and 1.5 are
            // accepted.
            if (model.OverweightMultiples < 1)
            {
                throw new BizException("超限倍数不能小于1");
            }
            var formulas = GetFormulas(GetStart(area));
            // Removing existing SinglePingDing formulas first keeps one per cell, so FindModel
            // reads the latest setting.
            formulas.RemoveAll(m => Analyzer.AnalyzeModel(m) is SinglePingDingModel);
            formulas.Add(model.SerializeFormula());
            SetFormulas(GetStart(area), formulas);
            // Resets the label to the selection, replacing any stored bounds that LoadSetting
            // displayed.
            _areaLabel.Text = FormatArea(area);
        }

        private void Delete()
        {
            var area = CellUtils.GetSelectedArea(Cell);
            var formulas = GetFormulas(GetStart(area));
            formulas.RemoveAll(m => Analyzer.AnalyzeModel(m) is SinglePingDingModel);
            // Only SinglePingDing formulas were removed, so the cell's other formulas are written
            // back as they were.
            SetFormulas(GetStart(area), formulas);
        }
    }
}
