using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// A grid of setting items, one row per item, each column showing one member as text (or a tick).
    /// A row keeps its item, so members without a column survive an edit; a new row starts from a
    /// new item.
    /// </summary>
    internal class SettingGrid<T> : DataGridView where T : class
    {
        private readonly List<Func<T, object>> _getters = new List<Func<T, object>>();
        private readonly List<Action<T, object>> _setters = new List<Action<T, object>>();
        private readonly Func<T> _create;

        public SettingGrid(Func<T> create)
        {
            _create = create;
            AllowUserToAddRows = true;
            RowHeadersWidth = 24;
        }

        public void AddColumn(string header, Func<T, string> get, Action<T, string> set)
        {
            Columns.Add(new DataGridViewTextBoxColumn { HeaderText = header });
            _getters.Add(m => get(m));
            _setters.Add((m, v) => set(m, (v as string)?.Trim()));
        }

        public void AddCheckColumn(string header, Func<T, bool> get, Action<T, bool> set)
        {
            Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = header });
            _getters.Add(m => get(m));
            _setters.Add((m, v) => set(m, v is bool b && b));
        }

        public void SetItems(IEnumerable<T> items)
        {
            Rows.Clear();
            foreach (var item in items ?? new T[0])
            {
                var row = Rows[Rows.Add()];
                row.Tag = item;
                for (int i = 0; i < _getters.Count; i++)
                {
                    row.Cells[i].Value = _getters[i](item);
                }
            }
            AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        /// <summary>The edited items in row order; a setter's BizException (bad text) passes on.</summary>
        public List<T> GetItems()
        {
            EndEdit();
            var items = new List<T>();
            foreach (DataGridViewRow row in Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }
                items.Add(GetItem(row));
            }
            return items;
        }

        /// <summary>The item of the current row (its edits applied), or null on the new row.</summary>
        public T GetCurrentItem()
        {
            return CurrentRow == null || CurrentRow.IsNewRow ? null : GetItem(CurrentRow);
        }

        /// <summary>Puts text into the current cell (a position picked on the sheet).</summary>
        public void SetCurrentCellText(string text)
        {
            if (CurrentCell != null && !CurrentCell.OwningRow.IsNewRow && !(CurrentCell is DataGridViewCheckBoxCell))
            {
                CurrentCell.Value = text;
            }
        }

        private T GetItem(DataGridViewRow row)
        {
            var item = row.Tag as T ?? _create();
            for (int i = 0; i < _setters.Count; i++)
            {
                _setters[i](item, row.Cells[i].Value);
            }
            row.Tag = item;
            return item;
        }
    }
}
