/*
 * Asks whether to refresh every table after the project overview is saved, with a check box for
 * also rebuilding random data. The caller reads the answer from the dialog result and from
 * ReBuildRandom after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 工程概况保存后的提示：是否刷新全部表格（可选择同时重新生成随机数据）。确定（OK）表示刷新。
    /// </summary>
    public class ProjectRefreshTipsDialog : Form
    {
        private readonly CheckBox _reBuildRandomCheckBox = new CheckBox { Text = "同时重新生成随机数据", Left = 16, Top = 52, AutoSize = true };

        public ProjectRefreshTipsDialog(string message, bool reBuildRandom)
        {
            Text = "提示";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 124);
            // The check box starts from the caller's current choice, so pressing OK without
            // touching it keeps that choice in ReBuildRandom.
            _reBuildRandomCheckBox.Checked = reBuildRandom;
            // Both buttons carry a DialogResult, so either click closes the modal dialog without a
            // click handler.
            var okButton = new Button { Text = "刷新全部表格", Left = 136, Top = 86, Width = 110, DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "暂不刷新", Left = 252, Top = 86, Width = 92, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = message + " 是否用新的工程概况刷新全部表格？", Left = 16, Top = 14, Width = 328, Height = 34 },
                _reBuildRandomCheckBox, okButton, cancelButton
            });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// 刷新时是否重新生成随机数据
        /// </summary>
        public bool ReBuildRandom => _reBuildRandomCheckBox.Checked;
    }
}
