/*
 * Fits the generic MbManagerForm to self-built template tables. It supplies the accessors for
 * SelfMbNodeModel, and each base operation maps to one command sent through _commandSender. Node
 * data goes through the Apis.SelfMbs commands, while cell file bytes go to the self-built cell
 * cache through SaveCellCommand and DeleteCellCommand.
 */
using System.Collections.Generic;
using GarroRa.Commands.Apis.SelfMbs;
using GarroRa.Commands.MbCellCache.SelfMbCells;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Logging;

namespace GarroRa.Forms
{
    /// <summary>
    /// 自建模板表格管理：经 Apis.SelfMbs 命令增删改、排序、移动并从其他项目复制，表格存于自建模板表格缓存。<br />
    /// </summary>
    public class SelfMbManagerForm : MbManagerForm<SelfMbNodeModel, MbNodeType>
    {
        /// <summary>
        /// Pairs each one-character label with the MbNodeType it creates. Folder is not in this
        /// map; it is given separately through FolderType.
        /// </summary>
        public SelfMbManagerForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
            : base("自建模板表格管理", commandSender, logFactory, new Dictionary<string, MbNodeType>
            {
                { "施", MbNodeType.Shi },
                { "检", MbNodeType.Jian },
                { "部", MbNodeType.Bu },
                { "子", MbNodeType.Zhi },
                { "项", MbNodeType.Xiang },
            })
        {
        }

        protected override long IdOf(SelfMbNodeModel node) => node.Id;
        protected override long? ParentIdOf(SelfMbNodeModel node) => node.ParentNodeId;
        protected override string TitleOf(SelfMbNodeModel node) => node.Title;
        protected override int SortNoOf(SelfMbNodeModel node) => node.SortNo;
        /// <summary>
        /// Only MbNodeType.Folder counts as a folder; every other type is a table node with a cell
        /// file.
        /// </summary>
        protected override bool IsFolder(SelfMbNodeModel node) => node.NodeType == MbNodeType.Folder;
        protected override long? CellFileIdOf(SelfMbNodeModel node) => node.CellFileId;
        protected override MbNodeType FolderType => MbNodeType.Folder;

        protected override List<SelfMbNodeModel> GetNodes()
        {
            // The command's list is returned as it comes, including when it is null.
            return _commandSender.SendAndGetResult<List<SelfMbNodeModel>, GetNodesCommand>(new GetNodesCommand(), m => m.ReturnNodes);
        }

        protected override long AddNode(long? parentId, string title, MbNodeType type, int sortNo, string cellFilePath, out long? cellFileId)
        {
            // Title is also used as TableName at creation. The returned ResultModel supplies both
            // the new node id and the id of its stored cell file.
            var result = _commandSender.SendAndGetResult<AddNodeCommand.ResultModel, AddNodeCommand>(new AddNodeCommand
            {
                ParentNodeId = parentId,
                NodeType = type,
                Title = title,
                TableName = title,
                SortNo = sortNo,
                CellFilePath = cellFilePath
            }, m => m.ReturnResult);
            cellFileId = result.CellFileId;
            return result.Id;
        }

        protected override void RenameNode(SelfMbNodeModel node, string title)
        {
            // NodeType, TableName and TableNumber are copied from the existing node, so a rename
            // changes only Title and leaves TableName as it was set when the node was added.
            _commandSender.Send(new UpdateNodeInfoCommand
            {
                Id = node.Id,
                NodeType = node.NodeType,
                Title = title,
                TableName = node.TableName,
                TableNumber = node.TableNumber
            });
        }

        protected override void DeleteNode(SelfMbNodeModel node) => _commandSender.Send(new DeleteNodeCommand { NodeId = node.Id });
        /// <summary>
        /// Moving and grading pass only the node id, and nothing is reloaded here.
        /// </summary>
        protected override void Up(long id) => _commandSender.Send(new UpSelfMbCommand { SelfMbId = id });
        protected override void Down(long id) => _commandSender.Send(new DownSelfMbCommand { SelfMbId = id });
        protected override void UpGradeNode(long id) => _commandSender.Send(new UpGradeSelfMbCommand { SelfMbId = id });
        protected override void DownGradeNode(long id) => _commandSender.Send(new DownGradeSelfMbCommand { SelfMbId = id });
        /// <summary>
        /// The whole map of id to sort number goes in one command.
        /// </summary>
        protected override void UpdateSortNos(Dictionary<long, int> idAndSortNos) => _commandSender.Send(new UpdateNodeSortCommand { IdAndSortNos = idAndSortNos });

        protected override List<SelfMbNodeModel> GetOtherProjectNodes(long projectId)
        {
            // Lists the self-built nodes of the project with the given id.
            return _commandSender.SendAndGetResult<List<SelfMbNodeModel>, GetOtherProjectSelfMbNodesCommand>(new GetOtherProjectSelfMbNodesCommand { ProjectId = projectId }, m => m.ReturnNodes);
        }

        protected override void CopyNodes(long projectId, List<SelfMbNodeModel> nodes)
        {
            // Sends the chosen nodes as given, together with the same projectId that
            // GetOtherProjectNodes was called with.
            _commandSender.Send(new CopySeletedSelfMbsCommand { ProjectId = projectId, NodeModelList = nodes });
        }

        /// <summary>
        /// The cell bytes are stored under the cellFileId that AddNode reported.
        /// </summary>
        protected override void SaveCellCache(long cellFileId, byte[] cellData) => _commandSender.Send(new SaveCellCommand { CellFileId = cellFileId, CellData = cellData });
        protected override void DeleteCellCache(long cellFileId) => _commandSender.Send(new DeleteCellCommand { CellFileId = cellFileId });
    }
}
