using System.Windows.Forms;

namespace NYAppCommon.Forms.Centers
{
    /// <summary>
    /// A web page tab of the centre area: one WebBrowser filling the form. CenterForm pools these
    /// forms, so OpenUrl replaces whatever page and script object the form had before.
    /// </summary>
    public class PageForm : Form
    {
        private readonly WebBrowser _webBrowser;

        public PageForm()
        {
            _webBrowser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                ScriptErrorsSuppressed = true
            };
            Controls.Add(_webBrowser);
        }

        /// <summary>
        /// Opens url; scriptObject is what the page's script reaches as window.external.
        /// </summary>
        public void OpenUrl(string url, object scriptObject)
        {
            _webBrowser.ObjectForScripting = scriptObject;
            _webBrowser.Navigate(url);
        }
    }
}
