/*
 * Hosts a WebBrowser that fills the window, navigates to the given address as soon as it is
 * constructed and closes on Esc only when CloseFormWhenEsc is set. Callers may expose an object to
 * page script through SetObjectForScripting.
 */
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 在窗口中打开一个网页（如选择模板页），可向页面脚本提供一个对象，按 Esc 可关闭。<br />
    /// </summary>
    public class WebBrowserForm : Form
    {
        private readonly WebBrowser _webBrowser = new WebBrowser { Dock = DockStyle.Fill };

        public WebBrowserForm(string url)
        {
            // KeyPreview routes key presses to the form before the focused control, so the Esc
            // check below can run; CloseFormWhenEsc defaults to false.
            KeyPreview = true;
            ShowInTaskbar = false;
            Controls.Add(_webBrowser);
            KeyDown += (s, e) =>
            {
                if (CloseFormWhenEsc && e.KeyCode == Keys.Escape) Close();
            };
            _webBrowser.Navigate(url);
        }

        /// <summary>获取或设置按 Esc 时是否关闭窗口。<br /></summary>
        public bool CloseFormWhenEsc { get; set; }

        /// <summary>设置页面脚本通过 window.external 调用的对象。<br /></summary>
        public void SetObjectForScripting(object scriptObject)
        {
            _webBrowser.ObjectForScripting = scriptObject;
        }
    }
}
