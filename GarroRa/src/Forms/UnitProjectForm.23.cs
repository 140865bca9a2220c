/*
 * Serves the unit project form's command and event handlers, the package-check workflow, tree view
 * helpers and XML export. Queries such as GetInfoCellDataCommand and QueryInfoPackageCommand get
 * their answers written back into the command object. Open, close, node-change and refresh events
 * rebuild, clear or reload the info tree or package tree, depending on _isMbViewMode. The package
 * check runs in three steps: it compares the process's template nodes with the package items, lets
 * a dialog choose tables, then creates each table in a background progress task and adds the tree
 * nodes through Invoke. XML export sets shared TemplateUtils values before its dialog opens and
 * resets them afterwards.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Utils;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.InfoCells;
using GarroRa.Commands.Lis;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.Mains;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common.Package;
using GarroRa.Models;
using GarroRa.Utils;
using System.IO;
using GarroRa.Forms.Common;
using ExportDialog = GarroRa.Forms.Common.ExportDialog;
using GarroRa.Forms.Common.Signature;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Events.Mbs;
using BraroRia.Commands.Common;
using BraroRia.Formulas;
#endregion

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form,
        ICommandHandler<CloseUnitProjectCommand>,
        ICommandHandler<ShowAddTableCommand>,
        ICommandHandler<ShowAddPackageCommand>,
        ICommandHandler<ShowUnitProjectSelectCommand>,
        ICommandHandler<ReloadDataCommand>,
        ICommandHandler<ShowBuildBaoYanCommand>,
        ICommandHandler<ShowBuildYuanShiCommand>,
        ICommandHandler<ShowBuildCollectionCommand>,
        ICommandHandler<ShowUnitProjectInfoEditCommand>,
        ICommandHandler<TurnViewModeCommand>,
        ICommandHandler<GetInfoMbNodeIdsCommand>,
        ICommandHandler<GetInfoTablePackageIdsCommand>,
        ICommandHandler<OpenUnitProjectCommand>,
        ICommandHandler<PrintCommand>,
        ICommandHandler<ImportCommand>,
        ICommandHandler<ImportWbsCommand>,
        ICommandHandler<GetMbUsedCountCommand>,
        ICommandHandler<GetTablePackageUsedCountCommand>,
        ICommandHandler<GarroRa.Commands.UnitProjects.ShowProjectSettingFormCommand>,
        ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>,
        ICommandHandler<ExportCommand>,
        ICommandHandler<GetPrintNodesCommand>,
        ICommandHandler<GetImportNodesCommand>,
        ICommandHandler<GetImportTemplateNodesCommand>,
        ICommandHandler<GetImportWbsMbNodesCommand>,
        ICommandHandler<GetImportWbsPackageNodesCommand>,
        ICommandHandler<RefreshAllTableCommand>,
        ICommandHandler<ShowCurrentNodePropertyEditCommand>,
        ICommandHandler<FastAddTableCommand>,
        ICommandHandler<FastAddPackageCommand>,
        ICommandHandler<ExportSummaryCommand>,
        ICommandHandler<GetInfoModelCommand>,
        ICommandHandler<GetQrCodeContentCommand>,
        ICommandHandler<ChangeAuthorityCommand>,
        ICommandHandler<ShowInfoSelectorCommand>,
        ICommandHandler<GetCurrentViewModeCommand>,
        ICommandHandler<GetInfoCellDataCommand>,
        ICommandHandler<QueryInfoPackageCommand>,
        IEventHandler<ChangeMbNodeEvent>,
        IEventHandler<ChangePackageNodeEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<CloseUnitProjectEvent>,
        IEventHandler<UpdateCellEvent>,
        IEventHandler<RefreshDataEvent>
    {
        // Validates the request first. Ids must be positive and CellFileType must be a defined
        // InfoCellFileType, otherwise an ArgumentOutOfRangeException goes back to the sender.
        void ICommandHandler<GetInfoCellDataCommand>.Handle(GetInfoCellDataCommand command)
        {
            #region 提交性检查
            if (command.InfoId <= 0)
                throw new ArgumentOutOfRangeException("InfoId");
            if (command.FileId <= 0)
                throw new ArgumentOutOfRangeException("FileId");
            if (!EnumUtils.IsDefine<InfoCellFileType>(command.CellFileType))
                throw new ArgumentOutOfRangeException("CellFileType");
            #endregion

            // Handlers return void, so the cell bytes found by info id, file type and file id
            // travel back to the caller in command.ReturnCellData.
            command.ReturnCellData = GetFileData(command.InfoId, command.CellFileType, command.FileId);
        }
        void ICommandHandler<QueryInfoPackageCommand>.Handle(QueryInfoPackageCommand command)
        {
            // If _infoPackages has not been loaded, ReturnValue becomes null rather than an empty
            // list. Otherwise it holds every info package whose TablePackageId matches.
            command.ReturnValue = _infoPackages?.FindAll(m => m.TablePackageId == command.TablePackageId);
        }
        // Rebuilds only the tree that belongs to the current view mode; the other tree is left as
        // it is.
        void IEventHandler<OpenUnitProjectEvent>.Handle(OpenUnitProjectEvent @event)
        {
            if (_isMbViewMode)
            {
                LoadInfoTreeNodes();
            }
            else
            {
                LoadPackageTreeNodes();
            }
        }
        void IEventHandler<CloseUnitProjectEvent>.Handle(CloseUnitProjectEvent @event)
        {
            // Invoke runs the clearing on the form's UI thread, whichever thread publishes the
            // event.
            this.Invoke(() =>
            {
                InfoTreeView.Nodes.Clear();
                PackageTreeView.Nodes.Clear();
            });
        }
        void IEventHandler<UpdateCellEvent>.Handle(UpdateCellEvent @event)
        {
            // Ignores the event when no unit project is open, when the event belongs to another
            // unit project, or when the info id is not in _infos.
            if (_unitProject == null) return;
            if (_unitProject.Id != @event.UnitProjectId) return;
            InfoModel info = _infos.XFind(m => m.Id == @event.InfoId);
            if (info == null) return;
            // When a BaoYan date is held in _byDate, it is sent for this info before the file id
            // is recorded. This happens even if the switch below then throws for an unknown file
            // type.
            DateTime? byDate = _byDate;
            if (byDate != null)
            {
                _commandSender.Send(new UpdateBaoYanDateCommand
                {
                    InfoId = info.Id,
                    BaoYanDate = byDate
                });
            }
            // Stores the new file id on the InfoModel field that matches the cell file type, so
            // later GetFileData calls read the new file. For example, an event of type YuanShi
            // with NewCellFileId 77 sets info.YuanShiCellFileId to 77.
            switch (@event.CellFileType)
            {
                case InfoCellFileType.Table:
                    info.TableCellFileId = @event.NewCellFileId;
                    break;
                case InfoCellFileType.BaoYan:
                    info.BaoYanCellFileId = @event.NewCellFileId;
                    break;
                case InfoCellFileType.YuanShi:
                    info.YuanShiCellFileId = @event.NewCellFileId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CellFileType");
            }
            // In a read-only login only the in-memory id changes and nothing is saved. Otherwise
            // the new cell bytes are encrypted with the Xor version before SaveFileDataCommand
            // stores them under the new id.
            if (!ClientLoginType.ReadOnly)
            {
                _commandSender.Send(new SaveFileDataCommand
                {
                    FileId = @event.NewCellFileId,
                    FileData = SecurityHelper.EncryptCell(@event.NewCellData, SecurityHelper.EncryptCellVersion.Xor)
                });
            }
        }
        void IEventHandler<ChangeMbNodeEvent>.Handle(ChangeMbNodeEvent @event)
        {
            // Records the chosen template node first because LoadInfoTreeNodes builds the tree for
            // it. ShowAddingProgressBar is called after the tree is rebuilt.
            this._currentMbNode2 = @event.Node;
            LoadInfoTreeNodes();
            ShowAddingProgressBar();
        }
        void IEventHandler<ChangePackageNodeEvent>.Handle(ChangePackageNodeEvent @event)
        {
            // Both the package and its template node are stored before LoadPackageTreeNodes, which
            // rebuilds the package tree from them.
            this._currentTablePackage = @event.Package;
            this._currentTablePackageMbNode = @event.MbNode;
            LoadPackageTreeNodes();
            ShowAddingProgressBar();
        }

        void IEventHandler<RefreshDataEvent>.Handle(RefreshDataEvent @event)
        {
            // Reopens the currently held project with its current link contents, which reloads
            // everything OpenUnitProject loads.
            OpenUnitProject(_unitProject, _unitProjectLinkContents);
        }

        // Exactly which tree the open and refresh handlers rebuild depends on this flag. It starts
        // true, and the constructor sets it to true again.
        private bool _isMbViewMode = true;
        private bool _isPackageMode = false;
        private bool _isProjectMode = false;
        private bool _isWbsMode = false;

        private bool isCopyBy = false;//保证目录名称同表格长度相同
        private bool isCopyYs = false;//复制流程时使用
        private bool isSigned = false;//是否用于电子签章
        private bool isRefresh = false;//是否刷新流程python
        private bool isDelete = false;//是否是删除表格
        private bool isCopyResourceTable = false;//是表格是否在使用资源中
        private bool _signatureFormVisible = true; //判断编辑页面，是否展示右侧签章模块
        // Null means UpdateCellEvent sends no UpdateBaoYanDateCommand.
        private DateTime? _byDate = null;
        private Dictionary<long, AddingModel> _addingTasks = new Dictionary<long, AddingModel>();
        private bool _isShowCurrent = false;//针对公路地区是否展现树节点

        private string _yunNanCodeLink = "a122";
        private string _yunNanProjectLink = "a123";
        // Set once from the clock ticks when the form instance is created.
        long addingFileId = DateTime.Now.Ticks;
        // Stores the injected services and the start-up data without opening any project. The tree
        // views and the add and refresh buttons start hidden or disabled.
        public UnitProjectForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, long projectId,string projectInformationType, UnitProjectModel unitProject, Dictionary<string, string> initUnitProjectLinkContents,
            List<UnitProjectModel> unitProjects, string buyUrl, bool onTrail, int trialTimes, bool gongLuEnabled)
        {
            InitializeComponent();
            this._commandSender = commandSender;
            this._eventPublisher = eventPublisher;
            this._logFactory = logFactory;
            this._log = logFactory.Create<UnitProjectForm>();

            this._projectId = projectId;
            this._projectInformationType = projectInformationType;
            this._initUnitProject = unitProject;
            this._initUnitProjectLinkContents = initUnitProjectLinkContents;
            this._unitProjects = unitProjects;
            this._buyPageUrl = buyUrl;
            this._onTrail = onTrail;
            this._trialTimes = trialTimes;
            this._gongLuEnabled = gongLuEnabled;
            // InfoTreeView docks to the top, so its height comes from GetTreeViewHeight on resize,
            // while PackageTreeView fills the remaining space.
            InfoTreeView.Dock = DockStyle.Top;
            PackageTreeView.Dock = DockStyle.Fill;

            InfoTreeView.Visible = false;
            PackageTreeView.Visible = false;
            AddInfoToolButton.Enabled = false;
            AddPackageToolButton.Enabled = false;
            RefreshToolButton.Enabled = false;
            AddFolderToolButton.Enabled = false;
            _isMbViewMode = true;
            AddPackageToolButton.Visible = false;
            // A read-only login loses both tree context menus, matching the skipped save in
            // UpdateCellEvent.
            if (ClientLoginType.ReadOnly)
            {
                InfoMenu.Enabled = false;
                PackageMenu.Enabled = false;
            }

            // The action hands the cell to FillLinkDefaultContentCommand. The lookup function
            // reads _unitProjectLinkContents each time it is called, not when the form is built.
            // Three keys are remapped by _projectId and every other key is read as it is, so a
            // missing key throws KeyNotFoundException from the dictionary indexer.
            _cellFillProjectDefaultSettingAction = (cell, allFill) =>
            {
                _commandSender.Send(new FillLinkDefaultContentCommand()
                {
                    Cell = cell,
                    AllFill = allFill,
                    GetLinkFirstValueFunc = key =>
                    {
                        if (string.Equals("a415", key))
                        {
                            // For _projectId 1 this reads "a902", for 3 it reads "a916", and for
                            // any other value it reads "a915".
                            return _unitProjectLinkContents[_projectId == 1 ? "a902" : _projectId == 3 ? "a916" : "a915"];
                        }
                        else if (string.Equals("a416", key))
                        {
                            // For example, key "a416" with _projectId 3 reads "a917". If that
                            // value is null or empty, a single space is returned instead.
                            var supervisionSigner = _unitProjectLinkContents[_projectId == 1 ? "a902" : _projectId == 3 ? "a917" : "a916"];
                            return string.IsNullOrEmpty(supervisionSigner) ? " " : supervisionSigner;
                        }
                        else if (string.Equals("a515", key))
                        {
                            return _unitProjectLinkContents[_projectId == 1 ? "a902" : _projectId == 3 ? "a915" : "a914"];
                        }
                        else
                        {
                            return _unitProjectLinkContents[key];
                        }
                    }
                });
            };
        }

        private void InfoTreeView_Click(object sender, EventArgs e)
        {

        }

        // Accepts either a package folder node or a table node directly under one; a table node is
        // resolved to its parent folder. Before checking, it copies MbNodeId and the current node
        // text into every package item whose InfoId matches a child table, so the comparison uses
        // what the tree now shows.
        private void CheckPackageUpdateOrNotAndUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = PackageTreeView.CurrentNode;
            if (node.Tag is InfoPackageModel)
            {
                InfoPackageModel package = (InfoPackageModel)node.Tag;

                package.Items.ForEach(x =>
                {
                    // Every child is scanned for every package item, so the cost is items times
                    // children.
                    foreach (TreeNode child in node.Nodes)
                    {
                        if (child.Tag is InfoModel)
                        {
                            InfoModel infoModel = child.Tag as InfoModel;
                            if (x.InfoId == infoModel.Id)
                            {
                                x.MbNodeId = infoModel.MbNodeId;
                                x.NodeTitle = child.Text;
                            }
                        }
                    }
                });

                CheckPackageUpdateOrNotAndUpdate(node, package, node.Text);
            }
            else if (node.Tag is InfoModel)
            {
                // A table node with no parent folder has no package to check, so a BizException is
                // thrown.
                if (node.Parent != null)
                {
                    InfoPackageModel package = (InfoPackageModel)node.Parent.Tag;
                    package.Items.ForEach(x =>
                    {
                        foreach (TreeNode child in node.Parent.Nodes)
                        {
                            if (child.Tag is InfoModel)
                            {
                                InfoModel infoModel = child.Tag as InfoModel;
                                if (x.InfoId == infoModel.Id)
                                {
                                    x.MbNodeId = infoModel.MbNodeId;
                                    x.NodeTitle = child.Text;
                                }
                            }
                        }
                    });
                    CheckPackageUpdateOrNotAndUpdate(node.Parent, package, node.Parent.Text);
                }
                else
                {
                    throw new BizException("似乎有些错误");
                }
            }
            else
            {
                // Any other kind of tag is rejected with IndexOutOfRangeException.
                throw new IndexOutOfRangeException("node.Tag 超出范围");
            }
        }

        // Requires an open unit project. It fetches the current process's template nodes and stops
        // with a BizException when the list is empty or every node is already in the package.
        // Otherwise the Check-mode dialog picks the tables, and a progress task creates them under
        // folderNode.
        private void CheckPackageUpdateOrNotAndUpdate(TreeNode folderNode, InfoPackageModel package, string partName)
        {
            if (this._unitProject == null) throw new UnOpenUnitProjectException();
            List<UniteMbNodeModel> mbNodes = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetCurrentPackageItemsCommand>(new GetCurrentPackageItemsCommand(), m => m.ReturnCurrentPackageItems);
            if (mbNodes?.Count == 0) throw new BizException("当前工序下无任何关联表格, 无法新建");
            // For example, template nodes with ids 1, 2 and 3 against package items with MbNodeIds
            // 1 and 3 give newAddNodeCount 1, so the dialog is shown.
            int newAddNodeCount = 0;
            foreach (UniteMbNodeModel item in mbNodes)
            {
                bool isContain = false;
                package.Items.ForEach(x =>
                {
                    if (x.MbNodeId == item.Id)
                    {
                        isContain = true;
                    }
                });
                if (isContain == false)
                {
                    newAddNodeCount++;
                }
            }
            if (newAddNodeCount == 0) throw new BizException("当前工序检查后,无新增的关联表格,不需要进行新增");

            List<TablePackageItemModel> packageCheckedItemFinishedTables;
            using (PartBuilderDialog4Package dialog = new PartBuilderDialog4Package(PartBuilderDialog4Package.PackageHandleMode.Check, _currentTablePackage, mbNodes, package, partName))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Text = "检查工序新增并更新";
                // Cancelling the dialog returns before any table is created. The using block
                // disposes the dialog in both cases.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    packageCheckedItemFinishedTables = dialog.ReturnResult.PackageCheckedItemTables;
                }
                else
                {
                    return;
                }
            }

            // The first delegate does the work on the progress form. The following delegate
            // publishes ChangeTablePackageUsedCountEvent for _currentTablePackage so used counts
            // can be refreshed.
            DoubleProgressTaskForm.Start("正在更新工序表格", true,
                (progressReport, checkCancel, f) =>
                {
                    // This local hides the isRefresh field and is passed to AddTableWithFillInfo
                    // as true. A null randomFillingRangeType is passed along with it.
                    bool isRefresh = true;//是否启用关联刷新相关数据
                    RandomFillingRangeType? randomFillingRangeType = null;//是否随机填充
                    // Tree controls are only touched inside Invoke, because this delegate is run
                    // by the progress form rather than directly by the menu handler.
                    this.Invoke(() =>
                    {
                        PackageTreeView.SetCurrentNode(folderNode, true);

                    });
                    int maked = 0;
                    int makeNodeCount = packageCheckedItemFinishedTables.Count;
                    foreach (TablePackageItemModel checkedItem in packageCheckedItemFinishedTables)
                    {
                        progressReport(0, -1, "");

                        long mbNodeId = checkedItem.MbNodeId;
                        bool mbNodeOfficialMb = checkedItem.OfficialMb;
                        UniteMbNodeModel mbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand
                        {
                            MbNodeId = mbNodeId,
                            OfficialMb = mbNodeOfficialMb
                        }, m => m.ReturnInfo);
                        // An item whose template node cannot be found is skipped without
                        // incrementing maked, so the "n/total" text stays below the total.
                        if (mbNode == null) continue;//如果MbNode为Null继续下一个请求

                        byte[] mbNodeCellData = this._commandSender.SendAndGetResult<byte[], GetMbNodeCellDataCommand>(new GetMbNodeCellDataCommand
                        {
                            MbNodeId = mbNodeId,
                            OfficialMb = mbNodeOfficialMb
                        }, m => m.ReturnCellData);

                        long? folderId;
                        // Reuses a folder that matches the template node id, the official flag and
                        // the folder name, and creates one through AddFolder when none matches. A
                        // blank folder name gives a null folderId.
                        if (!string.IsNullOrEmpty(checkedItem.MbFolderName))
                        {
                            FolderModel folder = _folders.Find(m => m.MbNodeId == mbNodeId &&
                                                                              m.OfficialMb == mbNodeOfficialMb && m.Name == checkedItem.MbFolderName);
                            if (folder != null)
                            {
                                folderId = folder.Id;
                            }
                            else
                            {
                                folder = this.AddFolder(mbNodeId, mbNodeOfficialMb, checkedItem.MbFolderName);
                                folderId = folder.Id;
                            }
                        }
                        else
                        {
                            folderId = null;
                        }
                        // The table is created from the template's cell data with partName as its
                        // part name. AddPackageItem then links the new info to the package before
                        // its tree node is added.
                        InfoModel info = AddTableWithFillInfo(mbNode, folderId, partName, mbNodeCellData, isRefresh, randomFillingRangeType, null);

                        this.AddPackageItem(package.Id, info.Id, info.MbNodeId);
                        this.Invoke(() =>
                        {
                            TreeNode newNode = this.MappingPackageViewModeInfoNode(info);

                            folderNode.Nodes.Add(newNode);
                            if (!folderNode.IsExpanded)
                            {
                                folderNode.Expand();
                            }
                            PackageTreeView.SetCurrentNode(newNode, true);
                        });

                        maked++;
                        // For example, after 2 of 5 tables this reports the percentage for 2 out
                        // of 5 with the text "2/5".
                        progressReport(NumberUtils.GetPercentage(maked, makeNodeCount), -1, $"{maked}/{makeNodeCount}");
                        // Cancellation is checked after each finished table. Tables created so far
                        // remain, and returning here skips the comparison and the final 100
                        // report.
                        if (checkCancel())
                        {
                            return;
                        }
                        progressReport(100, 80, "");
                    }
                    // Runs only when the package is tied to a database table package. It sends
                    // every MbNodeId in _currentTablePackage.Items, not just the newly checked
                    // ones, together with this info package's id.
                    if (_currentTablePackage.DBTablePackageId.HasValue)
                    {
                        List<long> MbNodeIds = new List<long>();
                        foreach (var item in _currentTablePackage.Items)
                        {
                            MbNodeIds.Add(item.MbNodeId);
                        }
                        _commandSender.Send(new CompareTablePackageCommand()
                        {
                            TBTablePackageId = _currentTablePackage.DBTablePackageId.Value,
                            InfoPackageId = package.Id,
                            MbNodeIds = MbNodeIds


                        });
                    }
                    progressReport(100, 100, "");
                },
                f =>
                {
                    _eventPublisher.Publish(new ChangeTablePackageUsedCountEvent()
                    {
                        Id = _currentTablePackage.Id
                    });
                },
                null,
                f =>
                {
                }, log: _log);
        }

        private void ExpandNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = PackageTreeView.CurrentNode;
            if (node == null) return;
            node.Expand();
        }

        private void CollapseNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = PackageTreeView.CurrentNode;
            if (node == null) return;
            node.Collapse();
        }

        private void ExpandNodeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PackageTreeView.ExpandAll();
        }

        private void CollapseNodeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PackageTreeView.CollapseAll();
        }

        private void UnitProjectForm_Resize(object sender, EventArgs e)
        {
            InfoTreeView.Height = GetTreeViewHeight(InfoTreeView);
        }

        // Starts from the form height minus the toolbar height and 6. When there are more nodes
        // than rows fit in the tree's current height, the remainder is cut so whole rows fill it.
        // For example, 406 with ItemHeight 20, a 300-high tree (15 rows) and 20 nodes gives 406 -
        // 6 = 400; with 10 nodes, 406 is returned unchanged.
        private int GetTreeViewHeight(TreeView treeView)
        {
            int height = this.Height - TopTool.Height - 6;
            if (treeView.Nodes.Count > 0)
            {
                if (height % treeView.ItemHeight > 0 && treeView.Nodes.Count > treeView.Height / treeView.ItemHeight)
                {
                    height = height - height % treeView.ItemHeight;
                }
                return height;
            }
            else
            {
                return height;
            }
        }

        // Requires at least one selected node. Only nodes tagged with InfoModel are collected, so
        // folders and packages are ignored, and a selection without any tables still sends the
        // command with an empty list.
        private void PackageUploadSpaceLiMenuItem_Click(object sender, EventArgs e)
        {
            AddSpaceSelfExampleCommand command = new AddSpaceSelfExampleCommand();
            command.Infos = new List<InfoModel>();
            List<TreeNode> nodes = PackageTreeView.SelectedNodes;
            if ((nodes == null) || (nodes.Count <= 0))
            {
                throw new BizException("请选择节点");
            }
            foreach (var item in nodes)
            {
                if(item.Tag is InfoModel)
                command.Infos.Add((InfoModel)item.Tag);
            }
            _commandSender.Send(command);
            return;

        }

        private void OutputXmlMenu_Click(object sender, EventArgs e)
        {
            // Asks for any open cell to be saved before the export nodes and file data are read.
            this._commandSender.Send(new SaveCellIfOpenCommand());

            XFunc<List<ExportXmlDialog.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            // Children are mapped before the parent is filtered, so the child-count test sees the
            // already filtered children. User table nodes without XmlTemplateId are dropped, and
            // non-user or directory nodes left with no children are dropped too.
            mappingFunc = source =>//这里必须使用变量承载否则无法递归
            {
                List<ExportXmlDialog.NodeModel> ret = new List<ExportXmlDialog.NodeModel>();
                foreach (var item in source)
                {
                    ExportXmlDialog.NodeModel newItem = new ExportXmlDialog.NodeModel();
                    newItem.Checked = item.Checked;
                    newItem.Id = item.Id;
                    newItem.IsUser = item.IsUser;
                    newItem.NodeType = item.NodeType;
                    newItem.Title = item.Title;
                    newItem.XmlTemplateId = item.XmlTemplateId;
                    newItem.TableCellFileId = item.TableCellFileId;
                    newItem.BaoYanCellFileId = item.BaoYanCellFileId;
                    newItem.YuanShiCellFileId = item.YuanShiCellFileId;

                    newItem.ChildNodes = mappingFunc(item.ChildNodes);

                    // For example, a directory whose only child is a user table with no
                    // XmlTemplateId loses that child, is left with zero children, and is dropped
                    // as well.
                    if (newItem.IsUser && newItem.NodeType != ExportXmlDialog.NodeType.Directory)
                    {
                        if (!newItem.XmlTemplateId.HasValue)
                        {
                            continue;
                        }
                    }
                    if (newItem.IsUser == false || newItem.NodeType == ExportXmlDialog.NodeType.Directory)
                    {
                        if (newItem.ChildNodes.Count <= 0)
                        {
                            continue;
                        }
                    }
                    ret.Add(newItem);
                }
                return ret;
            };

            // TemplateUtils is used through static calls, so its values must be set before the
            // dialog reads them and reset after the dialog closes.
            this.SetTemplateSpecialFixedParameter();

            List<ExportXmlDialog.NodeModel> nodes = mappingFunc(GetExportNodes());
            // The dialog gets GetFileData, GetMbXmlTemplate and GetInfoSerialNumber as callbacks,
            // so it fetches cell data, templates and serial numbers on demand.
            using (ExportXmlDialog dialog = new ExportXmlDialog(_commandSender, _eventPublisher, _logFactory, nodes, this.GetFileData,
                GetMbXmlTemplate, GetInfoSerialNumber))
            {
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.ShowDialog(this);
            }

            //回收公共参数组件
            TemplateUtils.Reset();
        }

        // Needs an open _unitProject and loaded link contents. A missing link key throws
        // KeyNotFoundException from the dictionary indexer before the export dialog opens.
        private void SetTemplateSpecialFixedParameter()
        {
            // DWGCID is built from the unit project's numeric id as a string, converted with the
            // ToGuid extension.
            TemplateUtils.SetValue("DWGCID", _unitProject.Id.ToString().ToGuid());
            TemplateUtils.SetValue("DWGCMC", _unitProject.Name);
            //公共参数取值;
            TemplateUtils.SetValue("GCMC", _unitProjectLinkContents["a100"]);   //工程名称自定义单元链接
            TemplateUtils.SetValue("SGXKZH", _unitProjectLinkContents["a108"]); //施工许可证号自定义单元链接
            TemplateUtils.SetValue("GCBM", _unitProjectLinkContents["a122"]);   //工程编码自定义单元链接
             
            TemplateUtils.SetValue("DWGCBM", _unitProjectLinkContents["a123"]); //单位工程编码自定义单元链接
            TemplateUtils.SetValue("SGDW", _unitProjectLinkContents["a201"]);   //施工单位自定义单元链接
            TemplateUtils.SetValue("JLDW", _unitProjectLinkContents["a401"]);   //监理单位自定义单元链接
            TemplateUtils.SetValue("JSDW", _unitProjectLinkContents["a501"]);   //建设单位自定义单元链接
            TemplateUtils.SetValue("KCDW", _unitProjectLinkContents["a601"]);   //勘察单位自定义单元链接
            TemplateUtils.SetValue("SJDW", _unitProjectLinkContents["a701"]);   //设计单位自定义单元链接
        }
    }
}
