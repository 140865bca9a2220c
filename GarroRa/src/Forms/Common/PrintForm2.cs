/*
 * Print-by-template tab: loads the template tree with the unit project's tables through
 * GetPrintNodesCommand and prints the checked ones through PrintFormBase. Only project nodes that
 * are not folders produce content, so template nodes can be checked but print nothing. After a
 * real print it marks the printed tables and refreshes the template view.
 */
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using System.Collections.Generic;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 按模板打印：列出模板（或表格包）下单位工程的全部表格，勾选后打印；打印后记下表格已打印。
    /// </summary>
    public class PrintForm2 : PrintFormBase
    {
        public class NodeModel
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public MbNodeType NodeType { get; set; }
            /// <summary>是否为单位工程的表格或目录（否则为模板节点）</summary>
            public bool IsUser { get; set; }
            public bool Checked { get; set; }
            public XFunc<byte[]> GetPrimaryCellDataFunc { get; set; }
            public XFunc<byte[]> GetBaoYanCellDataFunc { get; set; }
            public XFunc<byte[]> GetYuanShiCellDataFunc { get; set; }
            /// <summary>
            /// Starts as an empty list, so a node that sets no children still yields none in
            /// AddNodes.
            /// </summary>
            public List<NodeModel> ChildNodes { get; set; } = new List<NodeModel>();
        }

        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;

        public PrintForm2(ICommandSender commandSender, IEventPublisher eventPublisher) : base("按模板打印", commandSender)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            var nodes = _commandSender.SendAndGetResult(new GetPrintNodesCommand(), m => m.ReturnNodes);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        protected override XFunc<byte[]>[] GetCellDataFuncs(object tag)
        {
            var node = tag as NodeModel;
            // The as cast returns null for a tag of another type, so that tag is skipped rather
            // than throwing.
            if (node == null || !node.IsUser || node.NodeType == MbNodeType.Folder) return null;
            return new[] { node.GetPrimaryCellDataFunc, node.GetBaoYanCellDataFunc, node.GetYuanShiCellDataFunc };
        }

        protected override void OnPrinted(List<object> printedTags)
        {
            foreach (NodeModel node in printedTags)
            {
                // Every printed tag here is a project table, since only those get funcs, and each
                // one gets its own state update.
                _commandSender.Send(new UpdatePrintStateCommand { Id = node.Id, Printed = true });
            }
            _eventPublisher.Publish(new RefreshDataEvent { Mode = RefreshDataEvent.ViewMode.Mb });
        }
    }
}
