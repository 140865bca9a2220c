/*
 * Answers bus commands and events about the template tree, using in-memory lists of templates,
 * official nodes, self-built nodes and BaoYanDan nodes. It also offers menu actions that copy an
 * official table's cell data into a self-built template or a BaoYanDan template. Query handlers
 * read those lists and write their answer back onto the command object. Event handlers rebuild the
 * has-table tree and reselect a node by id. The copy actions run inside a progress task that
 * requests an upload slot, puts the bytes, registers the node and caches the encrypted cell, then
 * adds the tree node and reloads the matching list through Invoke.
 */
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Common.WinForm;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.SelfMbs;
using GarroRa.Commands.MbCellCache.BaoYanDanMbCells;
using GarroRa.Commands.MbCellCache.SelfMbCells;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    public partial class MbForm : Form,
        ICommandHandler<GetMbNodeCellDataCommand>,
        ICommandHandler<ShowMbSelectCommand>,
        ICommandHandler<ShowSelectMbManagerTypeFormCommand>,
        ICommandHandler<GetMbNodeInfoCommand>,
        ICommandHandler<GetOfficialMbNodeCommand>,
        ICommandHandler<GetFbfxNameCommand>,
        ICommandHandler<GetFbfxPathCommand>,
        ICommandHandler<GetChildMbsCommand>,
        ICommandHandler<GetMbCellDataCommand>,
        ICommandHandler<GetOpendMbsCommand>,
        ICommandHandler<GetOpenedMbNodesCommand>,
        ICommandHandler<GetOpenedSelfMbNodesCommand>,
        ICommandHandler<GetMbIdsCommand>,
        ICommandHandler<ClearMbNodeInfoBufferCommand>,
        ICommandHandler<Commands.Mbs.RefreshDataCommand>,
        ICommandHandler<ReloadSelfMbCommand>,
        ICommandHandler<GetMbHasTableCommand>,
        ICommandHandler<GetMbInfoCommand>,
        ICommandHandler<GetUserProvinceInfoForBYDCommand>,
        ICommandHandler<ShowMbNodeByIdCommand>,
        ICommandHandler<SearchMbCommand>,
        ICommandHandler<StartAddingMbCommand>,
        IEventHandler<ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>
    {
        /// <summary>
        /// Templates; GetMbHasTableCommand keeps those whose MbId owns a used node, and
        /// GetMbInfoCommand looks one up by MbId.
        /// </summary>
        private List<MbModel> _mbs = new List<MbModel>();

        /// <summary>
        /// Official template nodes; searched by Title in SearchMbCommand and filtered by used ids
        /// in GetMbHasTableCommand.
        /// </summary>
        private List<MbNodeModel> _nodes = new List<MbNodeModel>();
        private List<MbNodeModel> _tempNodes = new List<MbNodeModel>();
        /// <summary>
        /// Self-built nodes; replaced with the server's list after a table is added, with null
        /// turned into an empty list so later FindAll calls still work.
        /// </summary>
        private List<SelfMbNodeModel> _selfNodes = new List<SelfMbNodeModel>();

        /// <summary>
        /// BaoYanDan template nodes; replaced with the server's list after a BaoYanDan template is
        /// added, with null turned into an empty list.
        /// </summary>
        private List<BaoYanDanModel> _baoYanDanNodes = new List<BaoYanDanModel>();

        private System.ComponentModel.IContainer components = null;

        public MbForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            this.InitializeComponent();

            // The second pane holds the has-table tree. Handlers treat a collapsed pane as that
            // view being closed and skip rebuilding it.
            this.MBSplitContainer.Panel2Collapsed = true;

            this._commandSender = commandSender;
            this._eventPublisher = eventPublisher;
            this._logFactory = logFactory;
            this._log = logFactory.Create<MbForm>();

            this.MbTreeView.Dock = DockStyle.Fill;

            // Only manager logins can add; other logins see the button disabled.
            this.AddToolButton.Enabled = ClientLoginType.IsManager;
            // Read-only logins get the whole menu disabled. The OpenUnitProjectEvent handler sets
            // this state again each time a project opens.
            if (ClientLoginType.ReadOnly)
            {
                this.MbMenu.Enabled = false;
            }
        }

        #region 命令与事件处理

        /// <summary>
        /// Builds the used subset from the ids returned by GetInfoMbNodeIdsCommand: each used
        /// self-built node and its ancestors, each used official node and its ancestors, and the
        /// templates owning any collected official node. Each node is added before its parents and
        /// kept once. Example: used node 12 in folder 5 of template 3 gives mbNodes [12, 5] and mbs
        /// [template 3], if GetParentNodes returns folder 5. Null ids match nothing, so all three
        /// lists come back empty.
        /// </summary>
        void ICommandHandler<GetMbHasTableCommand>.Handle(GetMbHasTableCommand command)
        {
            var useMbNodeIds = _commandSender.SendAndGetResult<List<long>, GetInfoMbNodeIdsCommand>(new GetInfoMbNodeIdsCommand(), m => m.ReturnMbNodeIds);

            var selfMbNodes = new List<SelfMbNodeModel>();
            var usedSelfNodes = _selfNodes.FindAll(m => useMbNodeIds?.Contains(m.Id) ?? false);
            foreach (var selfNode in usedSelfNodes)
            {
                // Skips a node already added as the parent of an earlier used node.
                if (!selfMbNodes.Contains(selfNode))
                {
                    selfMbNodes.Add(selfNode);
                }

                // Ancestors come from the self-built lookup, so self-built nodes never mix with
                // official parents.
                var parentNodes = GetSelfNodeParentNodes(selfNode);
                if (parentNodes?.Count > 0)
                {
                    foreach (var parentNode in parentNodes)
                    {
                        if (!selfMbNodes.Contains(parentNode))
                        {
                            selfMbNodes.Add(parentNode);
                        }
                    }
                }
            }

            var mbNodes = new List<MbNodeModel>();
            var usedNodes = _nodes.FindAll(m => useMbNodeIds?.Contains(m.Id) ?? false);
            foreach (var node in usedNodes)
            {
                if (!mbNodes.Contains(node))
                {
                    mbNodes.Add(node);
                }

                var parentNodes = GetParentNodes(node);
                if (parentNodes?.Count > 0)
                {
                    foreach (var parentNode in parentNodes)
                    {
                        if (!mbNodes.Contains(parentNode))
                        {
                            mbNodes.Add(parentNode);
                        }
                    }
                }
            }

            var mbs = new List<MbModel>();
            // Template ids are taken only from official nodes; self-built nodes add no template.
            // The result keeps _mbs order.
            var mbIds = mbNodes.Mapping(m => m.MbId).Distinct();
            foreach (var mb in _mbs)
            {
                if (mbIds.Contains(mb.MbId))
                {
                    mbs.Add(mb);
                }
            }

            // The result is always set, even when every list is empty.
            command.ReturnMbs = new GetMbHasTableCommand.ReturnMbModel();
            command.ReturnMbs.MbNodes = mbNodes;
            command.ReturnMbs.Mbs = mbs;
            command.ReturnMbs.SelfMbNodes = selfMbNodes;
        }

        /// <summary>
        /// Leaves ReturnMbInfo unset when no official node has the id. Otherwise it pairs the node
        /// with the template whose MbId matches the node's MbId.
        /// </summary>
        void ICommandHandler<GetMbInfoCommand>.Handle(GetMbInfoCommand command)
        {
            var mbNode = GetOfficialNodeById(command.MbNodeId);
            if (mbNode != null && _mbs != null)
            {
                command.ReturnMbInfo = new GetMbInfoCommand.MbInfoModel();
                command.ReturnMbInfo.MbNode = mbNode;
                command.ReturnMbInfo.Mb = _mbs.XFind(m => m.MbId == mbNode.MbId);
            }
        }

        /// <summary>
        /// Turns the stored province standard id into that Province value's display text. A zero id
        /// or an id matching no enum value leaves an empty string.
        /// </summary>
        void ICommandHandler<GetUserProvinceInfoForBYDCommand>.Handle(GetUserProvinceInfoForBYDCommand command)
        {
            string provinceStandard = string.Empty;
            if (_userProvinceStandardId != 0)
            {
                foreach (Province province in Enum.GetValues(typeof(Province)))
                {
                    if ((int)province == _userProvinceStandardId)
                    {
                        provinceStandard = EnumUtils.GetDisplay<Province>(province);
                    }
                }
            }

            command.ReturnProvinceStandard = provinceStandard;
        }

        /// <summary>
        /// Only acts while the has-table pane is open. It rebuilds that tree, then selects and
        /// scrolls to the first node whose template MbId or node Id equals the event id. A template
        /// and a node sharing a number resolve to whichever comes first in tree order.
        /// </summary>
        void IEventHandler<ChangeMbUsedCountEvent>.Handle(ChangeMbUsedCountEvent @event)
        {
            if (MBSplitContainer.Panel2Collapsed)
            {
                return;
            }

            ReloadHasTableMbs(() => false, null);
            long id = @event.Id;
            foreach (var treeNode in TreeNodeUtils.GetAllNodes(MBForHasTableTreeView))
            {
                var tag = treeNode.Tag;
                if ((tag is MbModel && ((MbModel)tag).MbId == id)
                    || (tag is MbNodeModel && ((MbNodeModel)tag).Id == id)
                    || (tag is SelfMbNodeModel && ((SelfMbNodeModel)tag).Id == id))
                {
                    var selectedNode = treeNode;
                    // Selection and scrolling run on the UI thread.
                    this.Invoke(() =>
                    {
                        MBForHasTableTreeView.SetCurrentNode(selectedNode, true);
                        selectedNode.EnsureVisible();
                    });
                    break;
                }
            }
        }

        void IEventHandler<RefreshDataEvent>.Handle(RefreshDataEvent @event)
        {
            if (@event.Mode == RefreshDataEvent.ViewMode.Mb)
            {
                ReloadMbs(null);
            }
        }

        /// <summary>
        /// While the has-table pane is open, it remembers the id of the current node, rebuilds the
        /// tree in HadTable mode and reselects the first node with that id. With no current node
        /// the id stays 0, so only a node whose id is 0 would be reselected. The menu state is then
        /// reset from the read-only flag whether or not the pane is open.
        /// </summary>
        void IEventHandler<OpenUnitProjectEvent>.Handle(OpenUnitProjectEvent @event)
        {
            if (!MBSplitContainer.Panel2Collapsed)
            {
                var currentNode = MBForHasTableTreeView.CurrentNode;
                long currentId = 0L;
                if (currentNode != null)
                {
                    if (currentNode.Tag is MbModel)
                    {
                        currentId = ((MbModel)currentNode.Tag).MbId;
                    }
                    else if (currentNode.Tag is MbNodeModel)
                    {
                        currentId = ((MbNodeModel)currentNode.Tag).Id;
                    }
                    else if (currentNode.Tag is SelfMbNodeModel)
                    {
                        currentId = ((SelfMbNodeModel)currentNode.Tag).Id;
                    }
                }

                // Set before the reload so the rebuilt tree uses the has-table fill mode.
                _fillType = FillType.HadTable;
                ReloadHasTableMbs(() => false, null);
                foreach (var treeNode in TreeNodeUtils.GetAllNodes(MBForHasTableTreeView))
                {
                    var tag = treeNode.Tag;
                    if ((tag is MbModel && ((MbModel)tag).MbId == currentId)
                        || (tag is MbNodeModel && ((MbNodeModel)tag).Id == currentId)
                        || (tag is SelfMbNodeModel && ((SelfMbNodeModel)tag).Id == currentId))
                    {
                        var selectedNode = treeNode;
                        this.Invoke(() =>
                        {
                            MBForHasTableTreeView.SetCurrentNode(selectedNode, true);
                        });
                        break;
                    }
                }
            }

            if (ClientLoginType.ReadOnly)
            {
                MbMenu.Enabled = false;
            }
            else
            {
                MbMenu.Enabled = true;
            }
        }

        /// <summary>
        /// Events for other view modes are ignored.
        /// </summary>
        void IEventHandler<OpenSearchFormEvent>.Handle(OpenSearchFormEvent @event)
        {
            if (@event.Mode == OpenSearchFormEvent.ViewMode.Mb)
            {
                this.Invoke(() =>
                {
                    OpenSearchForm();
                });
            }
        }

        #endregion

        #region 菜单

        /// <summary>
        /// Copies the one selected official table into a new root-level self-built template. A null
        /// or multi-node selection, a non-node tag, a folder or a node without CellInfoId each
        /// throws a BizException whose message is shown to the user.
        /// </summary>
        private void AddToTemplateTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedTreeNodes = this.MbTreeView.SelectedNodes;

            // A null SelectedNodes gives a null Count, which also fails this check.
            if (selectedTreeNodes?.Count != 1)
            {
                throw new BizException("当前功能不支持多节点添加至自建模板!");
            }

            var selected = selectedTreeNodes.FirstOrDefault();
            if (!(selected.Tag is MbNodeModel))
            {
                throw new BizException("当前选中的非表格节点，不支持添加至自建模板!");
            }

            var table = selected.Tag as MbNodeModel;
            if (table.NodeType == MbNodeType.Folder)
            {
                throw new BizException("当前选中的是目录，不支持添加至自建模板!");
            }

            if (!table.CellInfoId.HasValue)
            {
                throw new BizException("当前选中的节点暂无表格数据，请检查网络!");
            }

            // The cell bytes are read on the calling thread before the progress task starts. A
            // fetch failure therefore stops the action before anything is uploaded.
            byte[] cellData = GetCellData(table.CellInfoId.Value);
            // The new node goes after the existing root children; with 4 children the sort number
            // is 5.
            int sortNo = _selfRootTreeNode.Nodes.Count + 1;

            ProgressTaskForm.Start("正在添加表格至自建模板表格", false, (progressReport, checkCancel, f) =>
            {
                progressReport(-1, "");

                var addResult = AddToTemplateTable(cellData, sortNo, table);
                // The tree node is added on the UI thread, using the id and cell file id returned
                // by the server.
                this.Invoke(() =>
                {
                    // ParentNodeId is null, matching the root-level registration in
                    // AddToTemplateTable.
                    var newNode = this.MappingSelfNodeTreeNode(new SelfMbNodeModel()
                    {
                        Id = addResult.Id,
                        CellFileId = addResult.CellFileId,
                        NodeType = table.NodeType,
                        TableName = table.TableName,
                        TableNumber = table.TableNumber,
                        SortNo = sortNo,
                        Title = table.Title,
                        ParentNodeId = null
                    });

                    _selfRootTreeNode.Nodes.Add(newNode);
                    _selfNodes = this._commandSender.SendAndGetResult<List<SelfMbNodeModel>, GetNodesCommand>(new GetNodesCommand(), m => m.ReturnNodes) ?? new List<SelfMbNodeModel>();

                    // Selects the new node without the second argument that other callers pass as
                    // true.
                    MbTreeView.SetCurrentNode(newNode, false);
                });

                progressReport(100, "");
            }, null, null, null, _log, 500);
        }

        /// <summary>
        /// Requests an upload slot for a file named cell.data of the data's length, then PUTs the
        /// raw bytes to that URL through QCloudUtils. It registers a root-level self-built node
        /// pointing at the returned FilePath. Only when the server assigns a CellFileId does it
        /// store a Cell50-encrypted copy through SaveCellCommand. Each step uses the previous
        /// step's result, so the order cannot change.
        /// </summary>
        private AddNodeCommand.ResultModel AddToTemplateTable(byte[] cellData, int sortNo, MbNodeModel model)
        {
            var uploadInfo = _commandSender.SendAndGetResult<GetTempFileUploadInfoCommand.ResultModel, GetTempFileUploadInfoCommand>(new GetTempFileUploadInfoCommand()
            {
                FileName = $"cell.data",
                FileLength = cellData.Length
            }, m => m.ReturnResult);

            QCloudUtils.Put(uploadInfo.PutUrl, uploadInfo.Authorization, cellData);

            string cellFilePath = uploadInfo.FilePath;

            AddNodeCommand.ResultModel result = _commandSender.SendAndGetResult<AddNodeCommand.ResultModel, AddNodeCommand>(new AddNodeCommand()
            {
                NodeType = model.NodeType,
                Title = model.Title,
                TableName = model.TableName,
                TableNumber = model.TableNumber,
                ParentNodeId = null,
                SortNo = sortNo,
                CellFilePath = cellFilePath,
            }, m => m.ReturnResult);

            // Without a CellFileId nothing is cached, but the node result is still returned.
            if (result.CellFileId != null)
            {
                _commandSender.Send(new SaveCellCommand()
                {
                    CellFileId = result.CellFileId.Value,
                    CellData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.Cell50),
                });
            }

            return result;
        }

        /// <summary>
        /// Same selection checks and flow as the self-built table action, but the new node is a
        /// BaoYanDan-type entry at the root of the BaoYanDan tree.
        /// </summary>
        private void AddToTemplateBydToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedTreeNodes = this.MbTreeView.SelectedNodes;

            if (selectedTreeNodes?.Count != 1)
            {
                throw new BizException("当前功能不支持多节点添加至自建模板!");
            }

            var selected = selectedTreeNodes.FirstOrDefault();
            if (!(selected.Tag is MbNodeModel))
            {
                throw new BizException("当前选中的非表格节点，不支持添加至自建模板!");
            }

            var table = selected.Tag as MbNodeModel;
            if (table.NodeType == MbNodeType.Folder)
            {
                throw new BizException("当前选中的是目录，不支持添加至自建模板!");
            }

            if (!table.CellInfoId.HasValue)
            {
                throw new BizException("当前选中的节点暂无表格数据，请检查网络!");
            }

            byte[] cellData = GetCellData(table.CellInfoId.Value);
            // With 4 root children the new entry gets sort number 5.
            int sortNo = _baoYanDanMbRootTreeNode.Nodes.Count + 1;

            // The title is read before the progress task starts and reused for both registration
            // and the tree node.
            string cellTitle = table.Title;

            ProgressTaskForm.Start("正在添加表格至自建模板报验单", false, (progressReport, checkCancel, f) =>
            {
                progressReport(-1, "");

                var addResult = AddToTemplateByd(cellData, sortNo, cellTitle);
                this.Invoke(() =>
                {
                    var newNode = this.MappingBaoYanDanNodeTreeNode(new BaoYanDanModel()
                    {
                        CellCloudFileId = addResult.CellFileId,
                        Id = addResult.Id,
                        ParentId = null,
                        SortNo = sortNo,
                        Title = cellTitle,
                        Type = BaoYanDanType.BaoYanDan,
                    });

                    _baoYanDanMbRootTreeNode.Nodes.Add(newNode);
                    _baoYanDanNodes = this._commandSender.SendAndGetResult<List<BaoYanDanModel>, GetBaoYanDanListCommand>(new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList) ?? new List<BaoYanDanModel>();

                    MbTreeView.SetCurrentNode(newNode, false);
                });

                progressReport(100, "");
            }, null, null, null, _log, 500);
        }

        /// <summary>
        /// Same upload sequence as AddToTemplateTable, but it registers through AddBaoYanDanCommand
        /// with type BaoYanDan and a null parent. The encrypted copy goes to the BaoYanDan cell
        /// cache.
        /// </summary>
        private AddBaoYanDanCommand.ResultModel AddToTemplateByd(byte[] cellData, int sortNo, string title)
        {
            var uploadInfo = _commandSender.SendAndGetResult<GetTempFileUploadInfoCommand.ResultModel, GetTempFileUploadInfoCommand>(new GetTempFileUploadInfoCommand()
            {
                FileName = $"cell.data",
                FileLength = cellData.Length
            }, m => m.ReturnResult);

            QCloudUtils.Put(uploadInfo.PutUrl, uploadInfo.Authorization, cellData);

            var cellFilePath = uploadInfo.FilePath;

            var result = _commandSender.SendAndGetResult<AddBaoYanDanCommand.ResultModel, AddBaoYanDanCommand>(new AddBaoYanDanCommand()
            {
                Type = BaoYanDanType.BaoYanDan,
                ParentId = null,
                Title = title,
                SortNo = sortNo,
                CellFilePath = cellFilePath
            },
            m => m.ReturnResult);

            if (result.CellFileId != null)
            {
                _commandSender.Send(new SaveBaoYanDanMbCellCommand()
                {
                    CellFileId = result.CellFileId.Value,
                    CellData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.Cell50),
                });
            }

            return result;
        }

        #endregion

        #region 查找

        /// <summary>
        /// Keeps a single search dialog. A new one is created only when none exists or the last was
        /// disposed; otherwise the existing one is hidden and shown again, which brings it back in
        /// front of this owner.
        /// </summary>
        private void OpenSearchForm()
        {
            if (this._searchForm == null || this._searchForm.IsDisposed)
            {
                this._searchForm = new SearchMbDialog(this._commandSender, this._eventPublisher, this._logFactory);
                this._searchForm.StartPosition = FormStartPosition.CenterScreen;
                this._searchForm.Show(this);
            }
            else
            {
                this._searchForm.Hide();
                this._searchForm.Show(this);
            }
        }

        /// <summary>
        /// Filters the tree to the nodes whose title holds the keywords (with their folders) and
        /// hands each matching official and self-built node to the callbacks, official ones first,
        /// until CheckContinueFunc says stop.
        /// </summary>
        void ICommandHandler<SearchMbCommand>.Handle(SearchMbCommand command)
        {
            // Filters the tree and swaps the toolbar: show-all appears, while search and has-table
            // are hidden until the view is reset.
            this.Invoke(() =>
            {
                FillMb(FillType.Keywords, command.Keywords);
                ShowAllToolButton.Visible = true;
                SearchToolButton.Visible = false;
                HadTableToolButton.Visible = false;
            });
            // Matches are collected from the in-memory list after the tree refresh. The Contains
            // test is ordinal and case-sensitive.
            foreach (var node in _nodes.FindAll(m => m.Title.Contains(command.Keywords)))
            {
                // Only an explicit false stops the search; a missing function keeps it going.
                if (command.CheckContinueFunc?.Invoke() == false)
                {
                    return;
                }
                command.ReceiveSearchedMbCallback?.Invoke(node);
            }
            // Self-built nodes are reported only after every official match has been passed on,
            // and through their own callback.
            foreach (var node in _selfNodes.FindAll(m => m.Title.Contains(command.Keywords)))
            {
                if (command.CheckContinueFunc?.Invoke() == false)
                {
                    return;
                }
                command.ReceiveSearchedSelMbCallback?.Invoke(node);
            }
        }

        /// <summary>
        /// Brings the official or self-built node with this id into view, and makes it the current
        /// node (which opens it) when IsSel is set. The first node in tree order with the id wins.
        /// </summary>
        void ICommandHandler<ShowMbNodeByIdCommand>.Handle(ShowMbNodeByIdCommand command)
        {
            this.Invoke(() =>
            {
                foreach (var treeNode in TreeNodeUtils.GetAllNodes(MbTreeView))
                {
                    var tag = treeNode.Tag;
                    // Only node tags are matched here; template tags, which the has-table handlers
                    // also check, are skipped.
                    if ((tag is MbNodeModel && ((MbNodeModel)tag).Id == command.NodeId)
                        || (tag is SelfMbNodeModel && ((SelfMbNodeModel)tag).Id == command.NodeId))
                    {
                        treeNode.EnsureVisible();
                        if (command.IsSel)
                        {
                            MbTreeView.SetCurrentNode(treeNode, true);
                        }
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Adding tables from a template is turned off while a batch add runs and back on after it.
        /// </summary>
        void ICommandHandler<StartAddingMbCommand>.Handle(StartAddingMbCommand command)
        {
            this.Invoke(() =>
            {
                // The command's flag is applied as is, on the UI thread.
                AddTableMenu.Enabled = command.Enabled;
            });
        }

        #endregion
    }
}
