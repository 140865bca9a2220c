/*
 * Prints the tables of one process: a flat list of table nodes, all checked at the start, printed
 * through PrintFormBase. Each node supplies its table, inspection-request and raw-record funcs.
 * After a real print, not a preview, it marks every printed node as printed and then asks the
 * package view to refresh.
 */
using GarroRa.Commands.Apis.Info;
using GarroRa.Events.Mains;
using NY.Common.Bus;
using NY.Common.Delegates;
using System.Collections.Generic;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 打印工序：列出工序中的表格，勾选后打印它们的表格、报验单、原始记录；打印后记下表格已打印。
    /// </summary>
    public class PackagePrintForm : PrintFormBase
    {
        public class NodeModel
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public XFunc<byte[]> GetTableCellFunc { get; set; }
            public XFunc<byte[]> GetBaoCellFunc { get; set; }
            public XFunc<byte[]> GetYuanCellFunc { get; set; }
        }

        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;

        public PackagePrintForm(List<NodeModel> items, ICommandSender commandSender, IEventPublisher eventPublisher) : base("打印工序", commandSender)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            // Every item starts checked, and m => null gives no children, so the tree is a single
            // level.
            AddNodes(NodeTreeView.Nodes, items, m => m.Title, m => true, m => null);
        }

        protected override XFunc<byte[]>[] GetCellDataFuncs(object tag)
        {
            var node = (NodeModel)tag;
            // Never returns null, so every checked node is printable; the order must match the
            // base form's kind checkboxes.
            return new[] { node.GetTableCellFunc, node.GetBaoCellFunc, node.GetYuanCellFunc };
        }

        protected override void OnPrinted(List<object> printedTags)
        {
            foreach (NodeModel node in printedTags)
            {
                // One command per printed node, followed by a single refresh event for the package
                // view.
                _commandSender.Send(new UpdatePrintStateCommand { Id = node.Id, Printed = true });
            }
            _eventPublisher.Publish(new RefreshDataEvent { Mode = RefreshDataEvent.ViewMode.Package });
        }
    }
}
