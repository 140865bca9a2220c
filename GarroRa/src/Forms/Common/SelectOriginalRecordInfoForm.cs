/*
 * Gathers the settings for generating an original record: a non-folder table from the list, the
 * axes for each part of the inspection lot, and the random, split, output mode and date options.
 * Axes are typed into the part grid, and the axes manage form can append its returned axes to the
 * current row. On OK, Submit loads the chosen table's content through GetCellFunc, splits each
 * row's axes text into an array, stores everything in ReturnResult and closes with OK. Any failure
 * keeps the dialog open.
 */
using BraroRia.Models;
using GarroRa.Models;
using NY.Common.Delegates;
using NY.Common.Logging;
using NYAppCommon.Forms.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 生成原始记录（补充填报信息）：选择原始记录表，为检验批的每个部位填写轴线（可从轴线管理中取），
    /// 并设置随机数、编号单元格拆分、同一项目输出方式和填写日期。
    /// </summary>
    public class SelectOriginalRecordInfoForm : Form
    {
        /// <summary>
        /// Filled only by a successful Submit, so ReturnResult stays null after Cancel.
        /// </summary>
        public class ResultModel
        {
            public string TableName { get; set; }
            public byte[] CellContent { get; set; }
            /// <summary>部位 -> 轴线</summary>
            public Dictionary<string, string[]> CapacityAndPartNames { get; set; }
            public bool Random { get; set; }
            public bool NumberCellSplited { get; set; }
            public YuanSameProjectOutputMode SameProjectOutputMode { get; set; }
            public DateTime? FillDateTime { get; set; }
        }

        /// <summary>
        /// Both ASCII and full-width commas and semicolons, the enumeration comma and line breaks
        /// all separate axes, so pasted multi-line text also splits.
        /// </summary>
        private static readonly char[] AxisSeparators = { '、', ',', '，', ';', '；', '\r', '\n' };
        private readonly ILog _log;
        private readonly List<SelectTableModel> _tables;
        private readonly XFunc<AxisesManageForm> _createAxesManageForm;
        private readonly ListBox _tableListBox = new ListBox { Left = 12, Top = 32, Width = 220, Height = 330, IntegralHeight = false, DisplayMember = nameof(SelectTableModel.Title) };
        private readonly DataGridView _partGrid = new DataGridView
        {
            Left = 244, Top = 32, Width = 364, Height = 200,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        private readonly CheckBox _randomCheckBox = new CheckBox { Text = "生成随机数据", Left = 244, Top = 276, AutoSize = true };
        private readonly CheckBox _splitCheckBox = new CheckBox { Text = "编号单元格拆分", Left = 400, Top = 276, AutoSize = true };
        private readonly ComboBox _outputModeComboBox = new ComboBox { Left = 364, Top = 304, Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox _dateCheckBox = new CheckBox { Text = "填写日期：", Left = 244, Top = 336, AutoSize = true };
        private readonly DateTimePicker _datePicker = new DateTimePicker { Left = 364, Top = 334, Width = 160, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd" };

        /// <param name="logFactory"></param>
        /// <param name="tables">可选的原始记录表</param>
        /// <param name="capacityTypes">检验批的部位</param>
        /// <param name="autoFillRandom">是否生成随机数据（设置中的默认值）</param>
        /// <param name="numberCellSplited">编号单元格是否拆分（上次的选择）</param>
        /// <param name="sameProjectOutputMode">同一项目输出方式（上次的选择）</param>
        /// <param name="baoYanDate">报验日期，作为填写日期的默认值</param>
        /// <param name="originalRecordTable">上次选择的原始记录表</param>
        /// <param name="createAxesManageForm">打开轴线管理</param>
        public SelectOriginalRecordInfoForm(ILogFactory logFactory, List<SelectTableModel> tables, string[] capacityTypes, bool autoFillRandom,
            bool numberCellSplited, YuanSameProjectOutputMode sameProjectOutputMode, DateTime? baoYanDate, string originalRecordTable,
            XFunc<AxisesManageForm> createAxesManageForm)
        {
            _log = logFactory.Create<SelectOriginalRecordInfoForm>();
            // Folders are dropped, so every list item is a selectable table.
            _tables = (tables ?? new List<SelectTableModel>()).FindAll(m => !m.IsFolder);
            _createAxesManageForm = createAxesManageForm;
            Text = "补充填报信息";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(620, 412);
            var axesButton = new Button { Text = "轴线管理", Left = 244, Top = 240, Width = 90 };
            var okButton = new Button { Text = "确定", Left = 452, Top = 374, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 533, Top = 374, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "原始记录表：", Left = 12, Top = 10, Width = 220 }, _tableListBox,
                new Label { Text = "部位的轴线（多个用“、”分隔）：", Left = 244, Top = 10, Width = 364 }, _partGrid, axesButton,
                _randomCheckBox, _splitCheckBox, new Label { Text = "同一项目输出：", Left = 244, Top = 307, Width = 118 }, _outputModeComboBox,
                _dateCheckBox, _datePicker, okButton, cancelButton
            });
            CancelButton = cancelButton;

            _tableListBox.Items.AddRange(_tables.ToArray());
            // Reselects the previously used table by title. An unknown title selects the first
            // table, and an empty list sets -1 so that Submit reports no table chosen.
            _tableListBox.SelectedIndex = _tables.Count == 0 ? -1 : Math.Max(0, _tables.FindIndex(m => m.Title == originalRecordTable));
            _partGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "部位", ReadOnly = true, FillWeight = 35 });
            _partGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "轴线", FillWeight = 65 });
            // One row per part, each with an empty axes cell; a null part array gives an empty
            // grid.
            foreach (var capacityType in capacityTypes ?? new string[0])
            {
                _partGrid.Rows.Add(capacityType, string.Empty);
            }
            _randomCheckBox.Checked = autoFillRandom;
            _splitCheckBox.Checked = numberCellSplited;
            _outputModeComboBox.Items.AddRange(new object[] { "写入原始值", "写入同上", "合并单元格" });
            // The three items follow the order of the enum values, because the index is cast to
            // and from YuanSameProjectOutputMode. An enum value above 2 makes this assignment
            // throw.
            _outputModeComboBox.SelectedIndex = (int)sameProjectOutputMode;
            // The date box is ticked only when a report date is given; without one the picker
            // shows today, but no date is returned unless the user ticks the box.
            _dateCheckBox.Checked = baoYanDate.HasValue;
            _datePicker.Value = baoYanDate ?? DateTime.Today;

            axesButton.Click += (s, e) => ShowAxesManageForm();
            okButton.Click += (s, e) => Submit();
        }

        public ResultModel ReturnResult { get; private set; }

        /// <summary>
        /// 轴线管理中“返回”的轴线加到当前部位
        /// </summary>
        private void ShowAxesManageForm()
        {
            // The row is captured once, so axes returned while the manage form is open go to the
            // part that was current when it opened.
            var row = _partGrid.CurrentRow;
            if (row == null)
            {
                MessageBox.Show(this, "请先选择部位", Text);
                return;
            }
            using (var form = _createAxesManageForm())
            {
                form.ReturnAxisesContentAction = content =>
                {
                    // Appends rather than replaces: a cell holding "A、B" and a returned "C,D"
                    // become "A、B、C、D", and duplicates are kept.
                    var items = new List<string>(SplitAxes(Convert.ToString(row.Cells[1].Value)));
                    items.AddRange(SplitAxes(content));
                    row.Cells[1].Value = string.Join("、", items);
                };
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        private static string[] SplitAxes(string text)
        {
            // Null text gives an empty array and empty pieces are removed, so "A、、B" splits into A
            // and B.
            return (text ?? string.Empty).Split(AxisSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private void Submit()
        {
            // Commits an unfinished cell edit so that typed axes are included.
            _partGrid.EndEdit();
            var table = _tableListBox.SelectedItem as SelectTableModel;
            if (table == null)
            {
                MessageBox.Show(this, "请选择原始记录表", Text);
                return;
            }
            byte[] content;
            try
            {
                // The table content is read only now, on OK. A thrown error is logged and shown,
                // and the dialog stays open for another choice.
                content = table.GetCellFunc();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                MessageBox.Show(this, "读取原始记录表失败：" + ex.Message, Text);
                return;
            }
            if (content == null)
            {
                MessageBox.Show(this, "原始记录表的内容找不到", Text);
                return;
            }
            var capacityAndPartNames = new Dictionary<string, string[]>();
            foreach (DataGridViewRow row in _partGrid.Rows)
            {
                // Keyed by part name, so if two rows share a part name only the last row's axes
                // are kept.
                capacityAndPartNames[(string)row.Cells[0].Value] = SplitAxes(Convert.ToString(row.Cells[1].Value));
            }
            ReturnResult = new ResultModel
            {
                TableName = table.Title,
                CellContent = content,
                CapacityAndPartNames = capacityAndPartNames,
                Random = _randomCheckBox.Checked,
                NumberCellSplited = _splitCheckBox.Checked,
                SameProjectOutputMode = (YuanSameProjectOutputMode)_outputModeComboBox.SelectedIndex,
                FillDateTime = _dateCheckBox.Checked ? _datePicker.Value.Date : (DateTime?)null
            };
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
