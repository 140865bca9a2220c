using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NYAppCommon.Forms.Common
{
    /// <summary>
    /// 插入特殊字符: one button per character; a click hands the character to the insert action and
    /// the dialog stays open for the next one. The characters come from the source file when it exists
    /// (every character in it, in order), else from the built-in set. When the special character
    /// font is not installed (no file at the system path) and an installer is given, the dialog offers
    /// to run it.
    /// </summary>
    public class SpecialCharDialog : Form
    {
        private const string DefaultChars =
            "±×÷≤≥≠≈≡∽∞√∑∏∫∮∠⊥∥∩∪∈∵∴°′″℃‰§№※→←↑↓" +
            "ΦφΩωαβγδεζηθλμξπρστψ" +
            "ⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩⅪⅫ①②③④⑤⑥⑦⑧⑨⑩⑪⑫⑬⑭⑮⑯⑰⑱⑲⑳" +
            "√×○●△▲□■◇◆☆★" +
            "²³¹⁰⁴⁵⁶⁷⁸⁹₀₁₂₃₄₅₆₇₈₉" +
            "㎡㎥㎜㎝㎞㎏㎎㎖㎗㎘";

        private readonly Action<string> _insertAction;
        private readonly string _installExeFilePath;
        private readonly string _systemFilePath;
        private readonly string _sourceFilePath;

        public SpecialCharDialog(Action<string> insertAction, string installExeFilePath, string systemFilePath, string sourceFilePath)
        {
            _insertAction = insertAction;
            _installExeFilePath = installExeFilePath;
            _systemFilePath = systemFilePath;
            _sourceFilePath = sourceFilePath;

            Text = "插入特殊字符";
            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 300);

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            foreach (var ch in GetChars())
            {
                var button = new Button { Text = ch, Width = 36, Height = 32, Font = new Font(Font.FontFamily, 12f) };
                button.Click += (s, e) => _insertAction?.Invoke(((Button)s).Text);
                panel.Controls.Add(button);
            }
            Controls.Add(panel);
            Shown += SpecialCharDialog_Shown;
        }

        private string[] GetChars()
        {
            string chars = DefaultChars;
            if (!string.IsNullOrEmpty(_sourceFilePath) && File.Exists(_sourceFilePath))
            {
                chars = File.ReadAllText(_sourceFilePath);
            }
            return chars.Where(c => !char.IsWhiteSpace(c)).Distinct().Select(c => c.ToString()).ToArray();
        }

        private void SpecialCharDialog_Shown(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_systemFilePath) && !File.Exists(_systemFilePath)
                && !string.IsNullOrEmpty(_installExeFilePath) && File.Exists(_installExeFilePath)
                && MessageBox.Show(this, "特殊字符字体尚未安装，是否现在安装？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Process.Start(_installExeFilePath);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
