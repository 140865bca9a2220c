/*
 * A small dialog that expands a start and end axis number into names, one per line, and passes the
 * text to the caller's return action together with the form. GetAxisNames expands the range
 * numerically or letter by letter. OkButton_Click optionally pairs neighbouring names and wraps
 * each line with the prefix and suffix. The form does not close itself; what happens after
 * generating is left to the return action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using NY.Common.Delegates;

namespace NYAppCommon.Forms.Common
{
    /// <summary>
    /// 批量生成轴线: builds axis names from a start and an end (numbers, or single letters, where I, O
    /// and Z are never axis names), one per line, optionally as neighbour pairs ("1-2", "2-3"), with a
    /// prefix and suffix, and hands the text to the return action.
    /// </summary>
    public class AxisesBuilderForm : Form
    {
        /// <summary>
        /// Called with this form and the generated text. When it is null, generating has no effect
        /// beyond building the text.
        /// </summary>
        private readonly XAction<Form, string> _returnAction;
        private readonly TextBox _startTextBox = new TextBox { Text = "1", Width = 80 };
        private readonly TextBox _endTextBox = new TextBox { Text = "10", Width = 80 };
        private readonly TextBox _prefixTextBox = new TextBox { Width = 80 };
        private readonly TextBox _suffixTextBox = new TextBox { Text = "轴", Width = 80 };
        private readonly CheckBox _pairCheckBox = new CheckBox { Text = "相邻轴组合（如 1-2）", AutoSize = true };

        public AxisesBuilderForm(XAction<Form, string> returnAction)
        {
            _returnAction = returnAction;

            Text = "批量生成轴线";
            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(260, 200);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            AddRow(table, "起始轴号", _startTextBox);
            AddRow(table, "结束轴号", _endTextBox);
            AddRow(table, "前缀", _prefixTextBox);
            AddRow(table, "后缀", _suffixTextBox);
            table.Controls.Add(_pairCheckBox);
            table.SetColumnSpan(_pairCheckBox, 2);
            var okButton = new Button { Text = "生成" };
            okButton.Click += OkButton_Click;
            table.Controls.Add(okButton);
            Controls.Add(table);
            AcceptButton = okButton;
        }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            var names = GetAxisNames(_startTextBox.Text.Trim(), _endTextBox.Text.Trim());
            if (names == null)
            {
                MessageBox.Show(this, "起始和结束轴号须同为数字或同为单个字母");
                return;
            }
            var text = new StringBuilder();
            // Pairing gives one line fewer than there are names, so 1 to 4 yields 1-2, 2-3 and
            // 3-4. A single name with pairing on yields no lines.
            int count = _pairCheckBox.Checked ? names.Count - 1 : names.Count;
            for (int i = 0; i < count; i++)
            {
                // With an empty prefix and the suffix 轴, the names 1 and 2 paired give the line
                // "1-2轴".
                string name = _pairCheckBox.Checked ? names[i] + "-" + names[i + 1] : names[i];
                text.AppendLine(_prefixTextBox.Text + name + _suffixTextBox.Text);
            }
            _returnAction?.Invoke(this, text.ToString());
        }

        /// <summary>
        /// The names from start to end (either direction), or null when they are not both numbers or
        /// both single letters.
        /// </summary>
        private static List<string> GetAxisNames(string start, string end)
        {
            var names = new List<string>();
            if (int.TryParse(start, out int from) && int.TryParse(end, out int to))
            {
                // The step follows the direction, so 3 to 1 yields 3, 2, 1, and equal start and
                // end yield one name.
                int step = from <= to ? 1 : -1;
                // The loop stops one step past the end, so the end value itself is included.
                for (int i = from; i != to + step; i += step)
                {
                    names.Add(i.ToString());
                }
                return names;
            }
            // Both letters must share case, so a to C returns null.
            if (start.Length == 1 && end.Length == 1 && char.IsLetter(start[0]) && char.IsLetter(end[0])
                && char.IsUpper(start[0]) == char.IsUpper(end[0]))
            {
                int step = start[0] <= end[0] ? 1 : -1;
                for (char c = start[0]; c != end[0] + step; c = (char)(c + step))
                {
                    // I, O and Z are skipped in either case. A to K gives A B C D E F G H J K, and
                    // a range made only of skipped letters gives an empty list.
                    if ("IOZioz".IndexOf(c) < 0)
                    {
                        names.Add(c.ToString());
                    }
                }
                return names;
            }
            return null;
        }
    }
}
