using NY.Common.Bus;
using NY.Common.Delegates;
using System.Collections.Generic;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 打印工序：列出工序中的表格，勾选后打印它们的表格、报验单、原始记录。
    /// </summary>
    public class PackagePrintForm : PrintFormBase
    {
        public class NodeModel
        {
            public string Title { get; set; }
            public XFunc<byte[]> GetTableCellFunc { get; set; }
            public XFunc<byte[]> GetBaoCellFunc { get; set; }
            public XFunc<byte[]> GetYuanCellFunc { get; set; }
        }

        public PackagePrintForm(List<NodeModel> items, ICommandSender commandSender) : base("打印工序", commandSender)
        {
            AddNodes(NodeTreeView.Nodes, items, m => m.Title, m => true, m => null);
        }

        protected override XFunc<byte[]>[] GetCellDataFuncs(object tag)
        {
            var node = (NodeModel)tag;
            return new[] { node.GetTableCellFunc, node.GetBaoCellFunc, node.GetYuanCellFunc };
        }
    }
}
