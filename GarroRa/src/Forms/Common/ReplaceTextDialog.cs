/*
 * Collects a find text and a replacement text for table contents, offering earlier entries as
 * combo box items. Callers can prefill both through FindText and ReplaceText and read them back
 * after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 替换表格内容：查找的文字和替换成的文字，下拉中是以前用过的。
    /// </summary>
    public class ReplaceTextDialog : Form
    {
        /// <summary>
        /// The default DropDown style lets the user type new text as well as pick a history entry.
        /// </summary>
        private readonly ComboBox _findComboBox = new ComboBox { Left = 90, Top = 12, Width = 280 };
        private readonly ComboBox _replaceComboBox = new ComboBox { Left = 90, Top = 44, Width = 280 };

        public ReplaceTextDialog(List<string> findHistory, List<string> replaceHistory)
        {
            Text = "替换表格内容";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(384, 116);

            var okButton = new Button { Text = "替换", Left = 214, Top = 80, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 295, Top = 80, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "查找内容", Left = 12, Top = 16, AutoSize = true }, _findComboBox,
                new Label { Text = "替换为", Left = 12, Top = 48, AutoSize = true }, _replaceComboBox,
                okButton, cancelButton
            });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // A null history list just leaves that drop-down empty.
            foreach (var text in findHistory ?? new List<string>())
            {
                _findComboBox.Items.Add(text);
            }
            foreach (var text in replaceHistory ?? new List<string>())
            {
                _replaceComboBox.Items.Add(text);
            }
            // OK closes the dialog only when the find text is non-empty; an empty replacement text
            // is accepted.
            okButton.Click += (s, e) =>
            {
                if (string.IsNullOrEmpty(FindText))
                {
                    MessageBox.Show(this, "请输入查找内容", "提示");
                    return;
                }
                DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// Returns the combo box text, which is either the typed text or the chosen history item.
        /// </summary>
        public string FindText
        {
            get => _findComboBox.Text;
            set => _findComboBox.Text = value;
        }

        public string ReplaceText
        {
            get => _replaceComboBox.Text;
            set => _replaceComboBox.Text = value;
        }
    }
}
