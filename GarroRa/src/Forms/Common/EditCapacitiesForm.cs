/*
 * Builds a dialog that edits an inspection-lot capacity as one amount per part, with each unit
 * fixed by the part. It parses the current capacity text into per-part amounts and builds one row
 * per part, with a label, an amount box and a unit label. The rows are stacked 30 pixels apart,
 * and the dialog height follows the row count. On OK, Submit validates every non-blank box and
 * composes the new capacity text. If any box is invalid, the dialog stays open.
 */
using BraroRia.Utils;
using NY.Common.Models;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 检验批容量：按部位逐个填写数量（单位取自检验批设置），拼成容量单元格的文字，如“基础10m³ 墙体5m³”。
    /// </summary>
    public class EditCapacitiesForm : Form
    {
        /// <summary>
        /// Keeps the rows in the same order as partAndUnits, so the composed text follows that
        /// order.
        /// </summary>
        private readonly List<KeyValuePair<string, TextBox>> _amountBoxes = new List<KeyValuePair<string, TextBox>>();
        /// <summary>
        /// Submit uses this map to look up the unit for each part, so every row key must appear in
        /// it.
        /// </summary>
        private readonly Dictionary<string, string> _partAndUnits;

        /// <param name="partAndUnits">部位 -> 单位</param>
        /// <param name="capacity">单元格中现有的容量文字</param>
        public EditCapacitiesForm(Dictionary<string, string> partAndUnits, string capacity)
        {
            _partAndUnits = partAndUnits;
            Text = "检验批容量";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            // The result maps each part to its (amount, unit) pair; parts found in the text but
            // absent from partAndUnits get no row.
            var current = CommonUtils.AnayleCapacityAmountAndUnit(capacity);
            int top = 12;
            foreach (var part in partAndUnits)
            {
                XTuple<double, string> amount;
                // A part missing from the current text leaves amount null, and its box starts
                // empty.
                current.TryGetValue(part.Key, out amount);
                // Invariant formatting always writes a dot as the decimal mark, which matches how
                // Submit parses it.
                var box = new TextBox { Left = 150, Top = top, Width = 120, Text = amount == null ? string.Empty : amount.Item1.ToString(CultureInfo.InvariantCulture) };
                Controls.Add(new Label { Text = part.Key + "：", Left = 12, Top = top + 3, Width = 135, AutoEllipsis = true });
                Controls.Add(box);
                Controls.Add(new Label { Text = part.Value, Left = 276, Top = top + 3, Width = 60 });
                _amountBoxes.Add(new KeyValuePair<string, TextBox>(part.Key, box));
                top += 30;
            }
            var okButton = new Button { Text = "确定", Left = 180, Top = top + 8, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 261, Top = top + 8, Width = 75, DialogResult = DialogResult.Cancel };
            okButton.Click += (s, e) => Submit();
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // The height follows the last row: with two parts, the buttons sit at top 68 and the
            // client height is 68 plus the button height plus 12.
            ClientSize = new Size(348, okButton.Bottom + 12);
        }

        /// <summary>
        /// 确定后的容量文字；没有填写数量的部位不写入
        /// </summary>
        public string GetCapacityText { get; private set; }

        private void Submit()
        {
            var data = new Dictionary<string, XTuple<double, string>>();
            foreach (var item in _amountBoxes)
            {
                var text = item.Value.Text.Trim();
                // A blank box omits that part from the result instead of writing zero.
                if (text.Length == 0) continue;
                double amount;
                // NumberStyles.Float with the invariant culture accepts "10.5" and "1e2" but
                // rejects "10,5". Negative amounts are rejected too.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out amount) || amount < 0)
                {
                    MessageBox.Show(this, $"“{item.Key}”的数量不是有效的数字", Text);
                    item.Value.Focus();
                    // Returns with the dialog still open and focus on the bad box; nothing is
                    // stored.
                    return;
                }
                data.Add(item.Key, new XTuple<double, string>(amount, _partAndUnits[item.Key]));
            }
            // If every box is blank, the dictionary is empty; a null from
            // ComposeCapacityAmountAndUnit is stored as an empty string.
            GetCapacityText = CommonUtils.ComposeCapacityAmountAndUnit(data) ?? string.Empty;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
