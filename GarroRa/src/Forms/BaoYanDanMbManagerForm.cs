/*
 * Adapts the generic template manager form to 报验单 templates. The accessor overrides tell the base
 * how to read a BaoYanDanModel's id, parent, title, order, folder flag and cell file. Every change
 * goes out as a command through the sender the base holds. Node lists come back from commands that
 * return results, while renames, deletes, moves and sort changes are sent without waiting for a
 * result. Template spreadsheets are cached by cell file id, separately from the node commands.
 */
using System.Collections.Generic;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.MbCellCache.BaoYanDanMbCells;
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Logging;

namespace GarroRa.Forms
{
    /// <summary>
    /// 自建模板报验单管理：经 Apis.BaoYanDanMbs 命令增删改、排序、移动并从其他项目复制，表格存于报验单模板缓存。<br />
    /// </summary>
    public class BaoYanDanMbManagerForm : MbManagerForm<BaoYanDanModel, BaoYanDanType>
    {
        /// <summary>
        /// The base is offered a single selectable type, 报验单. Folders are marked through FolderType
        /// instead.
        /// </summary>
        public BaoYanDanMbManagerForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
            : base("自建模板报验单管理", commandSender, logFactory, new Dictionary<string, BaoYanDanType> { { "报验单", BaoYanDanType.BaoYanDan } })
        {
        }

        protected override long IdOf(BaoYanDanModel node) => node.Id;
        protected override long? ParentIdOf(BaoYanDanModel node) => node.ParentId;
        protected override string TitleOf(BaoYanDanModel node) => node.Title;
        protected override int SortNoOf(BaoYanDanModel node) => node.SortNo;
        /// <summary>
        /// A node is a folder only when its Type is Folder.
        /// </summary>
        protected override bool IsFolder(BaoYanDanModel node) => node.Type == BaoYanDanType.Folder;
        protected override long? CellFileIdOf(BaoYanDanModel node) => node.CellCloudFileId;
        protected override BaoYanDanType FolderType => BaoYanDanType.Folder;

        protected override List<BaoYanDanModel> GetNodes()
        {
            return _commandSender.SendAndGetResult<List<BaoYanDanModel>, GetBaoYanDanListCommand>(new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList);
        }

        protected override long AddNode(long? parentId, string title, BaoYanDanType type, int sortNo, string cellFilePath, out long? cellFileId)
        {
            // One command carries the node data and CellFilePath. Its result supplies the node id
            // returned here and the cell file id passed out through cellFileId.
            var result = _commandSender.SendAndGetResult<AddBaoYanDanCommand.ResultModel, AddBaoYanDanCommand>(new AddBaoYanDanCommand
            {
                ParentId = parentId,
                Type = type,
                Title = title,
                SortNo = sortNo,
                CellFilePath = cellFilePath
            }, m => m.ReturnResult);
            cellFileId = result.CellFileId;
            return result.Id;
        }

        protected override void RenameNode(BaoYanDanModel node, string title) => _commandSender.Send(new UpdateBaoYanDanInfoCommand { BaoYanDanId = node.Id, Title = title });
        protected override void DeleteNode(BaoYanDanModel node) => _commandSender.Send(new DeleteBaoYanDanCommand { BaoYanDanId = node.Id });
        /// <summary>
        /// Moves send only the id; where the node ends up is decided by the command's receiver.
        /// </summary>
        protected override void Up(long id) => _commandSender.Send(new UpBaoYanDanCommand { BaoYanDanId = id });
        protected override void Down(long id) => _commandSender.Send(new DownBaoYanDanCommand { BaoYanDanId = id });
        protected override void UpGradeNode(long id) => _commandSender.Send(new UpGradeBaoYanDanCommand { BaoYanDanId = id });
        protected override void DownGradeNode(long id) => _commandSender.Send(new DownGradeBaoYanDanCommand { BaoYanDanId = id });
        /// <summary>
        /// All changed sort numbers go out in one command, keyed by node id.
        /// </summary>
        protected override void UpdateSortNos(Dictionary<long, int> idAndSortNos) => _commandSender.Send(new UpdateBaoYanDanSortCommand { BaoYanDanIdAndSortNos = idAndSortNos });

        protected override List<BaoYanDanModel> GetOtherProjectNodes(long projectId)
        {
            return _commandSender.SendAndGetResult<List<BaoYanDanModel>, GetOtherProjectBaoYanDanNodesCommand>(new GetOtherProjectBaoYanDanNodesCommand { ProjectId = projectId }, m => m.ReturnNodes);
        }

        protected override void CopyNodes(long projectId, List<BaoYanDanModel> nodes)
        {
            _commandSender.Send(new CopySeletedBanYanDansCommand { ProjectId = projectId, NodeModelList = nodes });
        }

        /// <summary>
        /// The cache is keyed by cell file id, the same value that CellFileIdOf reads from a node.
        /// </summary>
        protected override void SaveCellCache(long cellFileId, byte[] cellData) => _commandSender.Send(new SaveBaoYanDanMbCellCommand { CellFileId = cellFileId, CellData = cellData });
        protected override void DeleteCellCache(long cellFileId) => _commandSender.Send(new DeleteBaoYanDanMbCellCommand { CellFileId = cellFileId });
    }
}
