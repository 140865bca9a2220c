/*
 * Two import forms are shown side by side as tabs, one filled from the template tree and one from
 * the process tree, and both end in the same project import command. Each form loads its tree once
 * in its constructor through the command sender and keeps each loaded model as the tag of its tree
 * node. On import, the shared base turns checked tags into WbsModel nodes through ToImportNode and
 * hands nodes and tags to SendImportNodes. Both forms then call ImportTabForm.Send, which pairs
 * each node with its three content funcs by position and sends a single ImportDataCommand.
 */
using GarroRa.Commands.UnitProjects;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 工程模式的导入：从模板树或工序树中勾选目录和表格，连同表格内容导入到当前工程节点下。
    /// </summary>
    public class ImportTabForm : Form
    {
        public ImportTabForm(ICommandSender commandSender, long? importId)
        {
            Text = "导入";
            // Each pair is a tab title and the form whose controls fill that tab; the template tab
            // is listed first.
            ImportFormBase.ShowInTabs(this,
                new KeyValuePair<string, NodeTreeFormBase>("从模板导入", new ImportTemplateForm(commandSender, importId)),
                new KeyValuePair<string, NodeTreeFormBase>("从工序导入", new ImportProcessForm(commandSender, importId)));
        }

        /// <summary>
        /// 工程节点：单位工程的表格带上它的三种内容
        /// </summary>
        internal static void Send(ICommandSender commandSender, List<WbsModel> nodes, List<XFunc<byte[]>[]> cellDataFuncs)
        {
            // nodes and cellDataFuncs are read by the same index, so they must have the same
            // length and order; entry i of cellDataFuncs belongs to nodes[i].
            var models = new List<CustomProjectModel>();
            for (int i = 0; i < nodes.Count; i++)
            {
                // A folder has no table content, so it gets a fresh array of three nulls and its
                // entry in cellDataFuncs is never read. A table's array must hold at least three
                // funcs, in the order primary, BaoYan, YuanShi.
                var funcs = nodes[i].IsFolder ? new XFunc<byte[]>[3] : cellDataFuncs[i];
                models.Add(new CustomProjectModel
                {
                    Id = nodes[i].Id,
                    ParentId = nodes[i].ParentId,
                    IsFolder = nodes[i].IsFolder,
                    Name = nodes[i].Name,
                    SortNo = nodes[i].SortNo,
                    NodeType = nodes[i].NodeType,
                    GetPrimaryCellDataFunc = funcs[0],
                    GetBaoYanCellDataFunc = funcs[1],
                    GetYuanShiCellDataFunc = funcs[2]
                });
            }
            // All nodes, folders included, go out in one command, in the order they were given.
            commandSender.Send(new GarroRa.Commands.CustomProjects.ImportDataCommand { CustomProjectModelList = models });
        }
    }

    /// <summary>
    /// 从模板树导入
    /// </summary>
    public class ImportTemplateForm : ImportFormBase
    {
        public class NodeModel : ImportNodeModel<NodeModel> { }

        private readonly ICommandSender _commandSender;

        public ImportTemplateForm(ICommandSender commandSender, long? importId) : base("从模板导入", importId)
        {
            _commandSender = commandSender;
            var nodes = commandSender.SendAndGetResult(new GetImportTemplateNodesCommand(), m => m.ReturnNodes);
            // Checked states come from the loaded models, and child lists are walked recursively
            // by AddNodes.
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        protected override WbsModel ToImportNode(object tag)
        {
            // Passes 0 to ToWbsNode, where the WBS import forms pass the node's InfoId.
            return ((NodeModel)tag).ToWbsNode(0);
        }

        protected override void SendImportNodes(List<WbsModel> nodes, List<object> tags)
        {
            // ConvertAll keeps the order of tags, so each func array stays at the same index as
            // its node.
            ImportTabForm.Send(_commandSender, nodes, tags.ConvertAll(m =>
            {
                var node = (NodeModel)m;
                // The array order must match the indexes Send reads: 0 primary, 1 BaoYan, 2
                // YuanShi.
                return new[] { node.GetPrimaryCellDataFunc, node.GetBaoYanCellDataFunc, node.GetYuanShiCellDataFunc };
            }));
        }
    }

    /// <summary>
    /// 从工序树导入
    /// </summary>
    public class ImportProcessForm : ImportFormBase
    {
        public class NodeModel : ImportNodeModel<NodeModel> { }

        private readonly ICommandSender _commandSender;

        public ImportProcessForm(ICommandSender commandSender, long? importId) : base("从工序导入", importId)
        {
            _commandSender = commandSender;
            // Same flow as the template form, but the tree comes from GetImportNodesCommand.
            var nodes = commandSender.SendAndGetResult(new GetImportNodesCommand(), m => m.ReturnNodes);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        protected override WbsModel ToImportNode(object tag)
        {
            return ((NodeModel)tag).ToWbsNode(0);
        }

        protected override void SendImportNodes(List<WbsModel> nodes, List<object> tags)
        {
            // Built the same way as in ImportTemplateForm, so Send receives one three-func array
            // per tag, in tag order.
            ImportTabForm.Send(_commandSender, nodes, tags.ConvertAll(m =>
            {
                var node = (NodeModel)m;
                return new[] { node.GetPrimaryCellDataFunc, node.GetBaoYanCellDataFunc, node.GetYuanShiCellDataFunc };
            }));
        }
    }
}
