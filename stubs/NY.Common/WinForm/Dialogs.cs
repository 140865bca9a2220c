// Stand-in for the maker's NY.Common framework (NY.Common.WinForm.Dialogs): plain dialogs that return what the user chose.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NY.Common.WinForm.Dialogs
{
    /// <summary>Base of the project's dialogs: Enter calls EnterHandler, Escape closes with Cancel.</summary>
    public class DialogBase : Form
    {
        public DialogBase()
        {
            KeyPreview = true;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }

        protected virtual void EnterHandler() { }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && !(ActiveControl is TextBoxBase tb && tb.Multiline) && !(ActiveControl is Button))
            {
                EnterHandler();
                return true;
            }
            if (keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
    }

    /// <summary>A message with one button per choice; returns the Code of the button clicked.</summary>
    public class MessageDialog : Form
    {
        public class ButtonItem
        {
            public string Code { get; set; }
            public string Text { get; set; }
            public Keys Key { get; set; }
        }

        private readonly ButtonItem[] _buttons;

        public string ResultCode { get; private set; }

        public MessageDialog(string message, params ButtonItem[] buttons)
        {
            _buttons = buttons ?? new ButtonItem[0];
            Text = "提示";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;

            var label = new Label { Text = message, AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(16, 16) };
            var panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(8),
            };
            for (int i = _buttons.Length - 1; i >= 0; i--)
            {
                var item = _buttons[i];
                var button = new Button { Text = item.Text, AutoSize = true, MinimumSize = new Size(80, 26) };
                button.Click += (s, e) => Choose(item);
                panel.Controls.Add(button);
                if (i == 0) AcceptButton = button;
            }
            Controls.Add(label);
            Controls.Add(panel);
            var size = label.GetPreferredSize(new Size(420, 0));
            ClientSize = new Size(Math.Max(300, size.Width + 32), size.Height + 32 + panel.Height);
        }

        private void Choose(ButtonItem item)
        {
            ResultCode = item.Code;
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            foreach (var item in _buttons)
            {
                if (item.Key != Keys.None && item.Key == keyData)
                {
                    Choose(item);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>Shows the message modally and returns the Code of the clicked button (the Escape button's Code, or null, when closed otherwise).</summary>
        public static string ShowMessageAndGetResultCode(IWin32Window owner, string message, params ButtonItem[] buttons)
        {
            using (var dialog = new MessageDialog(message, buttons))
            {
                if (owner == null) dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.ShowDialog(owner);
                if (dialog.ResultCode != null) return dialog.ResultCode;
                foreach (var item in dialog._buttons)
                    if (item.Key == Keys.Escape) return item.Code;
                return null;
            }
        }
    }

    /// <summary>Asks for one line of text; Content holds it after OK. The validator may refuse (false) or throw to keep the dialog open.</summary>
    public class EditTextDialog : Form
    {
        private readonly TextBox _textBox;
        private readonly Func<string, bool> _validate;

        public EditTextDialog(string title, string label, string content) : this(title, label, content, (Func<string, bool>)null) { }

        public EditTextDialog(string title, string label, string content, Action<string> validate)
            : this(title, label, content, validate == null ? (Func<string, bool>)null : text => { validate(text); return true; }) { }

        public EditTextDialog(string title, string label, string content, Func<string, bool> validate)
        {
            _validate = validate;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 110);

            var caption = new Label { Text = label, Left = 12, Top = 15, Width = 356, Height = 20, AutoEllipsis = true };
            _textBox = new TextBox { Left = 12, Top = 38, Width = 356, Text = content ?? string.Empty };
            var ok = new Button { Text = "确定", Left = 212, Top = 74, Width = 75 };
            var cancel = new Button { Text = "取消", Left = 293, Top = 74, Width = 75, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Submit();
            Controls.AddRange(new Control[] { caption, _textBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Content = content;
        }

        public string Content { get; private set; }

        private void Submit()
        {
            var text = _textBox.Text;
            try
            {
                if (_validate != null && !_validate(text)) return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text);
                return;
            }
            Content = text;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
