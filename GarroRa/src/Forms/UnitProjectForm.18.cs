/*
 * Drives the right-click menus of the table tree and the process-package tree, node double-click,
 * and a few toolbar buttons of the unit-project editing form. Each menu-opening handler cancels
 * the menu in read-only login mode or when no tagged node is current. Otherwise it chooses which
 * items show from the runtime type of the node's Tag, and for tables it asks the command bus for
 * the template node through GetMbNodeInfoCommand. Submenus for moving a table or copying to
 * another unit project are rebuilt on every opening from _folders and _unitProjects. The build and
 * clear handlers pass selected table nodes, in sorted order, to shared helpers, together with a
 * callback that reselects the node on the UI thread.
 */
#region 引用

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

using NY.Common;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Extensions;

using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Models;
using GarroRa.Utils;

using Utils = GarroRa.Utils;

#endregion

namespace GarroRa.Forms
{
    /// <summary>
    /// 编制单位工程窗体
    /// </summary>
    public partial class UnitProjectForm : Form
        , ICommandHandler<CloseUnitProjectCommand>
        , ICommandHandler<ShowAddTableCommand>
        , ICommandHandler<ShowAddPackageCommand>
        , ICommandHandler<ShowUnitProjectSelectCommand>
        , ICommandHandler<ReloadDataCommand>
        , ICommandHandler<ShowBuildBaoYanCommand>
        , ICommandHandler<ShowBuildYuanShiCommand>
        , ICommandHandler<ShowBuildCollectionCommand>
        , ICommandHandler<ShowUnitProjectInfoEditCommand>
        , ICommandHandler<TurnViewModeCommand>
        , ICommandHandler<GetInfoMbNodeIdsCommand>
        , ICommandHandler<GetInfoTablePackageIdsCommand>
        , ICommandHandler<OpenUnitProjectCommand>
        , ICommandHandler<PrintCommand>
        , ICommandHandler<ImportCommand>
        , ICommandHandler<ImportWbsCommand>
        , ICommandHandler<GetMbUsedCountCommand>
        , ICommandHandler<GetTablePackageUsedCountCommand>
        , ICommandHandler<ShowProjectSettingFormCommand>
        , ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>
        , ICommandHandler<ExportCommand>
        , ICommandHandler<GetPrintNodesCommand>
        , ICommandHandler<GetImportNodesCommand>
        , ICommandHandler<GetImportTemplateNodesCommand>
        , ICommandHandler<GetImportWbsMbNodesCommand>
        , ICommandHandler<GetImportWbsPackageNodesCommand>
        , ICommandHandler<RefreshAllTableCommand>
        , ICommandHandler<ShowCurrentNodePropertyEditCommand>
        , ICommandHandler<FastAddTableCommand>
        , ICommandHandler<FastAddPackageCommand>
        , ICommandHandler<ExportSummaryCommand>
        , ICommandHandler<GetInfoModelCommand>
        , ICommandHandler<GetQrCodeContentCommand>
        , ICommandHandler<ChangeAuthorityCommand>
        , ICommandHandler<ShowInfoSelectorCommand>
        , ICommandHandler<GetCurrentViewModeCommand>
        , ICommandHandler<GetInfoCellDataCommand>
        , ICommandHandler<QueryInfoPackageCommand>
        , IEventHandler<ChangeMbNodeEvent>
        , IEventHandler<ChangePackageNodeEvent>
        , IEventHandler<OpenUnitProjectEvent>
        , IEventHandler<CloseUnitProjectEvent>
        , IEventHandler<UpdateCellEvent>
        , IEventHandler<RefreshDataEvent>
    {
        #region 事件处理
        // Runs each time the table-tree menu is about to open, so every item's visibility is
        // recomputed from scratch for the node that is current at that moment.
        private void InfoMenu_Opening(object sender, CancelEventArgs e)
        {
            if (ClientLoginType.ReadOnly)
            {
                if (e != null)
                {
                    e.Cancel = true;
                }
                return;
            }

            // The signature item is only ever hidden here; nothing in this handler turns it back
            // on.
            if (!_signatureFormVisible)
            {
                InfoSignatureSettingMenuItem.Visible = false;
            }
            // The menu depends on the single current node, not on the multi-selection, although
            // the actions it triggers may work on the selection.
            var node = InfoTreeView.CurrentNode;
            if (node == null || node.Tag == null)
            {
                e.Cancel = true;
            }
            else
            {
                //----------菜单
                CreateTableMenu.Visible = false;
                CopyTableMenu.Visible = false;
                DeleteMenu.Visible = false;
                RenameMenu.Visible = false;
                BaoYanMenu.Visible = false;
                YuanShiMenu.Visible = false;
                CollectionMenu.Visible = false;
                MoveInfoToolMenu.Visible = false;
                CopyToUnitProjectMenuItem.Visible = false;
                OutputXmlMenuItem.Visible = ClientLoginType.AllowStructed;
                OutputPdfMenuItem.Visible = false;
                // Folder nodes offer create, delete, rename and copy-to-project, but no
                // table-specific items such as the build menus.
                if (node.Tag is FolderModel)
                {
                    CreateTableMenu.Visible = true;
                    DeleteMenu.Visible = true;
                    RenameMenu.Visible = true;
                    //复制到编制单位工程菜单
                    CopyToUnitProjectMenuItem.DropDownItems.Clear();
                    CopyToUnitProjectMenuItem.Visible = false;
                    // A null list makes the comparison false. For example, with three unit
                    // projects the submenu lists the two that are not currently open, and with
                    // only one project it stays hidden.
                    if (_unitProjects?.Count > 1)
                    {
                        CopyToUnitProjectMenuItem.Visible = true;
                        //加载目标编制单位工程
                        foreach (var unitProject in _unitProjects)
                        {
                            // The open unit project is skipped by Id, because copying a table into
                            // its own project is not offered.
                            if (unitProject.Id == _unitProject.Id)
                            {
                                continue;
                            }
                            var item = new ToolStripMenuItem();
                            item.Text = unitProject.Name;
                            // Each lambda captures that iteration's own unitProject variable, so
                            // every menu entry copies to its own target project.
                            item.Click += (a, b) =>
                            {
                                CopySelectedInfoToUnitProject(unitProject.Id, unitProject.Name);
                            };
                            CopyToUnitProjectMenuItem.DropDownItems.Add(item);
                        }
                    }
                }
                else if (node.Tag is InfoModel)
                {
                    var model = (InfoModel)node.Tag;
                    // Looks up the template node behind the table, so the menu can tell which
                    // table kind it is; mb may be null, which is why the checks below use ?. and
                    // then leave both optional menus hidden.
                    var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                        new GetMbNodeInfoCommand { MbNodeId = model.MbNodeId, OfficialMb = model.OfficialMb }
                        , m => m.ReturnInfo
                        );
                    CopyTableMenu.Visible = true;
                    DeleteMenu.Visible = true;
                    RenameMenu.Visible = true;
                    OutputPdfMenuItem.Visible = true;
                    BaoYanMenu.Visible = true;
                    // The original-record item is shown only for templates of node type Jian.
                    YuanShiMenu.Visible = mb?.NodeType == MbNodeType.Jian;
                    // The summary item is shown only for static (summary) tables, the same test
                    // the double-click handler uses.
                    CollectionMenu.Visible = MbNodeUtils.IsStaticTable(mb?.NodeType);
                    //表格移位菜单
                    MoveInfoToolMenu.DropDownItems.Clear();
                    MoveInfoToolMenu.Visible = false;
                    // Collects the folders bound to the same template node as this table; only
                    // these are offered as move targets.
                    var folders = _folders.FindAll(m => m.MbNodeId == mb?.Id);
                    if (folders.Count > 0)
                    {
                        // The move submenu is shown only when at least one matching folder exists;
                        // the root entry is always added first.
                        MoveInfoToolMenu.Visible = true;
                        //根目录菜单
                        {
                            var item = new ToolStripMenuItem();
                            item.Text = "（根目录）";
                            item.Click += (a, b) =>
                            {
                                // A null folder id moves the selected table out of any folder to
                                // the root.
                                MoveSelectedInfoToFolder(null);
                            };
                            MoveInfoToolMenu.DropDownItems.Add(item);
                        }
                        // Target folders are listed in SortNo order, so the submenu matches the
                        // folder order.
                        var sortedFolders = folders.OrderBy(_ => _.SortNo, true);
                        foreach (var folder in sortedFolders)
                        {
                            var item = new ToolStripMenuItem();
                            item.Text = folder.Name;
                            item.Click += (a, b) =>
                            {
                                MoveSelectedInfoToFolder(folder.Id);
                            };
                            MoveInfoToolMenu.DropDownItems.Add(item);
                        }
                    }
                    //复制到编制单位工程菜单
                    CopyToUnitProjectMenuItem.DropDownItems.Clear();
                    CopyToUnitProjectMenuItem.Visible = false;
                    if (_unitProjects?.Count > 1)
                    {
                        CopyToUnitProjectMenuItem.Visible = true;
                        //加载目标编制单位工程
                        foreach (var unitProject in _unitProjects)
                        {
                            if (unitProject.Id == _unitProject.Id)
                            {
                                continue;
                            }
                            var item = new ToolStripMenuItem();
                            item.Text = unitProject.Name;
                            item.Click += (a, b) =>
                            {
                                CopySelectedInfoToUnitProject(unitProject.Id, unitProject.Name);
                            };
                            CopyToUnitProjectMenuItem.DropDownItems.Add(item);
                        }
                    }
                }
                else
                {
                    // Any Tag that is neither a folder nor a table is treated as an error instead
                    // of opening a menu with stale items.
                    throw new Exception("节点数据类型超出范围");
                }
            }
        }

        // Menu-opening handler for the process-package tree, which holds package nodes with table
        // nodes beneath them; item visibility is set per node type on every opening.
        private void PackageMenu_Opening(object sender, CancelEventArgs e)
        {
            if (ClientLoginType.ReadOnly)
            {
                if (e != null)
                {
                    e.Cancel = true;
                }
                return;
            }

            if (!_signatureFormVisible)
            {
                PackageSignatureSettingMenuItem.Visible = false;
            }
            var node = PackageTreeView.CurrentNode;
            if (node == null || node.Tag == null)
            {
                e.Cancel = true;
            }
            else
            {
                //-------------菜单
                PackageOutputXmlMenuItem.Visible = ClientLoginType.AllowStructed;
                PackageOutputPdfMenuItem.Visible = false;
                // A package node gets package-level actions (print, copy, renumber, reorder, copy
                // to another project) and none of the per-table build actions.
                if (node.Tag is InfoPackageModel)
                {
                    //工序菜单
                    PackagePrintMenuItem.Visible = true;
                    PackageCollectMenuItem.Visible = false;
                    PackageBaoMenuItem.Visible = false;
                    PackageYuanMenuItem.Visible = false;
                    PackageCopyMenuItem.Visible = true;
                    PackageRemoveItemToolMenu.Visible = false;
                    PackageReNumberMenuItem.Visible = true;
                    PackageAdjustSortMenuItem.Visible = true;
                    //复制到编制单位工程菜单
                    PackageCopyToUnitProjectMenuItem.Visible = false;
                    PackageCopyToUnitProjectMenuItem.DropDownItems.Clear();
                    // Copy to another unit project is offered only when at least one other project
                    // exists; the current one is skipped by Id.
                    if (_unitProjects?.Count > 1)
                    {
                        PackageCopyToUnitProjectMenuItem.Visible = true;
                        //加载目标编制单位工程
                        foreach (var unitProject in _unitProjects)
                        {
                            if (unitProject.Id == _unitProject.Id)
                            {
                                continue;
                            }
                            var item = new ToolStripMenuItem();
                            item.Text = unitProject.Name;
                            item.Click += (a, b) =>
                            {
                                CopySelectedInfoPackageToUnitProject(unitProject.Id, unitProject.Name);
                            };
                            PackageCopyToUnitProjectMenuItem.DropDownItems.Add(item);
                        }
                    }
                }
                else if (node.Tag is InfoModel)
                {
                    var model = (InfoModel)node.Tag;
                    var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                        new GetMbNodeInfoCommand { MbNodeId = model.MbNodeId, OfficialMb = model.OfficialMb }
                        , m => m.ReturnInfo
                        );
                    PackagePrintMenuItem.Visible = false;
                    PackageCollectMenuItem.Visible = MbNodeUtils.IsStaticTable(mb?.NodeType);
                    PackageBaoMenuItem.Visible = true;
                    PackageYuanMenuItem.Visible = mb?.NodeType == MbNodeType.Jian;
                    PackageCopyMenuItem.Visible = false;
                    PackageRemoveItemToolMenu.Visible = true;
                    PackageReNumberMenuItem.Visible = false;
                    PackageAdjustSortMenuItem.Visible = false;
                    PackageOutputPdfMenuItem.Visible = true;
                    //复制到编制单位工程菜单
                    PackageCopyToUnitProjectMenuItem.Visible = false;
                }
                else
                {
                    // As in the table tree, an unexpected Tag type raises an exception.
                    throw new Exception("node.Tag值超出范围");
                }
            }
        }

        // Deletes every selected node in the package tree; the check rejects both a null and an
        // empty selection with a business message.
        private void PackageDeleteMenuItem_Click(object sender, EventArgs e)
        {
            var selectedNodes = PackageTreeView.SelectedNodes;
            if (!(selectedNodes?.Count > 0))
            {
                throw new BizException("请选择删除项");
            }
            DeletePackageNodes(selectedNodes);
        }

        // Takes the selected tables out of their package, and refuses to run when nothing is
        // selected.
        private void PackageRemoveItemToolMenu_Click(object sender, EventArgs e)
        {
            var nodes = PackageTreeView.SelectedNodes;
            if (!(nodes?.Count > 0))
            {
                throw new BizException("请选择要移出工序的表格");
            }

            RemovePackageItemNodes(nodes);
        }

        // Rename goes through the same command the command bus uses for editing the current node's
        // properties.
        private void PackageRenameMenuItem_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowCurrentNodePropertyEditCommand());
        }

        // Builds original records for the selected tables; package nodes in the selection are
        // filtered out, and the rest are sorted into tree order before processing.
        private void PackageYuanBuildMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>();
            foreach (var node in PackageTreeView.SelectedNodes)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortPackageTreeNode(nodes);
            // The callback may run off the UI thread, so it goes through Invoke.
            CreateYuan(nodes, node => this.Invoke(() =>
            {
                // Find searches the whole tree by node key; the node is reselected only if it is
                // still in the tree after the operation.
                var packageNodes = PackageTreeView.Nodes.Find(node.Name, true);
                if (packageNodes?.Length > 0)
                {
                    // When the node is already current, clearing first makes the following call a
                    // change from null rather than a repeat of the same node, so the display of
                    // that node is refreshed.
                    if (ReferenceEquals(PackageTreeView.CurrentNode, node))
                    {
                        PackageTreeView.SetCurrentNode(null);
                    }
                    PackageTreeView.SetCurrentNode(node);
                }
            }));
        }
        // Clears original records for the selected tables, with the same filtering, ordering and
        // reselect callback as the build handler above.
        private void PackageDeleteYuanMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>();
            foreach (var node in PackageTreeView.SelectedNodes)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortPackageTreeNode(nodes);
            ClearYuan(nodes, node => this.Invoke(() =>
            {
                var packageNodes = PackageTreeView.Nodes.Find(node.Name, true);
                if (packageNodes?.Length > 0)
                {
                    if (ReferenceEquals(PackageTreeView.CurrentNode, node))
                    {
                        PackageTreeView.SetCurrentNode(null);
                    }
                    PackageTreeView.SetCurrentNode(node);
                }
            }));
        }

        // Builds inspection records for the selected tables; only table nodes are kept, in tree
        // order.
        private void PackageBaoBuildMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>();
            foreach (var node in PackageTreeView.SelectedNodes)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortPackageTreeNode(nodes);
            CreateBao(nodes, node => this.Invoke(() =>
            {
                var packageNodes = PackageTreeView.Nodes.Find(node.Name, true);
                if (packageNodes?.Length > 0)
                {
                    if (ReferenceEquals(PackageTreeView.CurrentNode, node))
                    {
                        PackageTreeView.SetCurrentNode(null);
                    }
                    PackageTreeView.SetCurrentNode(node);
                }
            }));
        }

        // Clears inspection records for the selected tables; the reselect callback is the same
        // pattern used by the other build handlers.
        private void PackageDeleteBaoMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>();
            foreach (var node in PackageTreeView.SelectedNodes)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortPackageTreeNode(nodes);
            ClearBao(nodes, node => this.Invoke(() =>
            {
                var packageNodes = PackageTreeView.Nodes.Find(node.Name, true);
                if (packageNodes?.Length > 0)
                {
                    if (ReferenceEquals(PackageTreeView.CurrentNode, node))
                    {
                        PackageTreeView.SetCurrentNode(null);
                    }
                    PackageTreeView.SetCurrentNode(node);
                }
            }));
        }

        // Re-runs the summary for the current table in the package tree; a non-table node or an
        // unknown template node simply does nothing.
        private void PackageCollectMenuItem_Click(object sender, EventArgs e)
        {
            var node = PackageTreeView.CurrentNode;
            if (!(node.Tag is InfoModel))
            {
                return;
            }

            var info = (InfoModel)node.Tag;
            var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                new GetMbNodeInfoCommand { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }
                , m => m.ReturnInfo
                );
            if (mb == null)
            {
                return;
            }
            // After the summary finishes, the callback brings this form to the front, reselects
            // the node to show its new content and gives the tree focus.
            Collection(node, mb, node2 => this.Invoke(() =>
            {
                SetCurrentFormActive();
                if (ReferenceEquals(PackageTreeView.CurrentNode, node2))
                {
                    PackageTreeView.SetCurrentNode(null);
                }
                PackageTreeView.SetCurrentNode(node2);
                if (!PackageTreeView.Focused)
                {
                    PackageTreeView.Focus();
                }
            }));
        }

        // Opens the copy-package dialog for the current package node, after filling each package
        // item with the template id and display title of its table node.
        private void PackageCopyMenuItem_Click(object sender, System.EventArgs e)
        {
            var node = PackageTreeView.CurrentNode;
            if (!(node.Tag is InfoPackageModel))
            {
                return;
            }

            var model = (InfoPackageModel)node.Tag;
            // A package with an empty item list is rejected, because there would be nothing to
            // copy.
            if (model.Items?.Count == 0)
            {
                throw new BizException("当前该工序下并无任何实例表格可供复制");
            }
            // Each item is matched to a child node by comparing InfoId with the table's Id; an
            // item with no matching child keeps its previous MbNodeId and NodeTitle.
            model.Items.ForEach(x =>
            {
                foreach (TreeNode infoNode in node.Nodes)
                {
                    if (infoNode.Tag is InfoModel)
                    {
                        var infoModel = infoNode.Tag as InfoModel;
                        if (x.InfoId == infoModel.Id)
                        {
                            x.MbNodeId = infoModel.MbNodeId;
                            x.NodeTitle = infoNode.Text;
                        }
                    }
                }
            });
            ShowCopyPackage(model, node.Text);
        }

        // Prints all tables of the current package; a non-package node or a package with no tables
        // returns without showing anything.
        private void PackagePrintMenuItem_Click(object sender, System.EventArgs e)
        {
            var packageNode = PackageTreeView.CurrentNode;
            if (!(packageNode.Tag is InfoPackageModel))
            {
                return;
            }
            if (!(packageNode.Nodes.Count > 0))
            {
                return;
            }
            var items = new List<PackagePrintForm.NodeModel>();
            foreach (TreeNode childNode in packageNode.Nodes)
            {
                // The cast expects every child of a package node to be a table.
                var info = (InfoModel)childNode.Tag;
                var item = new PackagePrintForm.NodeModel
                {
                    Id = info.Id,
                    Title = childNode.Text,
                };
                // The file loaders are deferred: no cell data is read here, only when the print
                // form calls the function.
                item.GetTableCellFunc = () => GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
                // The original-record and inspection loaders are set only when the table has such
                // a file, so the print form sees null for tables without them.
                if (info.YuanShiCellFileId.HasValue)
                {
                    item.GetYuanCellFunc = () => GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value);
                }
                if (info.BaoYanCellFileId.HasValue)
                {
                    item.GetBaoCellFunc = () => GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value);
                }
                items.Add(item);
            }
            // The dialog is modal and is disposed when it closes.
            using (var frm = new PackagePrintForm(items, _commandSender, _eventPublisher))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }
        #endregion

        #region 节点双击
        // Double-clicking a table either re-runs its summary (static tables, after confirmation)
        // or copies the table; it is ignored in read-only mode and for folder or package nodes.
        private void InfoTreeView_TreeNodeDoubleClick(TreeNode node, EventArgs args)
        {
            if (ClientLoginType.ReadOnly)
            {
                return;
            }

            if (!(node.Tag is InfoModel))
            {
                return;
            }
            var info = (InfoModel)node.Tag;
            var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                new GetMbNodeInfoCommand { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }
                , m => m.ReturnInfo
                );
            // Without a template node the table kind cannot be decided, so nothing happens.
            if (mb == null)
            {
                return;
            }
            if (MbNodeUtils.IsStaticTable(mb.NodeType))
            {
                if (MessageBox.Show(this, "是否重新汇总？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                // The callback reselects the node in whichever tree is showing: the table tree in
                // template view mode, otherwise the package tree.
                Collection(node, mb, node2 => this.Invoke(() =>
                {
                    SetCurrentFormActive();
                    if (_isMbViewMode)
                    {
                        // Clearing first when the node is already current means the following call
                        // is a change from null, so the refreshed summary is shown.
                        if (ReferenceEquals(InfoTreeView.CurrentNode, node2))
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node2);
                        if (!InfoTreeView.Focused)
                        {
                            InfoTreeView.Focus();
                        }
                    }
                    else
                    {
                        if (ReferenceEquals(PackageTreeView.CurrentNode, node2))
                        {
                            PackageTreeView.SetCurrentNode(null);
                        }
                        PackageTreeView.SetCurrentNode(node2);
                        if (!PackageTreeView.Focused)
                        {
                            PackageTreeView.Focus();
                        }
                    }
                }));
            }
            else
            {
                // Every table that is not a static table is copied on double-click, without asking
                // first.
                CopyNode(node);
            }
        }
        #endregion

        #region 切换编制单位工程
        // Both switch buttons send the same command, so the project picker opens no matter which
        // toolbar was clicked.
        private void SwitchUnitProjectToolButton_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowUnitProjectSelectCommand());
        }

        private void SwitchUnitProjectToolButton2_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowUnitProjectSelectCommand());
        }
        #endregion

        #region 增加表格
        // When the current table-tree node is a folder, its id is passed so the new table goes
        // into that folder; any other node, or none, adds without a folder.
        private void AddInfoToolButton_Click(object sender, EventArgs e)
        {
            var sNode = InfoTreeView.CurrentNode;
            if (sNode != null && sNode.Tag is FolderModel)
            {
                var folderModel = (FolderModel)sNode.Tag;
                //指定所属文件夹
                ShowAddTable(null, false, folderModel.Id);
            }
            else
            {
                ShowAddTable(null, false);
            }
        }
        #endregion

        #region 增加工序
        // Does nothing until a table package is loaded; otherwise it asks for the add-process
        // dialog for that package.
        private void AddPackageToolButton_Click(object sender, EventArgs e)
        {
            if (_currentTablePackage != null)
            {
                _commandSender.Send(new ShowAddPackageCommand { TablePackage = _currentTablePackage });
            }
        }
        #endregion
    }
}
