/*
 * Lists by title the original-record tables available to the project, fetched once while the form
 * is being constructed. A null result is treated as an empty list, and the titles are read-only
 * text with no editing actions.
 */
using System.Drawing;
using System.Windows.Forms;
using GarroRa.Commands.SystemTables;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Logging;
using System.Collections.Generic;

namespace GarroRa.Forms
{
    /// <summary>
    /// 原始记录模板：列出项目可用的原始记录表（系统表格）。服务端没有自建原始记录模板的接口，故只列出不编辑。<br />
    /// </summary>
    public class OriginalRecordMbManagerForm : Form
    {
        public OriginalRecordMbManagerForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            Text = "原始记录模板";
            ClientSize = new Size(360, 480);
            MinimizeBox = false;
            ShowInTaskbar = false;
            var listBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            // The request runs synchronously in the constructor, so the caller waits for it before
            // the form can be shown.
            foreach (var table in commandSender.SendAndGetResult<List<SystemTableModel>, GetYuanShiTablesCommand>(new GetYuanShiTablesCommand(), m => m.ReturnTables) ?? new List<SystemTableModel>())
            {
                listBox.Items.Add(table.Title);
            }
            Controls.Add(listBox);
        }
    }
}
