/*
 * Copies tables from an existing info package into new package parts of this form, in three steps
 * that share one CopyPackageState. SelectParts shows a part-builder dialog, stores the chosen copy
 * options on the owning form and returns the non-empty part names. PrepareTables loads each source
 * table's cell files into one shared AxCell and builds an adding template for each template node
 * and part, keyed "MbNodeId-part" in addingModel.Packages. StartAdding runs a background thread
 * that creates each package, uploads the prepared tables and sends tree-view and progress-bar
 * changes to the UI thread through Invoke, while the form's _addingTasks, keyed by table package
 * id, tracks running copies. The smaller classes hold the same cell-loading, matching,
 * folder-refresh and error-display steps as methods, and LinkSettingsState reads link settings and
 * the first line of a link's content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Events;
using NY.Common.Extensions;
using NY.Common.FileDialogs;
using NY.Common.Utils;
using NYAppCommon.Forms;
using NYAppCommon.Forms.Common;
using NYAppCommon.Logics;
using NYAppCommon.Models;
using NYAppCommon.Services.Share;
using NYAppCommon.Utils;
using NYAppCommonV2.Commands.NotifyWindow;
using NYAppCommonV2.Commands.ShareFolders;
using NYAppCommonV2.Commands.UploadInfo;
using NYAppCommonV2.Events.ShareFolders;
using NYAppCommonV2.Models.ShareFolders;
using NYAppCommonV2.Utils;
using BraroRia;
using BraroRia.Formulas;
using GarroRa.Commands;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Apis.TablePriority;
using GarroRa.Commands.Apis.UnitProjects;
using GarroRa.Commands.Apis.Workflows;
using GarroRa.Commands.Base;
using GarroRa.Commands.Big;
using GarroRa.Commands.Builds;
using GarroRa.Commands.Converts;
using GarroRa.Commands.Directories;
using GarroRa.Commands.FillForms;
using GarroRa.Commands.InfoPackages;
using GarroRa.Commands.Infos;
using GarroRa.Commands.Info;
using GarroRa.Commands.Mains;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.Packages;
using GarroRa.Commands.Progresses;
using GarroRa.Commands.SubProjects;
using GarroRa.Commands.TablePackage;
using GarroRa.Commands.UnitProjects;
using GarroRa.Enums;
using GarroRa.Events.Fillings;
using GarroRa.Events.Folders;
using GarroRa.Events.Info;
using GarroRa.Events.Info.Bus;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.Projects;
using GarroRa.Events.StandardYsk;
using GarroRa.Events.UnitProjects;
using GarroRa.Events.UnitProjects.Bus;
using GarroRa.Forms.Common;
using GarroRa.Forms.Common.Ghost;
using GarroRa.Forms.Common.Infos;
using GarroRa.Forms.Common.Infos.Bus;
using GarroRa.Forms.Common.Package;
using GarroRa.Forms.Common.Table;
using GarroRa.Models;
using System.Threading.Tasks;
using GarroRa.Commands.Axis;
using GarroRa.Forms.Common.Axis;
using GarroRa.Forms.Editors;
using GarroRa.Forms.Folders;
using GarroRa.Forms.UnitProjects;
using GarroRa.Forms.UnitProjects.Bus.Infos;
using GarroRa.Forms.UnitProjects.Bus.Packages;
using GarroRa.Forms.UnitProjects.Gongs;
using GarroRa.Forms.UnitProjects.Wbses;
using GarroRa.Services;
using GarroRa.Utils;
using GarroRa.Model;
using System.Net.Http;
using GarroRa.Commands.CeKeYoujians;
using GarroRa.Events.UnitProjects.Infos;
using GarroRa.Models.CeKeYoujians;

namespace GarroRa.Forms {
    public partial class UnitProjectForm : Form, ICommandHandler<CloseUnitProjectCommand>, ICommandHandler<ShowAddTableCommand>,
        ICommandHandler<ShowAddPackageCommand>, ICommandHandler<ShowUnitProjectSelectCommand>, ICommandHandler<ReloadDataCommand>,
        ICommandHandler<ShowBuildBaoYanCommand>, ICommandHandler<ShowBuildYuanShiCommand>, ICommandHandler<ShowBuildCollectionCommand>,
        ICommandHandler<ShowUnitProjectInfoEditCommand>, ICommandHandler<TurnViewModeCommand>, ICommandHandler<GetInfoMbNodeIdsCommand>,
        ICommandHandler<GetInfoTablePackageIdsCommand>, ICommandHandler<OpenUnitProjectCommand>, ICommandHandler<PrintCommand>,
        ICommandHandler<ImportCommand>, ICommandHandler<ImportWbsCommand>, ICommandHandler<GetMbUsedCountCommand>, ICommandHandler<GetTablePackageUsedCountCommand>,
        ICommandHandler<ShowProjectSettingFormCommand>, ICommandHandler<RefreshDataCommand>, ICommandHandler<ExportCommand>,
        ICommandHandler<GetPrintNodesCommand>, ICommandHandler<GetImportNodesCommand>,ICommandHandler<GetImportTemplateNodesCommand>,
        ICommandHandler<GetImportWbsMbNodesCommand>,ICommandHandler<GetImportWbsPackageNodesCommand>,
        ICommandHandler<RefreshAllTableCommand>,ICommandHandler<ShowCurrentNodePropertyEditCommand>, ICommandHandler<FastAddTableCommand>,
        ICommandHandler<FastAddPackageCommand>, ICommandHandler<ExportSummaryCommand>, ICommandHandler<GetInfoModelCommand>,
        ICommandHandler<GetQrCodeContentCommand>,ICommandHandler<ChangeAuthorityCommand>, ICommandHandler<ShowInfoSelectorCommand>,
        ICommandHandler<GetCurrentViewModeCommand>,ICommandHandler<GetInfoCellDataCommand>, ICommandHandler<QueryInfoPackageCommand>,
        IEventHandler<ChangeMbNodeEvent>, IEventHandler<ChangePackageNodeEvent>, IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<CloseUnitProjectEvent>, IEventHandler<UpdateCellEvent>, IEventHandler<RefreshDataEvent> {

        private partial class mm {
            public List<TreeNode> nodes;
            public UnitProjectForm form;
            public Action<TreeNode> eachNodeBuildedCallback;
            public XFunc<SelectTableModel, SystemTableModel> selectTableFunc;
            public XFunc<List<AxesManageForm4CloudEdition.AxisModel4CloudEdition>> getAxesFunc;
            public Action<AxesManageForm4CloudEdition.DeleteAxisModel4CloudEdition> deleteAxisAction;
            public Action<AxesManageForm4CloudEdition.AddAxisModel4CloudEdition> addAxisAction;
            public Action<AxesManageForm4CloudEdition.UpdateAxisModel4CloudEdition> updateAxisAction;
            public XFunc<AxesManageForm> createAxesFormFunc;

        }

        // Per-copy state; owner is the form whose private fields are read and written by every
        // step here.
        private class CopyPackageState {
            public UnitProjectForm owner;
            public List<UniteMbNodeModel> packageItems;
            public InfoPackageModel package;
            public string originalPartName;
            public List<InfoPackageModel.ItemModel> packageCheckedItemFinishedTables;
            /// <summary>
            /// Iterated by both PrepareTables and StartAdding, so it must be assigned before either
            /// of them runs.
            /// </summary>
            public List<string> parts;
            /// <summary>
            /// Carries the source InfoPackage, the Packages dictionary filled by PrepareTables, the
            /// Current/Total counters, the placeholder TreeNode and the worker Thread.
            /// </summary>
            public AddingModel addingModel;
            /// <summary>
            /// Built on first use in StartAdding and reused for every later part, so each run reads
            /// addingModel.Current at the moment it executes.
            /// </summary>
            public XAction showProgressAction;
            public ThreadStart addingThreadStart;
            /// <summary>
            /// Returns null when the dialog is not closed with OK and leaves the owner untouched.
            /// On OK it also sets the owner's isCopyBy and isCopyYs flags, which getCellFunc reads
            /// later, sets isRefresh and clears isCopyResourceTable.
            /// </summary>
            public List<string> SelectParts() {
                // The dialog gets the form's current table package, the package items, the package
                // and the original part name; the using block disposes it once the result has been
                // read.
                using (var dialog = new PartBuilderDialog4Package(PartBuilderDialog4Package.PackageHandleMode.Copy, owner._currentTablePackage, packageItems, package, originalPartName)) {
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.Text = $"复制工序表格";
                    if (dialog.ShowDialog(owner) == DialogResult.OK) {
                        packageCheckedItemFinishedTables = dialog.ReturnResult.PackageCheckedItemFinishedTables;
                        owner.isCopyBy = dialog.ReturnResult.IsCopyBy;
                        owner.isCopyYs = dialog.ReturnResult.IsCopyYs;
                        owner.isRefresh = true;
                        owner.isCopyResourceTable = false;
                        // Blank names are dropped, so a result of "A", "", null and "B" becomes
                        // "A" and "B".
                        return dialog.ReturnResult.Parts.XFindAll(m => !string.IsNullOrEmpty(m));
                    }
                    return null;
                }
            }
            /// <summary>
            /// 添加填充表格方法
            /// </summary>
            public void PrepareTables(XAction<int, string> progressReport, XFunc<bool> checkCancel, Form f) {
                // Progress is reported only twice: -1 before any work and 100 after the shared
                // cell is released.
                progressReport(-1, "");
                // These two fixed values are passed unchanged to every AddTableForFill2 call
                // below.
                bool isNeedCheckDouble = false;
                RandomFillingRangeType randomFillingRangeType = RandomFillingRangeType.ByGlobalSheet;
                // A single cell is reused for every load; SetContent replaces its content, so a
                // returned cell holds only the most recently loaded file.
                AxCell cell = CellUtils.GetCell();
                // Table and any unlisted type always load the table file. BaoYan and YuanShi load
                // only when the matching copy flag from SelectParts is set and the info has that
                // file id; otherwise the function returns null and no content is set.
                XFunc<AxCell, InfoModel, InfoCellFileType> getCellFunc = (copyInfo, infoCellFileType) => {
                    byte[] fileData = null;
                    switch (infoCellFileType) {
                        case InfoCellFileType.Table:
                        default:
                            fileData = owner.GetFileData(copyInfo.Id, InfoCellFileType.Table, copyInfo.TableCellFileId);
                            break;
                        case InfoCellFileType.BaoYan:
                            if (owner.isCopyBy && copyInfo.BaoYanCellFileId.HasValue) {
                                fileData = owner.GetFileData(copyInfo.Id, InfoCellFileType.BaoYan, copyInfo.BaoYanCellFileId.Value);
                            }

                            break;
                        case InfoCellFileType.YuanShi:
                            if (owner.isCopyYs && copyInfo.YuanShiCellFileId.HasValue) {
                                fileData = owner.GetFileData(copyInfo.Id, InfoCellFileType.YuanShi, copyInfo.YuanShiCellFileId.Value);
                            }
                            break;
                    }
                    if (fileData != null) {
                        CellUtils.SetContent(cell, fileData);
                        // With _gongLuEnabled, the loaded cell is passed to
                        // GongLuUtils.FillJianYanPiFuFuJian together with the InfoId of each
                        // package item, or null when the package or its items are null.
                        if (owner._gongLuEnabled) {
                            GongLuUtils.FillJianYanPiFuFuJian(owner._commandSender, cell, addingModel.InfoPackage?.Items?.Mapping(m => m.InfoId));
                        }
                        return cell;
                    }
                    return null;
                };
                {
                    // For each package item the source info is found in owner._infos by InfoId.
                    // The three delegates capture that info and are handed to AddTableForFill2,
                    // which decides when they run.
                    foreach (var nodeItem in addingModel.InfoPackage.Items) {
                        var copyInfo = owner._infos.XFind(m => m.Id == nodeItem.InfoId);
                        XFunc<AxCell> tableCellFileAction = () => {
                            return getCellFunc(copyInfo, InfoCellFileType.Table);
                        };
                        XFunc<AxCell> baoYanCellFileAction = () => {
                            return getCellFunc(copyInfo, InfoCellFileType.BaoYan);
                        };
                        XFunc<AxCell> yuanShiCellFileAction = () => {
                            return getCellFunc(copyInfo, InfoCellFileType.YuanShi);
                        };
                        // The template node is resolved by command from the source info's MbNodeId
                        // and OfficialMb; an item whose template resolves to null is skipped, so
                        // it gets no Packages entry and StartAdding skips it as well.
                        var mb = owner._commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                            new GetMbNodeInfoCommand {
                                MbNodeId = copyInfo.MbNodeId,
                                OfficialMb = copyInfo.OfficialMb
                            }, m => m.ReturnInfo);
                        if (mb == null) {
                            continue;
                        }
                        int sortNo, serialNumber;
                        // New tables are numbered after the existing infos that share the
                        // template, the OfficialMb flag and the folder of the source info.
                        var sameInfos =
                            owner._infos.XFindAll(
                                m =>
                                    m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb && m.FolderId == copyInfo.FolderId);
                        // Example: existing SortNo 3 and 5 with SerialNumber 2 and 4 give the
                        // first part sortNo 6 and serialNumber 5, and the second part 7 and 6.
                        // With no matching infos, numbering starts at 1.
                        if (sameInfos?.Count > 0) {
                            sortNo = sameInfos.Max(m => m.SortNo) + 1;
                            serialNumber = sameInfos.Max(m => m.SerialNumber) + 1;
                        }
                        else {
                            sortNo = 1;
                            serialNumber = 1;
                        }
                        // One template is built per part. Its key joins the item's MbNodeId and
                        // the part name, so MbNodeId 42 with part "A" gives "42-A", the key
                        // StartAdding looks up.
                        foreach (var part in parts) {
                            var addingTemplateModel = owner.AddTableForFill2(mb, copyInfo.FolderId, part, sortNo, serialNumber, tableCellFileAction, baoYanCellFileAction,
                                yuanShiCellFileAction, isNeedCheckDouble, randomFillingRangeType);
                            addingModel.Packages.Add($"{nodeItem.MbNodeId}-{part}", addingTemplateModel);
                            sortNo++;
                            serialNumber++;
                        }
                    }
                }
                // The shared cell is released only after every item and part has been prepared.
                CellUtils.Release(cell);
                progressReport(100, "");
            }

            /// <summary>
            /// Sends StartAddingPackageCommand with Enabled false, then registers this copy in
            /// _addingTasks under the table package id. The finally block of the worker is where
            /// adding is enabled again and the entry removed.
            /// </summary>
            public void StartAdding(Form form) {
                owner._commandSender.Send(new StartAddingPackageCommand {
                    Enabled = false
                });
                owner._addingTasks.Add(addingModel.InfoPackage.TablePackageId, addingModel);
                // Captured before the thread starts, so the compare step uses the table package
                // that was current when copying began, even if the user selects another one
                // meanwhile.
                var copiedTablePackage = owner._currentTablePackage;
                // Each part is handled in turn: create the package, add its prepared tables, run
                // the compare when linked, refresh the tree, then advance Current.
                addingModel.Task = new Thread(()=> {
                    try {
                        foreach (var part in parts) {
                            // Progress UI appears only in package view and only while the package
                            // being filled is the one on display. The check is repeated for each
                            // part, so switching views during a copy stops the UI updates for the
                            // parts after it.
                            if (!owner._isMbViewMode && owner._currentTablePackage != null &&
                                addingModel.InfoPackage.TablePackageId == owner._currentTablePackage.Id) {
                                // Invoke blocks the worker until the UI thread has run the
                                // delegate, so the placeholder node and the bar are in place
                                // before the part is processed.
                                owner.Invoke(showProgressAction ?? (showProgressAction = new XAction(() => {
                                    if (!owner.PackageTreeView.Nodes.Contains(addingModel.TreeNode)) {
                                        owner.PackageTreeView.Nodes.Add(addingModel.TreeNode);
                                    }
                                    //左下角添加包进度增加
                                    owner.AddingProgressBar.Value = NumberUtils.GetPercentage(addingModel.Current, addingModel.Total);
                                    owner.AddingProgressBar.Visible = true;
                                })));
                            }
                            // The new package's tree node is built before any table exists and
                            // receives an info node for each table added below.
                            var package = owner.AddPackage(addingModel.InfoPackage.TablePackageId, part, null);
                            var packageFolderNode = owner.MappingPackageNode(package);
                            // Items are processed in SortNo order, so the info nodes are appended
                            // to the folder node in that order.
                            foreach (var m in addingModel.InfoPackage.Items.OrderBy(m => m.SortNo, true)) {
                                // The lookup uses the same key built in PrepareTables; items
                                // without a prepared entry for this part are skipped.
                                if (!addingModel.Packages.ContainsKey($"{m.MbNodeId}-{part}")) {
                                    continue;
                                }
                                // The prepared template becomes an info, which is linked to the
                                // package by id and template id; its tree node is attached through
                                // Invoke so the change happens on the UI thread.
                                var info = owner.AddTableForUpload2(addingModel.Packages[$"{m.MbNodeId}-{part}"]);
                                owner.AddPackageItem(package.Id, info.Id, info.MbNodeId);
                                var infoNode = owner.MappingPackageViewModeInfoNode(info);
                                owner.Invoke(new XAction(() => {
                                    packageFolderNode.Nodes.Add(infoNode);
                                }));
                            }

                            // The compare command runs only when the table package current at
                            // start is linked to a database table package. It receives the
                            // template ids of every item in that package.
                            if (copiedTablePackage != null && copiedTablePackage.DBTablePackageId.HasValue) {
                                var mbNodeIds = new List<long>();
                                foreach (var packageItem in copiedTablePackage.Items) {
                                    mbNodeIds.Add(packageItem.MbNodeId);
                                }
                                owner._commandSender.Send(new CompareTablePackageCommand() {
                                    TBTablePackageId = copiedTablePackage.DBTablePackageId.Value, // 优先级对比用的
                                    InfoPackageId = package.Id, //包名对比用的
                                    MbNodeIds = mbNodeIds//表名对比用的
                                });
                            }
                            // The same view check as above decides whether the finished folder is
                            // shown in the tree.
                            if (!owner._isMbViewMode && owner._currentTablePackage != null &&
                                addingModel.InfoPackage.TablePackageId == owner._currentTablePackage.Id) {
                                owner.Invoke(new XAction(() => {
                                    if (owner.PackageTreeView.Nodes.Contains(addingModel.TreeNode)) {
                                        owner.PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                                    }
                                    // Any top-level node with the same Name as the new folder node
                                    // is removed first, so the folder appears once, at the end of
                                    // the list.
                                    foreach (TreeNode node in owner.PackageTreeView.Nodes) {
                                        if (node.Name == packageFolderNode.Name) {
                                            owner.PackageTreeView.Nodes.Remove(node);
                                            break;
                                        }
                                    }
                                    owner.PackageTreeView.Nodes.Add(packageFolderNode);
                                    // Current is raised only after this check, so with Total 3 the
                                    // bar is hidden while handling the part where Current is 2.
                                    if (addingModel.Current >= addingModel.Total - 1) {
                                        owner.AddingProgressBar.Visible = false;
                                    }
                                    // _isShowCurrent lets only the first finished folder, across
                                    // all running copies, be expanded and have its first table
                                    // selected; it is cleared in finally once no copies remain.
                                    if (!owner._isShowCurrent) {
                                        if (!packageFolderNode.IsExpanded) {
                                            packageFolderNode.Expand();
                                        }

                                        // Nodes[0] is the first table added for this part.
                                        owner.PackageTreeView.SetCurrentNode(packageFolderNode.Nodes[0], true);
                                        owner._isShowCurrent = true;
                                    }
                                }));
                            }
                            addingModel.Current++;
                        }
                        
                    }
                    catch (Exception e) {
                        owner._log.Error(e);
                        owner.Invoke(new XAction(() => {
                            if (owner.PackageTreeView.Nodes.Contains(addingModel.TreeNode)) {
                                owner.PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                            }
                            owner.AddingProgressBar.Visible = false;
                            MessageBox.Show("应用程序异常：" + e.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }));
                    } finally {
                        owner._commandSender.Send(new StartAddingPackageCommand() {
                            Enabled = true
                        });
                        if (owner._addingTasks.ContainsKey(addingModel.InfoPackage.TablePackageId)) {
                            owner._addingTasks.Remove(addingModel.InfoPackage.TablePackageId);
                        }
                        // Once the last running copy ends, the next copy selects its first table
                        // again.
                        if (owner._addingTasks.Count <= 0) {
                            owner._isShowCurrent = false;
                        }
                    }
                });
                // A background thread does not keep the process running when the application
                // exits.
                addingModel.Task.IsBackground = true;
                addingModel.Task.Start();
            }

        }

        private partial class kq {
            /// <summary>
            /// Splits the link content on the carriage-return and line-feed characters, dropping
            /// empty pieces, so "\r\nTitle\r\nBody" gives "Title"; the result is null when the
            /// content is null or contains only line breaks.
            /// </summary>
            internal string GetFirstLine(string linkCode)
            {
                var linkContent = getLinkContentFunc.Invoke(linkCode);
                var arr = linkContent?.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var text = arr?.FirstOrDefault();
                return text;
            }
        }

        // Holds the link-id-to-setting map and the function that returns a link's content by code.
        private class LinkSettingsState {
            public Dictionary<string, string> toUnitProjectLinkAndSettings;
            public XFunc<string, string> getLinkContentFunc;
            public XFunc<string, string> cachedFunc1;
            public XFunc<string, string> cachedFunc2;
            public XFunc<string, string> cachedFunc3;
            /// <summary>
            /// Returns the stored setting for a known link id and null for an id that is not in the
            /// map.
            /// </summary>
            internal string GetLinkSetting(string linkId) {
                if (toUnitProjectLinkAndSettings.ContainsKey(linkId)) {
                    return toUnitProjectLinkAndSettings[linkId];
                }
                return null;
            }

            /// <summary>
            /// Uses the same split and first-line rule as the method above; GetFirstLine2 and
            /// GetFirstLine3 below give the same result for the same code.
            /// </summary>
            internal string GetFirstLine(string linkCode) {
                var linkContent = getLinkContentFunc.Invoke(linkCode);
                var arr = linkContent?.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var text = arr?.FirstOrDefault();
                return text;
            }

            internal string GetFirstLine2(string linkCode) {
                var linkContent = getLinkContentFunc.Invoke(linkCode);
                var arr = linkContent?.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var text = arr?.FirstOrDefault();
                return text;
            }

            internal string GetFirstLine3(string linkCode) {
                var linkContent = getLinkContentFunc.Invoke(linkCode);
                var arr = linkContent?.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var text = arr?.FirstOrDefault();
                return text;
            }
        }

        // Loads a source info's cell file into the shared cell using the same rules as getCellFunc
        // in PrepareTables, reading the copy flags and the gongLu switch from state.owner.
        private class CellLoader {
            public AxCell cell;
            public UnitProjectForm.CopyPackageState state;
            /// <summary>
            /// Returns the shared cell filled with the file, or null when BaoYan or YuanShi is not
            /// copied or the info has no such file id.
            /// </summary>
            internal AxCell LoadCell(InfoModel copyInfo, InfoCellFileType infoCellFileType) {
                byte[] fileData = null;
                switch (infoCellFileType) {
                    case InfoCellFileType.Table:
                    default:
                        fileData = state.owner.GetFileData(copyInfo.Id, InfoCellFileType.Table, copyInfo.TableCellFileId);
                        break;
                    case InfoCellFileType.BaoYan:
                        if (state.owner.isCopyBy && copyInfo.BaoYanCellFileId.HasValue) {
                            fileData = state.owner.GetFileData(copyInfo.Id, InfoCellFileType.BaoYan, copyInfo.BaoYanCellFileId.Value);
                        }
                        break;
                    case InfoCellFileType.YuanShi:
                        if (state.owner.isCopyYs && copyInfo.YuanShiCellFileId.HasValue) {
                            fileData = state.owner.GetFileData(copyInfo.Id, InfoCellFileType.YuanShi, copyInfo.YuanShiCellFileId.Value);
                        }
                        break;
                }
                if (fileData != null) {
                    CellUtils.SetContent(cell, fileData);
                    if (state.owner._gongLuEnabled) {
                        GongLuUtils.FillJianYanPiFuFuJian(state.owner._commandSender, cell, state.addingModel.InfoPackage?.Items?.Mapping(m => m.InfoId));
                    }
                    return cell;
                }
                return null;
            }
        }

        // Holds the cell-loading delegate so that each ItemMatcher can reach the same function.
        private class CellFuncHolder {
            public XFunc<AxCell, InfoModel, InfoCellFileType> getCellFunc;
        }

        private class ItemMatcher {
            public InfoPackageModel.ItemModel nodeItem;
            public UnitProjectForm.CellFuncHolder cellFuncHolder;
            /// <summary>
            /// Matches the source info of a package item by its InfoId.
            /// </summary>
            internal bool IsCopyInfo(InfoModel m) => m.Id == nodeItem.InfoId;
        }

        // Binds one source info and its template node to the loading delegate.
        private class InfoCellLoaders {
            public InfoModel copyInfo;
            public UniteMbNodeModel mb;
            public UnitProjectForm.ItemMatcher itemMatcher;
            /// <summary>
            /// Each Load method calls the shared delegate with a fixed file type, so it returns
            /// null under the same conditions the delegate does.
            /// </summary>
            internal AxCell LoadTableCell() {
                return itemMatcher.cellFuncHolder.getCellFunc(copyInfo, InfoCellFileType.Table);
            }

            internal AxCell LoadBaoYanCell() {
                return itemMatcher.cellFuncHolder.getCellFunc(copyInfo, InfoCellFileType.BaoYan);
            }
            internal AxCell LoadYuanShiCell() {
                return itemMatcher.cellFuncHolder.getCellFunc(copyInfo, InfoCellFileType.YuanShi);
            }

            /// <summary>
            /// Selects the infos used for numbering: same template id, same OfficialMb flag and
            /// same folder as the source info.
            /// </summary>
            internal bool IsSameFolderInfo(InfoModel m) => m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb && m.FolderId == copyInfo.FolderId;
        }

        private class PackageFolderUpdater {
            public TreeNode packageFolderNode;
            public UnitProjectForm.CopyPackageState state;
            /// <summary>
            /// Performs the same tree refresh as the inline step in StartAdding and must run on the
            /// UI thread; it needs at least one child under packageFolderNode when it selects the
            /// first table.
            /// </summary>
            internal void ShowPackageFolder() {
                if (state.owner.PackageTreeView.Nodes.Contains(state.addingModel.TreeNode)) {
                    state.owner.PackageTreeView.Nodes.Remove(state.addingModel.TreeNode);
                }
                foreach (TreeNode node in state.owner.PackageTreeView.Nodes) {
                    if (node.Name == packageFolderNode.Name) {
                        state.owner.PackageTreeView.Nodes.Remove(node);
                        break;
                    }
                }
                state.owner.PackageTreeView.Nodes.Add(packageFolderNode);
                if (state.addingModel.Current >= state.addingModel.Total - 1) {
                    state.owner.AddingProgressBar.Visible = false;
                }
                if (!state.owner._isShowCurrent) {
                    if (!packageFolderNode.IsExpanded) {
                        packageFolderNode.Expand();
                    }

                    state.owner.PackageTreeView.SetCurrentNode(packageFolderNode.Nodes[0], true);
                    state.owner._isShowCurrent = true;
                }
            }
        }

        private class InfoNodeAdder {
            public TreeNode infoNode;
            public UnitProjectForm.PackageFolderUpdater folderUpdater;
            /// <summary>
            /// Adds one uploaded table's node under the folder node held by the updater; it should
            /// run on the UI thread.
            /// </summary>
            internal void AddInfoNode() {
                folderUpdater.packageFolderNode.Nodes.Add(infoNode);
            }
        }

        private class AddingErrorHandler {
            public Exception ex;
            public UnitProjectForm.CopyPackageState state;
            /// <summary>
            /// Performs the same cleanup as the catch block in StartAdding: removes the
            /// placeholder, hides the progress bar and shows the exception message.
            /// </summary>
            internal void ShowError() {
                if (state.owner.PackageTreeView.Nodes.Contains(state.addingModel.TreeNode)) {
                    state.owner.PackageTreeView.Nodes.Remove(state.addingModel.TreeNode);
                }
                state.owner.AddingProgressBar.Visible = false;
                MessageBox.Show("应用程序异常：" + ex.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
