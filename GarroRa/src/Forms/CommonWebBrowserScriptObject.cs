/*
 * Holds the command sender, event publisher, owning form and an optional log factory for a
 * COM-visible object that scripts in center-area web pages can call into.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NY.Common.Bus;
using NY.Common.Logging;

namespace GarroRa.Forms
{
    /// <summary>
    /// 提供给中间区域网页（首页等）脚本的对象，带着打开它的窗体和总线。<br />
    /// </summary>
    [ComVisible(true)]
    public class CommonWebBrowserScriptObject
    {
        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;
        private readonly Form _form;
        private readonly ILogFactory _logFactory;

        /// <summary>
        /// logFactory may be omitted, and then it stays null.
        /// </summary>
        public CommonWebBrowserScriptObject(ICommandSender commandSender, IEventPublisher eventPublisher, Form form, ILogFactory logFactory = null)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _form = form;
            _logFactory = logFactory;
        }
    }
}
