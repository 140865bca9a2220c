/*
 * Shows a list of strings that the user reorders with up and down buttons, and reports the result
 * as original indexes. Each list box entry is an Item that remembers its starting position and
 * displays its text. After OK the caller reads ReturnIndexes and applies that permutation to its
 * own list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 顺序调整：把列表中的项上移、下移，确定后返回新顺序（原列表中的下标）。
    /// </summary>
    public class SortDialog : Form
    {
        private readonly List<string> _items;
        private readonly ListBox _listBox = new ListBox { Left = 12, Top = 12, Width = 300, Height = 320, IntegralHeight = false };

        public SortDialog(string title, List<string> items)
        {
            _items = items;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(410, 344);

            var upButton = new Button { Text = "上移", Left = 322, Top = 12, Width = 75 };
            var downButton = new Button { Text = "下移", Left = 322, Top = 44, Width = 75 };
            var okButton = new Button { Text = "确定", Left = 322, Top = 276, Width = 75, DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "取消", Left = 322, Top = 308, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _listBox, upButton, downButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            for (var i = 0; i < items.Count; i++)
            {
                // Index is the position in the caller's list, and it travels with the entry
                // through every move.
                _listBox.Items.Add(new Item { Index = i, Text = items[i] });
            }
            if (_listBox.Items.Count > 0)
            {
                _listBox.SelectedIndex = 0;
            }
            upButton.Click += (s, e) => Move(-1);
            downButton.Click += (s, e) => Move(1);
        }

        /// <summary>
        /// 调整后的顺序：每一项在原列表中的下标
        /// </summary>
        public List<int> ReturnIndexes
        {
            // Reads the current list box order. Example: items A, B, C with C moved up once now
            // read A, C, B, so the result is [0, 2, 1].
            get
            {
                var indexes = new List<int>();
                foreach (Item item in _listBox.Items)
                {
                    indexes.Add(item.Index);
                }
                return indexes;
            }
        }

        /// <summary>
        /// 把选中项移动 offset 个位置（-1 上移，1 下移）
        /// </summary>
        public void Move(int offset)
        {
            var index = _listBox.SelectedIndex;
            var target = index + offset;
            // Nothing moves when there is no selection or the target would fall outside the list.
            // Up on the first item and down on the last therefore do nothing.
            if (index < 0 || target < 0 || target >= _listBox.Items.Count)
            {
                return;
            }
            var item = _listBox.Items[index];
            _listBox.Items.RemoveAt(index);
            _listBox.Items.Insert(target, item);
            // Reselecting the moved entry lets repeated clicks keep moving the same item.
            _listBox.SelectedIndex = target;
        }

        public void Select(int index)
        {
            // A value of -1 clears the selection. Other values outside the list make ListBox
            // throw.
            _listBox.SelectedIndex = index;
        }

        private class Item
        {
            public int Index { get; set; }
            public string Text { get; set; }
            public override string ToString() => Text;
        }
    }
}
