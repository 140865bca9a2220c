/*
 * Two tabs import checked template or process nodes as WBS nodes, sharing the tab setup through
 * ImportFormBase.ShowInTabs. Each form loads its tree through the command sender in its
 * constructor and keeps each NodeModel as a tree node tag. Checked tags are converted with
 * ToWbsNode, passing the node's InfoId. Only the resulting WbsModel list is sent in a Wbs
 * ImportDataCommand; no cell content funcs travel with it.
 */
using GarroRa.Commands.UnitProjects;
using GarroRa.Models;
using NY.Common.Bus;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 导入 WBS：从模板树或工序树中勾选目录和表格，作为 WBS 节点导入到当前 WBS 节点下。
    /// </summary>
    public class ImportWbsForm : Form
    {
        public ImportWbsForm(ICommandSender commandSender, long? importId)
        {
            Text = "导入WBS";
            ImportFormBase.ShowInTabs(this,
                new KeyValuePair<string, NodeTreeFormBase>("从模板导入", new ImportWbsMbForm(commandSender, importId)),
                new KeyValuePair<string, NodeTreeFormBase>("从工序导入", new ImportWbsPackageForm(commandSender, importId)));
        }
    }

    /// <summary>
    /// 从模板树导入 WBS
    /// </summary>
    public class ImportWbsMbForm : ImportFormBase
    {
        /// <summary>
        /// Extends the shared import model with InfoId, which ToImportNode passes into ToWbsNode.
        /// </summary>
        public class NodeModel : ImportNodeModel<NodeModel>
        {
            /// <summary>树中原来的 Id（单位工程的表格即表格 Id）</summary>
            public long InfoId { get; set; }
        }

        private readonly ICommandSender _commandSender;

        public ImportWbsMbForm(ICommandSender commandSender, long? importId) : base("从模板导入", importId)
        {
            _commandSender = commandSender;
            var nodes = commandSender.SendAndGetResult(new GetImportWbsMbNodesCommand(), m => m.ReturnNodes);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        protected override WbsModel ToImportNode(object tag)
        {
            var node = (NodeModel)tag;
            // Unlike the project import forms, which pass 0, this passes InfoId through to the WBS
            // node.
            return node.ToWbsNode(node.InfoId);
        }

        protected override void SendImportNodes(List<WbsModel> nodes, List<object> tags)
        {
            // The tags are not read here; the command carries only the converted nodes.
            _commandSender.Send(new GarroRa.Commands.Wbs.ImportDataCommand { WbsNodes = nodes });
        }
    }

    /// <summary>
    /// 从工序树导入 WBS
    /// </summary>
    public class ImportWbsPackageForm : ImportFormBase
    {
        public class NodeModel : ImportNodeModel<NodeModel>
        {
            /// <summary>树中原来的 Id（单位工程的表格即表格 Id）</summary>
            public long InfoId { get; set; }
        }

        private readonly ICommandSender _commandSender;

        public ImportWbsPackageForm(ICommandSender commandSender, long? importId) : base("从工序导入", importId)
        {
            _commandSender = commandSender;
            // Identical to ImportWbsMbForm except that the tree comes from
            // GetImportWbsPackageNodesCommand.
            var nodes = commandSender.SendAndGetResult(new GetImportWbsPackageNodesCommand(), m => m.ReturnNodes);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        protected override WbsModel ToImportNode(object tag)
        {
            var node = (NodeModel)tag;
            // InfoId is passed on the same way as in ImportWbsMbForm.
            return node.ToWbsNode(node.InfoId);
        }

        protected override void SendImportNodes(List<WbsModel> nodes, List<object> tags)
        {
            _commandSender.Send(new GarroRa.Commands.Wbs.ImportDataCommand { WbsNodes = nodes });
        }
    }
}
