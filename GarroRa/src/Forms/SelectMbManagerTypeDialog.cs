/*
 * Shows three full-width buttons, each of which sends the command that opens one self-built
 * template manager: tables, inspection forms or original records. A click runs its command through
 * ThreadUtils.Execute with this form's log, and the dialog itself stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.Utils;

namespace GarroRa.Forms
{
    /// <summary>
    /// 选择要管理的自建模板：表格、报验单或原始记录，打开对应的管理窗口。<br />
    /// </summary>
    public class SelectMbManagerTypeDialog : Form
    {
        private readonly ICommandSender _commandSender;
        private readonly ILog _log;

        public SelectMbManagerTypeDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            _commandSender = commandSender;
            _log = logFactory.Create<SelectMbManagerTypeDialog>();
            Text = "自建模板管理";
            ClientSize = new Size(260, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Padding = new Padding(8);
            // Docked to the top in reverse order, so they show in the order written.
            AddButton("自建模板原始记录", () => new Commands.Mbs.OriginalRecordMbs.ShowOriginalRecordMbManagerFormCommand());
            AddButton("自建模板报验单", () => new Commands.Mbs.BaoYanDanMbs.ShowBaoYanDanMbManagerFormCommand());
            AddButton("自建模板表格", () => new Commands.Mbs.UserTableMbs.ShowUserTableMbManagerFormCommand());
        }

        /// <summary>
        /// createCommand is a factory, so every click sends a newly built command object instead of
        /// reusing one.
        /// </summary>
        private void AddButton(string text, Func<Command> createCommand)
        {
            var button = new Button { Text = text, Dock = DockStyle.Top, Height = 44 };
            // Any error is handled by ThreadUtils.Execute with this form as owner and _log for
            // logging.
            button.Click += (s, e) => ThreadUtils.Execute(this, _log, _commandSender, () => _commandSender.Send(createCommand()));
            Controls.Add(button);
        }
    }
}
