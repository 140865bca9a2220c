/*
 * Handles eight command types sent to the unit project form and turns each into dialogs, data
 * requests and tree updates. The add-package handler does the most: it checks that a project is
 * open and the trial limit allows it, then shows a part picker on the UI thread. It then builds
 * one table template per checked item and part behind a progress form, and uploads them on a
 * background thread while mirroring progress in PackageTreeView. The other handlers open the
 * project picker, reload the current project, or pass the selected tree nodes to CreateBao or
 * CreateYuan. A nested static helper writes table titles into a cell's attachment area.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using AxCELL50LibU;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using GarroRa.Commands;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.PageUrls;
using GarroRa.Commands.TablePackage;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common.Package;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Extensions;
using Newtonsoft.Json;
using BraroRia.Formulas;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm :
        ICommandHandler<ShowAddTableCommand>,
        ICommandHandler<FastAddTableCommand>,
        ICommandHandler<FastAddPackageCommand>,
        ICommandHandler<ShowAddPackageCommand>,
        ICommandHandler<ShowUnitProjectSelectCommand>,
        ICommandHandler<ReloadDataCommand>,
        ICommandHandler<ShowBuildBaoYanCommand>,
        ICommandHandler<ShowBuildYuanShiCommand>
    {
        void ICommandHandler<ShowAddTableCommand>.Handle(ShowAddTableCommand command)
        {
            // Passes the command's cell-data callback and fill flag to ShowAddTable unchanged.
            ShowAddTable(command.GetCellDataFunc, command.FillAllProjectInfo);
        }
        void ICommandHandler<FastAddTableCommand>.Handle(FastAddTableCommand command)
        {
            FastAddTable();
        }
        void ICommandHandler<FastAddPackageCommand>.Handle(FastAddPackageCommand command)
        {
            FastAddPackage();
        }


        void ICommandHandler<ShowAddPackageCommand>.Handle(ShowAddPackageCommand command)
        {
            // With no unit project open, this throws UnOpenUnitProjectException before any dialog
            // is shown or data is requested.
            if (_unitProject == null) throw new UnOpenUnitProjectException();

            // When TrialLimitReached returns true the handler returns silently, so no dialog is
            // shown and no error is raised.
            if (!TrialLimitReached())
            {
                // 为什么打开添加工序表格界面对话框先获取当前工序下关联表格数据
                // 而不是直接打开对话框，然后让对话框自己获取相关数据
                // 主要是为了减少开发量，否则对话框不能继承，需要自己完成所有功能
                var packageItems = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetCurrentPackageItemsCommand>(new GetCurrentPackageItemsCommand(),
                    m => m.ReturnCurrentPackageItems);

                // The check only fires for an empty list; a null result skips it, because
                // null?.Count compares as null, and is passed on to the dialog as null.
                if (packageItems?.Count == 0)
                    throw new BizException("当前工序下无任何关联表格, 无法新建");

                // Assigned inside the dialog lambda below and captured so the checked tables are
                // still available after Invoke returns.
                List<TablePackageItemModel> packageCheckedItemTables = null;

                // The dialog runs through Invoke so it is shown on the UI thread whatever thread
                // the handler runs on; the lambda returns the chosen part names, or null on
                // cancel.
                var parts = this.Invoke(() =>
                {
                    using (var dialog = new PartBuilderDialog4Package(PartBuilderDialog4Package.PackageHandleMode.Create, command.TablePackage, packageItems, null, null))
                    {
                        dialog.StartPosition = FormStartPosition.CenterParent;
                        dialog.Text = "新建工序表格：" + command.TablePackage.Name;
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            // On OK this also sets the form-wide isRefresh and isCopyResourceTable
                            // flags, and keeps only non-empty part names; for example ["A", "",
                            // "B"] becomes ["A", "B"].
                            packageCheckedItemTables = dialog.ReturnResult.PackageCheckedItemTables;
                            isRefresh = true;
                            isCopyResourceTable = false;
                            return dialog.ReturnResult.Parts.XFindAll(m => !string.IsNullOrEmpty(m));
                        }
                        return null;
                    }
                });
                // Cancel, a null list or a list with only empty names ends the handler here, and
                // nothing is created.
                if (!(parts?.Count > 0)) return;
                // The model copies the package's fields but keeps only the tables the user checked
                // as Items; Total is the part count and drives the progress bar percentage.
                var addingModel = new AddingModel("Folder")
                {
                    TablePackage = new TablePackageModel
                    {
                        Id = command.TablePackage.Id,
                        ParentId = command.TablePackage.ParentId,
                        Name = command.TablePackage.Name,
                        DBTablePackageId = command.TablePackage.DBTablePackageId,
                        Descript = command.TablePackage.Descript,
                        SortNo = command.TablePackage.SortNo,
                        IsHidden = command.TablePackage.IsHidden,
                        Items = packageCheckedItemTables
                    },
                    Current = 0,
                    Total = parts.Count
                };
                // The first lambda runs while the progress form is up, with -1 meaning no fixed
                // percentage, and builds every template; the second runs afterwards and starts the
                // upload thread.
                ProgressTaskForm.Start("正在初始化新建工序表格数据...", false, (progressReport, checkCancel, f) =>
                {
                    progressReport(-1, "");
                    // Both values are fixed here, so every template is created with autoFill on
                    // and the default random fill range.
                    var isWeiYi = true;
                    var randomFillRange = default(RandomFillingRangeType);
                    // One cell control is shared by all items; getCellFunc loads new content into
                    // it on each call, so the cell holds only the most recently requested
                    // template.
                    var cell = CellUtils.GetCell();
                    XFunc<AxCell, long, bool> getCellFunc = (mbNodeId, isOfficialMb) =>
                    {
                        var cellData = _commandSender.SendAndGetResult<byte[], GetMbNodeCellDataCommand>(new GetMbNodeCellDataCommand { MbNodeId = mbNodeId, OfficialMb = isOfficialMb }, m => m.ReturnCellData);
                        if (cellData != null)
                            CellUtils.SetContent(cell, cellData);
                        // When _gongLuEnabled is set, the attachment area of the loaded cell is
                        // filled with the titles of all checked items in this package.
                        if (_gongLuEnabled)
                            GongLuUtils.FillJianYanPiFuFuJian(_commandSender, cell, addingModel.TablePackage.Items);
                        return cell;
                    };
                    foreach (var nodeItem in addingModel.TablePackage.Items)
                    {
                        // Wraps the lookup per item so AddTableForFill2 can load the cell only
                        // when needed, using this item's node id and official flag.
                        XFunc<AxCell> getCell = () =>
                        {
                            var mbNodeId = nodeItem.MbNodeId;
                            var isOfficialMb = nodeItem.OfficialMb;
                            return getCellFunc(mbNodeId, isOfficialMb);
                        };

                        var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand { MbNodeId = nodeItem.MbNodeId, OfficialMb = nodeItem.OfficialMb }, m => m.ReturnInfo);

                        // If the template node info cannot be fetched, the item gets no templates;
                        // the upload loop later skips it because its keys are missing.
                        if (mb == null)
                            continue;
                        long? folderId = null;
                        // An item with a folder name goes into that folder under its node. The
                        // folder is matched in _folders by node id, official flag and name, and
                        // created with AddFolder if absent; without a name, folderId stays null.
                        if (!string.IsNullOrEmpty(nodeItem.MbFolderName))
                        {
                            var folder = _folders.Find(m => m.MbNodeId == nodeItem.MbNodeId && m.OfficialMb == nodeItem.OfficialMb && m.Name == nodeItem.MbFolderName);

                            if (folder != null) folderId = folder.Id;
                            else { folder = AddFolder(nodeItem.MbNodeId, nodeItem.OfficialMb, nodeItem.MbFolderName); folderId = folder.Id; }
                        }

                        // Numbering continues after the infos already in the same node and folder.
                        // For example, if the highest SortNo is 4 and the highest SerialNumber is
                        // 7, parts A and B get 5/8 and 6/9.
                        var infos = _infos.XFindAll(m => m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb && m.FolderId == folderId);
                        int sortNo, serialNumber;
                        if (infos?.Count > 0)
                        {
                            sortNo = CollectionUtils.Max(infos, m => m.SortNo) + 1;
                            serialNumber = CollectionUtils.Max(infos, m => m.SerialNumber) + 1;
                        }
                        else
                        {
                            sortNo = 1;
                            serialNumber = 1;
                        }
                        foreach (var part in parts)
                        {
                            var template = AddTableForFill2(mb, folderId, part, sortNo, serialNumber, getCell,
                                byCellFunc: null, ysCellFunc: null, autoFill: isWeiYi, randomRangeType: randomFillRange);

                            // The key pairs node id and part, for example node 12 and part "A"
                            // give "12-A"; the upload loop rebuilds the same key to find the
                            // template.
                            addingModel.Packages.Add(string.Format("{0}-{1}", nodeItem.MbNodeId, part), template);
                            sortNo++;
                            serialNumber++;
                        }
                    }
                    // Released only after every template has been built, since all of them share
                    // this one cell.
                    CellUtils.Release(cell);
                    progressReport(100, "");
                }, form =>
                {
                    // Disables further package adding until the finally block re-enables it, and
                    // registers the model in _addingTasks under the package id.
                    _commandSender.Send(new StartAddingPackageCommand { Enabled = false });
                    _addingTasks.Add(addingModel.TablePackage.Id, addingModel);
                    // For each part, the thread creates one package, uploads that part's template
                    // for every item, and links the results into the tree.
                    addingModel.Task = new Thread(() =>
                    {
                        try
                        {

                            foreach (var part in parts)
                            {
                                // The tree is touched only in package view and only while the
                                // package being built is the one on display; the placeholder
                                // TreeNode and progress bar show the progress.
                                if (!_isMbViewMode && _currentTablePackage != null && addingModel.TablePackage.Id == _currentTablePackage.Id)
                                {
                                    this.Invoke(() =>
                                    {
                                        if (!PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                            PackageTreeView.Nodes.Add(addingModel.TreeNode);
                                        AddingProgressBar.Value = NumberUtils.GetPercentage(addingModel.Current, addingModel.Total);
                                        AddingProgressBar.Visible = true;
                                    });
                                }
                                // Creates the package record for this part and maps it to a folder
                                // node that collects the uploaded info nodes.
                                var package = AddPackage(addingModel.TablePackage.Id, part);
                                var packageFolderNode = MappingPackageNode(package);

                                foreach (var nodeItem in addingModel.TablePackage.Items)
                                {
                                    var packageKey = string.Format("{0}-{1}", nodeItem.MbNodeId, part);
                                    if (!addingModel.Packages.ContainsKey(packageKey))
                                        continue;
                                    // Uploads the stored template, links the new info to the
                                    // package with AddPackageItem, and adds its node to the folder
                                    // node on the UI thread.
                                    var info = AddTableForUpload2(addingModel.Packages[packageKey]);
                                    AddPackageItem(package.Id, info.Id, info.MbNodeId);
                                    var infoNode = MappingPackageViewModeInfoNode(info);
                                    this.Invoke(() =>
                                    {
                                        packageFolderNode.Nodes.Add(infoNode);
                                    });
                                }
                                // This compares against the package being built, whichever package
                                // is currently shown.
                                if (addingModel.TablePackage.DBTablePackageId.HasValue)
                                {
                                    // The ids come from every checked item, including any whose
                                    // templates were skipped earlier.
                                    var mbIds = new List<long>();
                                    foreach (var item in addingModel.TablePackage.Items)
                                    {
                                        mbIds.Add(item.MbNodeId);
                                    }
                                    _commandSender.Send(new CompareTablePackageCommand
                                    {
                                        TBTablePackageId = addingModel.TablePackage.DBTablePackageId.Value,
                                        InfoPackageId = package.Id,
                                        MbNodeIds = mbIds
                                    });
                                }
                                // Swaps the placeholder, and any earlier node with the same name,
                                // for the new folder node so the same package does not appear
                                // twice.
                                if (!_isMbViewMode && _currentTablePackage != null && addingModel.TablePackage.Id == _currentTablePackage.Id)
                                {
                                    this.Invoke(() =>
                                    {
                                        if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                            PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                                        foreach (TreeNode fNode in PackageTreeView.Nodes)
                                        {
                                            if (fNode.Name == packageFolderNode.Name)
                                            {
                                                PackageTreeView.Nodes.Remove(fNode);
                                                break;
                                            }
                                        }
                                        PackageTreeView.Nodes.Add(packageFolderNode);
                                        // Current still holds this part's zero-based index,
                                        // because the increment comes after, so with Total 3 the
                                        // bar hides while the third part (Current 2) is being
                                        // finished.
                                        if (addingModel.Current >= addingModel.Total - 1)
                                            AddingProgressBar.Visible = false;
                                        // _isShowCurrent lets only the first finished package,
                                        // across concurrent adds, expand and select its first
                                        // child; it is reset in finally once no adding tasks
                                        // remain.
                                        if (!_isShowCurrent)
                                        {
                                            if (!packageFolderNode.IsExpanded)
                                                packageFolderNode.Expand();
                                            PackageTreeView.SetCurrentNode(packageFolderNode.Nodes[0]);
                                            _isShowCurrent = true;
                                        }
                                    });
                                }

                                addingModel.Current += 1;
                            }

                            // Published only after all parts finish; an exception jumps past it to
                            // the catch block.
                            _eventPublisher.Publish(new ChangeTablePackageUsedCountEvent { Id = addingModel.TablePackage.Id });

                        }
                        catch (Exception ex)
                        {
                            // Any exception stops the remaining parts; it is logged, the
                            // placeholder and progress bar are cleared, and the message is shown
                            // on the UI thread.
                            _log.Error(ex);
                            this.Invoke(() =>
                            {
                                if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                    PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                                AddingProgressBar.Visible = false;
                                MessageBox.Show(@"应用程序异常：" + ex.Message, @"异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            });
                        }
                        finally
                        {
                            // Runs on both success and failure: it re-enables adding, unregisters
                            // this task and resets _isShowCurrent when no tasks are left.
                            _commandSender.Send(new StartAddingPackageCommand { Enabled = true });
                            if (_addingTasks.ContainsKey(addingModel.TablePackage.Id))
                                _addingTasks.Remove(addingModel.TablePackage.Id);
                            if (_addingTasks.Count <= 0)
                                this._isShowCurrent = false;
                            // Only for the Bu, Zhi and Xiang node types, and only when the login
                            // is not read-only, the user is asked on the UI thread whether to
                            // summarise; OK sends ShowBuildCollectionCommand.
                            switch (command.MbType)
                            {
                                case MbNodeType.Bu:
                                case MbNodeType.Zhi:
                                case MbNodeType.Xiang:
                                    if (!ClientLoginType.ReadOnly)
                                    {
                                        this.Invoke(() =>
                                        {
                                            if (MessageBox.Show(this,
                                                @"是否进行汇总",
                                                @"提示",
                                                MessageBoxButtons.OKCancel) == DialogResult.OK)
                                            {
                                                _commandSender.SendAndGetResult<bool, ShowBuildCollectionCommand>(
                                                    new ShowBuildCollectionCommand(), m => true);
                                            }
                                        });
                                    }
                                    break;
                            }
                        }
                    });
                    // A background thread does not keep the process alive if the application exits
                    // during an upload.
                    addingModel.Task.IsBackground = true;
                    addingModel.Task.Start();
                }, default(ProgressTaskForm.ErrorHandler), default(ProgressTaskForm.CancelHandler), _log, 500);
            }
        }

        void ICommandHandler<ShowUnitProjectSelectCommand>.Handle(ShowUnitProjectSelectCommand command)
        {
            // The URL request and the dialog both run on the UI thread through Invoke.
            this.Invoke(() =>
            {
                var url = _commandSender.SendAndGetResult<string, GetUnitProjectsPageCommand>(new GetUnitProjectsPageCommand(), m => m.ReturnUrl);
                // The mode query value depends on whether the login is enterprise or personal and
                // is appended to the URL returned by GetUnitProjectsPageCommand.
                if (ClientLoginType.IsEnterpriseMode)
                {
                    url = url + "?mode=enterprise";
                }
                else
                {
                    url = url + "?mode=personal";
                }
                // When the user picks a project, OpenUnitProject receives a new model holding only
                // Id and Name, plus the chosen project's link settings.
                using (var dialog = new UnitProjectSelectForm(_commandSender, url, unitProject => OpenUnitProject(new UnitProjectModel { Id = unitProject.Id, Name = unitProject.Name }, unitProject.LinkSettings), _unitProjects))
                {
                    dialog.StartPosition = FormStartPosition.Manual;
                    // The dialog sits at the left edge of the screen, vertically centred on the
                    // mouse pointer as far as the screen's working area allows.
                    var area = Screen.FromPoint(Control.MousePosition).WorkingArea;
                    // With working area top 0 and bottom 1040, dialog height 600 and pointer Y
                    // 900: min(900 - 300, 1040 - 600) = 440, then max(0, 440) = 440.
                    dialog.Location = new Point(area.Left, Math.Max(area.Top, Math.Min(Control.MousePosition.Y - dialog.Height / 2, area.Bottom - dialog.Height)));
                    dialog.ShowDialog(this);
                }

            });

        }
        void ICommandHandler<ReloadDataCommand>.Handle(ReloadDataCommand command)
        {
            // Reopens the current project with the link contents stored at the last open.
            OpenUnitProject(_unitProject, _unitProjectLinkContents);
        }

        void ICommandHandler<ShowBuildBaoYanCommand>.Handle(ShowBuildBaoYanCommand command)
        {
            // In template view every selected InfoTreeView node is used; in package view only
            // selected nodes tagged with an InfoModel are used, so folder nodes are left out.
            MyTreeView treeView;
            var mbInfos = new List<TreeNode>();
            if (_isMbViewMode)
            {
                mbInfos = InfoTreeView.SelectedNodes;
                treeView = InfoTreeView;
            }
            else
            {
                treeView = PackageTreeView;
                foreach (TreeNode node in PackageTreeView.SelectedNodes)
                {
                    if (node.Tag is InfoModel)
                        mbInfos.Add(node);
                }
            }
            // The callback runs per finished node and reselects it only if it is still in the
            // tree; clearing the selection first makes SetCurrentNode apply again even when the
            // node is already current.
            CreateBao(mbInfos, node =>
            {
                this.Invoke(() =>
                {
                    if (treeView.Nodes.Find(node.Name, true)?.Length > 0)
                    {
                        if (treeView.CurrentNode == node)
                            treeView.SetCurrentNode(null);
                        treeView.SetCurrentNode(node);
                    }
                });
            });
        }

        void ICommandHandler<ShowBuildYuanShiCommand>.Handle(ShowBuildYuanShiCommand command)
        {
            // Mirrors the ShowBuildBaoYanCommand handler, but passes the nodes to CreateYuan.
            MyTreeView treeView;
            var mbInfos = new List<TreeNode>();
            if (_isMbViewMode)
            {
                mbInfos = InfoTreeView.SelectedNodes;
                treeView = InfoTreeView;
            }
            else
            {
                treeView = PackageTreeView;
                foreach (TreeNode node in PackageTreeView.SelectedNodes)
                {
                    if (node.Tag is InfoModel)
                        mbInfos.Add(node);
                }
            }
            CreateYuan(mbInfos, node =>
            {
                this.Invoke(() =>
                {
                    if (treeView.Nodes.Find(node.Name, true)?.Length > 0)
                    {
                        if (treeView.CurrentNode == node)
                            treeView.SetCurrentNode(null);
                        treeView.SetCurrentNode(node);
                    }
                });
            });
        }

        /// <summary>
        /// 公路模块的工序表格（本版本这两个方法只由本窗体调用）
        /// </summary>
        private static class GongLuUtils
        {
            /// <summary>
            /// 把工序中各表格的名称填入检验批表格的附件区域（单元格区域变量“附件[]”），表格没有这个区域时不填
            /// </summary>
            public static void FillJianYanPiFuFuJian(ICommandSender commandSender, AxCell cell, List<TablePackageItemModel> items)
            {
                // Each item is mapped to its template node's title through GetMbNodeInfoCommand;
                // missing info yields a null title, which FillFuJian drops.
                FillFuJian(cell, items?.Mapping(m => commandSender.SendAndGetResult(new GetMbNodeInfoCommand { MbNodeId = m.MbNodeId, OfficialMb = m.OfficialMb }, r => r.ReturnInfo)?.Title));
            }

            public static void FillJianYanPiFuFuJian(ICommandSender commandSender, AxCell cell, List<long> infoIds)
            {
                // Same as the overload above, but titles come from existing infos fetched through
                // GetInfoModelCommand.
                FillFuJian(cell, infoIds?.Mapping(id => commandSender.SendAndGetResult(new GetInfoModelCommand { InfoId = id }, r => r.ReturnInfo)?.Title));
            }

            private static void FillFuJian(AxCell cell, List<string> titles)
            {
                // Without the attachment area variable, or with no title list, the cell is left
                // unchanged.
                var area = CellUtils.GetAreaVarArea(cell, "附件[]");
                if (area == null || titles == null)
                {
                    return;
                }
                var positions = CellUtils.GetCellPositions(cell, area);
                // Empty and null titles are removed before pairing, so the filled positions have
                // no gaps.
                titles = titles.XFindAll(m => !string.IsNullOrEmpty(m));
                // Every position is written: titles in order, then blanks. With 5 positions and 3
                // titles, the last two are cleared; with 2 positions and 3 titles, the third title
                // is not written.
                for (var i = 0; i < positions.Count; i++)
                {
                    CellUtils.SetCellString(cell, positions[i], i < titles.Count ? titles[i] : string.Empty);
                }
            }
        }
    }
}
