/*
 * Manages the MultiplePingDing formulas on the current cell. Several may sit on one cell, each
 * with its own evaluation area and allowed range. Add appends one to the cell's formula list and
 * Clear removes all of them, and both then re-run LoadSetting. LoadSetting lists only this kind of
 * formula, so other formulas on the cell are kept but not shown.
 */
using System.Windows.Forms;
using BraroRia.Formulas;
using NY.Cell;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 高级随机设置 (多评定): a choice cell carries a MultiplePingDing formula (evaluation area and
    /// range); random filling generates the area by the range of the choice cell that is ticked.
    /// </summary>
    public class Random2SettingForm : CellSettingFormBase
    {
        private readonly TextBox _areaTextBox;
        private readonly TextBox _minTextBox;
        private readonly TextBox _maxTextBox;
        private readonly Label _positionLabel;
        private readonly ListBox _formulaListBox;

        public Random2SettingForm() : base("高级随机设置", 340, 300)
        {
            _areaTextBox = AddRow("评定区域", new TextBox { Width = 160 });
            _minTextBox = AddRow("下限", new TextBox());
            _maxTextBox = AddRow("上限", new TextBox());
            _positionLabel = AddRow("当前格", new Label { AutoSize = true });
            _formulaListBox = AddFill(new ListBox());
            AddButton("选区作评定区域", () => _areaTextBox.Text = FormatArea(CellUtils.GetSelectedArea(Cell)));
            AddButton("加到当前格", Add);
            AddButton("清除当前格", Clear);
            AddButton("刷新", LoadSetting);
        }

        protected override void LoadSetting()
        {
            // Uses the cell that is current at load time. After moving to another cell, 刷新 is
            // needed to update the list.
            var position = GetCurrentPosition();
            _positionLabel.Text = FormatPosition(position);
            _formulaListBox.Items.Clear();
            foreach (var formula in GetFormulas(position))
            {
                if (Analyzer.AnalyzeModel(formula) is MultiplePingDingModel)
                {
                    _formulaListBox.Items.Add(formula);
                }
            }
        }

        private void Add()
        {
            // When ParseArea gives null for the area box text, the selected area is used instead.
            var area = ParseArea(_areaTextBox.Text) ?? CellUtils.GetSelectedArea(Cell);
            var model = new MultiplePingDingModel
            {
                StartCol = area.StartCol,
                StartRow = area.StartRow,
                EndCol = area.EndCol,
                EndRow = area.EndRow,
                Sheet = area.Sheet,
                AllowMinValue = ParseDouble(_minTextBox, "下限"),
                AllowMaxValue = ParseDouble(_maxTextBox, "上限")
            };
            var position = GetCurrentPosition();
            var formulas = GetFormulas(position);
            // Appends rather than replaces, so adding twice leaves two formulas on the cell.
            formulas.Add(model.SerializeFormula());
            SetFormulas(position, formulas);
            LoadSetting();
        }

        private void Clear()
        {
            var position = GetCurrentPosition();
            var formulas = GetFormulas(position);
            // Only MultiplePingDing formulas are removed. Every other formula on the cell is
            // written back unchanged.
            formulas.RemoveAll(m => Analyzer.AnalyzeModel(m) is MultiplePingDingModel);
            SetFormulas(position, formulas);
            LoadSetting();
        }
    }
}
