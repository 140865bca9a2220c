/*
 * Edits one date per table and chooses which kinds of target the dates are written to. Rows are
 * built from the items in order, and the two buttons copy the picker's date into all rows or the
 * selected rows. Submit pairs grid row i with item i, parses each date and returns new items in
 * Result. Every row needs a valid date and at least one target box must stay ticked; otherwise the
 * dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 设置日期：为每一张表格设一个日期（可一键全部设为同一天），并选择写入表格、报验单、原始记录中的哪几种。
    /// </summary>
    public class SetDateForm : Form
    {
        public class ItemModel
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public DateTime? Date { get; set; }
        }

        public class ResultModel
        {
            public List<ItemModel> Dates { get; set; }
            /// <summary>写入表格</summary>
            public bool Primary { get; set; }
            /// <summary>写入报验单</summary>
            public bool BaoYan { get; set; }
            /// <summary>写入原始记录</summary>
            public bool YuanShi { get; set; }
        }

        private const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Kept so that Submit can copy each item's Id and Name; the dates go out in new ItemModel
        /// objects, and the caller's items are not changed.
        /// </summary>
        private readonly List<ItemModel> _items;
        private readonly DataGridView _grid = new DataGridView
        {
            Left = 12, Top = 44, Width = 456, Height = 260,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        private readonly DateTimePicker _datePicker = new DateTimePicker { Left = 12, Top = 12, Width = 140, Format = DateTimePickerFormat.Custom, CustomFormat = DateFormat };
        /// <summary>
        /// All three targets start ticked.
        /// </summary>
        private readonly CheckBox _primaryCheckBox = new CheckBox { Text = "表格", Left = 12, Top = 314, AutoSize = true, Checked = true };
        private readonly CheckBox _baoYanCheckBox = new CheckBox { Text = "报验单", Left = 90, Top = 314, AutoSize = true, Checked = true };
        private readonly CheckBox _yuanShiCheckBox = new CheckBox { Text = "原始记录", Left = 180, Top = 314, AutoSize = true, Checked = true };

        public SetDateForm(List<ItemModel> items)
        {
            _items = items;
            Text = "设置日期";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 384);

            var applyAllButton = new Button { Text = "全部设为此日期", Left = 160, Top = 11, Width = 120 };
            var applySelectedButton = new Button { Text = "选中行设为此日期", Left = 286, Top = 11, Width = 130 };
            var okButton = new Button { Text = "确定", Left = 312, Top = 346, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 393, Top = 346, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _datePicker, applyAllButton, applySelectedButton, _grid, _primaryCheckBox, _baoYanCheckBox, _yuanShiCheckBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "表格", ReadOnly = true, FillWeight = 70 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "日期", FillWeight = 30 });
            // items must not be null. A missing date shows as an empty cell, which Submit rejects
            // until it is filled.
            foreach (var item in items)
            {
                _grid.Rows.Add(item.Name, item.Date?.ToString(DateFormat));
            }

            applyAllButton.Click += (s, e) =>
            {
                // Writes the text in the grid's own date format, which Submit parses back.
                foreach (DataGridViewRow row in _grid.Rows) row.Cells[1].Value = _datePicker.Value.ToString(DateFormat);
            };
            applySelectedButton.Click += (s, e) =>
            {
                // Any selected cell, even in the read-only name column, marks its row; several
                // selected cells in one row just set that row again.
                foreach (DataGridViewCell cell in _grid.SelectedCells) _grid.Rows[cell.RowIndex].Cells[1].Value = _datePicker.Value.ToString(DateFormat);
            };
            okButton.Click += (s, e) => Submit();
        }

        /// <summary>
        /// 确定后的日期和写入范围
        /// </summary>
        public ResultModel Result { get; private set; }

        private void Submit()
        {
            // Commits an edit in progress so that a typed date is checked.
            _grid.EndEdit();
            if (!_primaryCheckBox.Checked && !_baoYanCheckBox.Checked && !_yuanShiCheckBox.Checked)
            {
                MessageBox.Show(this, "请选择要设置日期的表格类型", Text);
                return;
            }
            var dates = new List<ItemModel>();
            for (int i = 0; i < _items.Count; i++)
            {
                var text = Convert.ToString(_grid.Rows[i].Cells[1].Value)?.Trim();
                DateTime date;
                // Parsing uses the current culture, so other local spellings of a date are
                // accepted as well; empty or invalid text stops the loop at that row.
                if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                {
                    MessageBox.Show(this, $"请为“{_items[i].Name}”填写正确的日期", Text);
                    // Moves the current cell to the bad row so the user can correct it right away.
                    _grid.CurrentCell = _grid.Rows[i].Cells[1];
                    return;
                }
                // The time of day is dropped from each parsed date.
                dates.Add(new ItemModel { Id = _items[i].Id, Name = _items[i].Name, Date = date.Date });
            }
            Result = new ResultModel
            {
                Dates = dates,
                Primary = _primaryCheckBox.Checked,
                BaoYan = _baoYanCheckBox.Checked,
                YuanShi = _yuanShiCheckBox.Checked
            };
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
