/*
 * Bridges calls from a hosted page's script to the owning form. Being COM-visible lets the script
 * host call its public methods, and each call is queued onto the form's UI thread with BeginInvoke
 * and returns without waiting.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 选择模板页的脚本对象：页面在所选模板变化后调用 MbsChanged（模板树随之重新加载），调用 Close 关闭窗口。<br />
    /// </summary>
    [ComVisible(true)]
    public class MbSelectPageBrowserScriptExecuter
    {
        private readonly Form _browserForm;
        private readonly Action _mbsChangedAction;

        public MbSelectPageBrowserScriptExecuter(Form browserForm, Action mbsChangedAction)
        {
            _browserForm = browserForm;
            _mbsChangedAction = mbsChangedAction;
        }

        public void MbsChanged()
        {
            // The change callback runs later on the form's thread, so the script call is not
            // blocked by the reload it triggers.
            _browserForm.BeginInvoke(_mbsChangedAction);
        }

        public void Close()
        {
            _browserForm.BeginInvoke(new Action(_browserForm.Close));
        }
    }
}
