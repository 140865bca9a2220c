/*
 * A two-tab print window: the first tab prints the nodes of the current template or process view,
 * and the second prints by template through PrintForm2. Each tab is a NodeTreeFormBase whose
 * controls are moved onto a TabPage, with this window as host. The Close button and message boxes
 * in the tabs therefore act on this window. The shared NodeModel carries the tree and, for tables,
 * the three content funcs.
 */
using GarroRa.Commands.Apis.Info;
using GarroRa.Events.Mains;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.PrintForm
{
    /// <summary>
    /// 打印树的节点：当前视图（模板或工序）中的目录和表格
    /// </summary>
    public class NodeModel
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public MbNodeType NodeType { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// Only changes the title shown in the tree, which gets a "（已打印）" suffix.
        /// </summary>
        public bool Printed { get; set; }
        public XFunc<byte[]> GetPrimaryCellDataFunc { get; set; }
        public XFunc<byte[]> GetBaoYanCellDataFunc { get; set; }
        public XFunc<byte[]> GetYuanShiCellDataFunc { get; set; }
        /// <summary>
        /// Null is allowed and means no children.
        /// </summary>
        public List<NodeModel> ChildNodes { get; set; }
    }

    /// <summary>
    /// 打印：第一页打印当前视图中的表格（选中的预先勾选），第二页按模板打印单位工程的全部表格。
    /// </summary>
    public class PrintTabForm : Form
    {
        public PrintTabForm(ICommandSender commandSender, IEventPublisher eventPublisher, bool isMbViewMode, List<NodeModel> nodes)
        {
            Text = "打印";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            var tabControl = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(tabControl);
            // The tab title depends on the view: template view prints "资料", process view prints
            // "工序".
            AddTab(tabControl, isMbViewMode ? "打印资料" : "打印工序", new NodePrintForm(commandSender, eventPublisher, isMbViewMode, nodes));
            AddTab(tabControl, "按模板打印", new PrintForm2(commandSender, eventPublisher));
            ClientSize = new Size(628, 496);
        }

        private void AddTab(TabControl tabControl, string title, NodeTreeFormBase form)
        {
            var page = new TabPage(title);
            tabControl.TabPages.Add(page);
            // Moves all of the form's controls onto the page and makes this window their host.
            form.ShowOnPage(page, this);
        }

        /// <summary>
        /// 打印当前视图中的表格；打印后记下表格已打印
        /// </summary>
        private class NodePrintForm : PrintFormBase
        {
            private readonly ICommandSender _commandSender;
            private readonly IEventPublisher _eventPublisher;
            private readonly bool _isMbViewMode;

            public NodePrintForm(ICommandSender commandSender, IEventPublisher eventPublisher, bool isMbViewMode, List<NodeModel> nodes)
                : base("打印", commandSender)
            {
                _commandSender = commandSender;
                _eventPublisher = eventPublisher;
                _isMbViewMode = isMbViewMode;
                // A node's Checked value from the view decides whether it starts checked; checks
                // here do not cascade to children.
                AddNodes(NodeTreeView.Nodes, nodes, m => m.Printed ? m.Title + "（已打印）" : m.Title, m => m.Checked, m => m.ChildNodes);
            }

            protected override XFunc<byte[]>[] GetCellDataFuncs(object tag)
            {
                var node = (NodeModel)tag;
                // Folders are skipped when printing, though their checked children are still
                // printed.
                if (node.NodeType == MbNodeType.Folder) return null;
                return new[] { node.GetPrimaryCellDataFunc, node.GetBaoYanCellDataFunc, node.GetYuanShiCellDataFunc };
            }

            protected override void OnPrinted(List<object> printedTags)
            {
                foreach (NodeModel node in printedTags)
                {
                    _commandSender.Send(new UpdatePrintStateCommand { Id = node.Id, Printed = true });
                }
                // The refresh goes to whichever view opened the dialog.
                _eventPublisher.Publish(new RefreshDataEvent { Mode = _isMbViewMode ? RefreshDataEvent.ViewMode.Mb : RefreshDataEvent.ViewMode.Package });
            }
        }
    }
}
