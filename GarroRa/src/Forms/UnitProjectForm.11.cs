/*
 * Copies a process package's tables into new parts, writes and clears inspection sheets for
 * selected tree nodes, and keeps a per-project cache of linked values. Dialogs run on the UI
 * thread through Invoke, while cell work runs inside ProgressTaskForm and uploads run on a
 * background thread. All data access goes through _commandSender. Shared state includes
 * _unitProjectLinkContents, whose writes and saves are guarded by _linkContentsLock, _addingTasks
 * keyed by table package id, and the copy flags that the part dialog sets and the cell loader
 * reads. Every entry point needs an open project (_unitProject non-null).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using AxCELL50LibU;

using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.TablePackage;
using GarroRa.Forms.Common.Package;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Mains;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.SystemTables;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Infos;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Models;
using GarroRa.Utils;

using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm;
using NY.Common.WinForm.Forms;

using BraroRia.BaoYan;
using BraroRia.Formulas;
using BraroRia.Commands.Common;
using BraroRia.Links;
using BraroRia.Utils;

using NYAppCommon.Commands.CenterForms;


namespace GarroRa.Forms
{
    /// <summary>
    /// 工程项目窗体
    /// </summary>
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
        /// <summary>
        /// 获取云南核验单元格位置
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private CellPosition GetYunNanCellPosition(AxCell cell)
        {
            // A cell counts as the verification position only when its link note is one of these
            // codes and the next cell in the row reads "资料号". Both conditions are required.
            var parentsLinkCode = new List<string>()
            {
                "e70109","e70101","e70103","e70104","e70105","e70106","e70111","e70108","e70113","e70114","e70112","e70110","e70102","e70107",
                "e70701","e70702","e70703","e70704","e70705","e70706","e70707","e70708"
            };
            // Variables are checked in the order GetAllVars returns them, and the first one that
            // meets both conditions wins.
            List<VarInfo> varInfos = CellUtils.GetAllVars(cell);
            foreach (var varInfo in varInfos)
            {
                // Variable names that carry no link position give null and are skipped.
                CellPosition linkPosition = LinkUtils.GetLinkPositionFromVarName(varInfo.Name);
                if (linkPosition != null)
                {
                    //读取当前变量名的链接内容
                    LinkModel linkCode = LinkUtils.GetCellLinkModel(cell, linkPosition);
                    // Starts empty so that a missing neighbour never equals "资料号".
                    string nextCellString = string.Empty;
                    // RowNoBeyondArea keeps the lookup within the row's area, so a link cell at
                    // the row end gets an empty neighbour string and never matches.
                    CellPosition nextPosition = CellUtils.GetNextPosition(cell, linkPosition, CellUtils.NextPositionDirection.RowNoBeyondArea);
                    if (nextPosition != null)
                    {
                        nextCellString = CellUtils.GetCellString(cell, nextPosition);
                    }
                    // linkCode is used without a null check. GetCellLinkModel must return a model
                    // for every position that GetLinkPositionFromVarName resolves.
                    if (parentsLinkCode.Contains(linkCode.Note) && nextCellString == "资料号")
                    {
                        // Any later variable that also matches is ignored.
                        return linkPosition;
                    }
                }
            }
            // Null means the form has no cell that meets the rule above.
            return null;
        }

        #region 节点复制

        /// <summary>
        /// 显示复制目标
        /// </summary>
        /// <param name="package"></param>
        /// <param name="originalPartName"></param>
        private void ShowCopyPackage(InfoPackageModel package, string originalPartName)
        {
            // Fails before any dialog opens when no project is open.
            if (_unitProject == null) throw new UnOpenUnitProjectException();
            //获取包表格信息
            var packageItems = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetCurrentPackageItemsCommand>(new GetCurrentPackageItemsCommand(), m => m.ReturnCurrentPackageItems);
            // The null-conditional makes a null list skip this check, which lets later uses of
            // packageItems fail instead. Only a non-null empty list raises the BizException.
            if (packageItems?.Count == 0) throw new BizException("当前工序下无任何关联表格, 无法新建");
            // Filled by the dialog only when it returns OK. A cancel returns before this value is
            // used.
            List<InfoPackageModel.ItemModel> packageCheckedItemFinishedTables = null;

            // 选择要复制到的工程部位（须在界面线程上显示对话框）。取消返回 null，空白部位名去掉
            List<string> ReloadPartDataFunc()
            {
                using (var dialog = new PartBuilderDialog4Package(PartBuilderDialog4Package.PackageHandleMode.Copy, _currentTablePackage, packageItems, package, originalPartName))
                {
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.Text = "复制工序表格";
                    // Any result other than OK, including closing the window, counts as a cancel
                    // and gives null.
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return null;
                    }
                    // Only these checked items become the new package's Items, so only their
                    // tables are copied.
                    packageCheckedItemFinishedTables = dialog.ReturnResult.PackageCheckedItemFinishedTables;
                    // These flags are read below when the extra sheets are copied.
                    isCopyBy = dialog.ReturnResult.IsCopyBy;
                    isCopyYs = dialog.ReturnResult.IsCopyYs;
                    // These two are fixed for every copy, whatever the dialog returned.
                    isRefresh = true;
                    isCopyResourceTable = false;
                    // Blank names are dropped, so ["A", "", "B"] becomes ["A", "B"] and Total
                    // below is 2.
                    return dialog.ReturnResult.Parts.XFindAll(m => !string.IsNullOrEmpty(m));
                }
            }

            //选择工程部位
            var parts = this.Invoke(ReloadPartDataFunc);
            // ReloadPartDataFunc runs on the UI thread. A null or empty part list ends the copy
            // quietly, with no message.
            if (!(parts?.Count > 0)) return;

            // Holds the whole job: a copy of the package header with the checked items, the
            // prepared tables keyed by template and part, the progress counters and later the
            // worker thread.
            var addingModel = new AddingModel("Folder")
            {
                InfoPackage = new InfoPackageModel
                {
                    Id = package.Id,
                    TablePackageId = package.TablePackageId,
                    Name = package.Name,
                    Items = packageCheckedItemFinishedTables
                },
                Current = 0,
                Total = parts.Count
            };

            // The first callback prepares every table in memory. The second callback starts the
            // thread that creates the folders and uploads those prepared tables.
            ProgressTaskForm.Start("正在初始化复制工序表格数据...", false, (progressReport, checkCancel, form) =>
            {
                progressReport.Invoke(-1, "");
                // One cell is shared by every load; each getCellFunc call overwrites it, and a null
                // return means that sheet is not copied.
                var cell = CellUtils.GetCell();
                // Chooses which file to load by type. BaoYan and YuanShi sheets are loaded only
                // when the dialog flag is set and the info has that file id, and any other type
                // loads the table file.
                XFunc<AxCell, InfoModel, InfoCellFileType> getCellFunc = (copyInfo, infoCellFileType) =>
                {
                    byte[] fileData = null;
                    switch (infoCellFileType)
                    {
                        case InfoCellFileType.BaoYan:
                            if (isCopyBy && copyInfo.BaoYanCellFileId.HasValue)
                            {
                                fileData = GetFileData(copyInfo.Id, InfoCellFileType.BaoYan, copyInfo.BaoYanCellFileId.Value);
                            }
                            break;
                        case InfoCellFileType.YuanShi:
                            if (isCopyYs && copyInfo.YuanShiCellFileId.HasValue)
                            {
                                fileData = GetFileData(copyInfo.Id, InfoCellFileType.YuanShi, copyInfo.YuanShiCellFileId.Value);
                            }
                            break;
                        default:
                            fileData = GetFileData(copyInfo.Id, InfoCellFileType.Table, copyInfo.TableCellFileId);
                            break;
                    }
                    // Null when the sheet was not requested or GetFileData returned no data, so
                    // that sheet is left out of the copy.
                    if (fileData == null)
                    {
                        return null;
                    }
                    CellUtils.SetContent(cell, fileData);
                    // When _gongLuEnabled is set, an extra GongLuUtils fill runs on the loaded
                    // cell with the InfoIds of all checked items.
                    if (_gongLuEnabled)
                    {
                        GongLuUtils.FillJianYanPiFuFuJian(_commandSender, cell, addingModel.InfoPackage?.Items?.Mapping(m => m.InfoId));
                    }
                    // The shared cell is returned, so its content is replaced by the next
                    // getCellFunc call.
                    return cell;
                };
                // Items whose info is not in _infos, or whose template node can't be found, are
                // skipped without any message.
                foreach (var nodeItem in addingModel.InfoPackage.Items)
                {
                    var copyInfo = _infos.XFind(m => m.Id == nodeItem.InfoId);
                    if (copyInfo == null)
                    {
                        continue;
                    }
                    // The template node is looked up by the info's MbNodeId together with its
                    // OfficialMb flag.
                    var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand
                    {
                        MbNodeId = copyInfo.MbNodeId,
                        OfficialMb = copyInfo.OfficialMb
                    }, m => m.ReturnInfo);
                    if (mb == null)
                    {
                        continue;
                    }
                    // Numbering continues after the tables of the same template in the same folder.
                    int sortNo, serialNumber;
                    // Only tables with the same template, the same OfficialMb flag and the same
                    // folder as the source count here.
                    var sameInfos = _infos.XFindAll(m => m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb && m.FolderId == copyInfo.FolderId);
                    if (sameInfos?.Count > 0)
                    {
                        // Both maxima are taken separately. For example, SortNo values 1..3 and a
                        // top SerialNumber of 5 make the first copy 4 and 6.
                        sortNo = CollectionUtils.Max(sameInfos, m => m.SortNo) + 1;
                        serialNumber = CollectionUtils.Max(sameInfos, m => m.SerialNumber) + 1;
                    }
                    else
                    {
                        sortNo = 1;
                        serialNumber = 1;
                    }
                    // Each part gets its own prepared table with consecutive numbers. Starting
                    // from 4 and 6, parts A and B get 4/6 and 5/7.
                    foreach (var part in parts)
                    {
                        // This break leaves only the part loop. The next item checks cancel again
                        // at once, so no further tables are prepared after a cancel.
                        if (checkCancel.Invoke())
                        {
                            break;
                        }
                        // The three loaders are lambdas, so a file is read only when
                        // AddTableForFill2 calls them.
                        var template = AddTableForFill2(mb, copyInfo.FolderId, part, sortNo, serialNumber,
                            () => getCellFunc(copyInfo, InfoCellFileType.Table),
                            () => getCellFunc(copyInfo, InfoCellFileType.BaoYan),
                            () => getCellFunc(copyInfo, InfoCellFileType.YuanShi),
                            false, RandomFillingRangeType.All);
                        // StartAdding below finds each prepared table by the same key.
                        addingModel.Packages.Add($"{nodeItem.MbNodeId}-{part}", template);
                        sortNo++;
                        serialNumber++;
                    }
                }
                // Released after all preparation ends, so getCellFunc must not be called after
                // this point.
                CellUtils.Release(cell);
                progressReport.Invoke(100, "");
            }, form =>
            {
                // Package adding is disabled before the thread starts. The finally block below
                // turns it back on, whether the copy succeeds or fails.
                _commandSender.Send(new StartAddingPackageCommand { Enabled = false });
                // The job is registered under its table package id and removed in the finally
                // block.
                _addingTasks.Add(addingModel.InfoPackage.TablePackageId, addingModel);
                // Captured now, because _currentTablePackage is read live on the thread and can
                // change if the user moves to another package.
                var copiedTablePackage = _currentTablePackage;
                // Each part becomes a new package folder; the tables are uploaded on a worker
                // thread and every tree change goes through Invoke.
                addingModel.Task = new Thread(() =>
                {
                    try
                    {
                        foreach (var part in parts)
                        {
                            // Recomputed for every part. The tree and bar update only in package
                            // view, and only while the target package is the one on screen.
                            var showProgress = !_isMbViewMode && _currentTablePackage != null && addingModel.InfoPackage.TablePackageId == _currentTablePackage.Id;
                            if (showProgress)
                            {
                                this.Invoke(() =>
                                {
                                    if (!PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                    {
                                        PackageTreeView.Nodes.Add(addingModel.TreeNode);
                                    }
                                    // The bar shows parts finished (Current) out of parts in total
                                    // (Total).
                                    AddingProgressBar.Value = NumberUtils.GetPercentage(addingModel.Current, addingModel.Total);
                                    AddingProgressBar.Visible = true;
                                });
                            }
                            // Creates the new package folder for this part. Its tables are
                            // attached one by one below.
                            var newPackage = AddPackage(addingModel.InfoPackage.TablePackageId, part, null);
                            var packageFolderNode = MappingPackageNode(newPackage);
                            // Tables are uploaded in SortNo order. An item with no prepared table
                            // for this part, because it was skipped or cancelled, is passed over.
                            foreach (var m in addingModel.InfoPackage.Items.OrderBy(m => m.SortNo, true))
                            {
                                if (!addingModel.Packages.TryGetValue($"{m.MbNodeId}-{part}", out var template))
                                {
                                    continue;
                                }
                                // Stores the prepared table and links it to the new package. Its
                                // tree node is then added on the UI thread.
                                var info = AddTableForUpload2(template);
                                AddPackageItem(newPackage.Id, info.Id, info.MbNodeId);
                                var infoNode = MappingPackageViewModeInfoNode(info);
                                this.Invoke(() =>
                                {
                                    packageFolderNode.Nodes.Add(infoNode);
                                });
                            }
                            // When the copied package came from a database package, a comparison
                            // runs between that package and the new one, using every template id
                            // of the copied package.
                            if (copiedTablePackage != null && copiedTablePackage.DBTablePackageId.HasValue)
                            {
                                var mbNodeIds = new List<long>();
                                foreach (var item in copiedTablePackage.Items)
                                {
                                    mbNodeIds.Add(item.MbNodeId);
                                }
                                _commandSender.Send(new CompareTablePackageCommand()
                                {
                                    TBTablePackageId = copiedTablePackage.DBTablePackageId.Value,
                                    InfoPackageId = newPackage.Id,
                                    MbNodeIds = mbNodeIds
                                });
                            }
                            // The placeholder node is replaced by the finished folder node.
                            if (showProgress)
                            {
                                this.Invoke(() =>
                                {
                                    if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                    {
                                        PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                                    }
                                    PackageTreeView.Nodes.Add(packageFolderNode);
                                    // Current is incremented only after this block, so Total - 1
                                    // marks the last part. With Total 3, the bar hides while
                                    // Current is 2.
                                    if (addingModel.Current >= addingModel.Total - 1)
                                    {
                                        AddingProgressBar.Visible = false;
                                    }
                                    // _isShowCurrent makes sure only the first finished folder
                                    // that has tables gets selected, across all running jobs. The
                                    // finally block resets it once no jobs remain.
                                    if (!_isShowCurrent && packageFolderNode.Nodes.Count > 0)
                                    {
                                        packageFolderNode.Expand();
                                        PackageTreeView.SetCurrentNode(packageFolderNode.Nodes[0], true);
                                        _isShowCurrent = true;
                                    }
                                });
                            }
                            addingModel.Current++;
                        }
                        // Published once after every part is done. A failure skips it.
                        _eventPublisher.Publish(new ChangeTablePackageUsedCountEvent { Id = addingModel.InfoPackage.TablePackageId });
                    }
                    catch (Exception ex)
                    {
                        // Folders and tables created before the failure stay in place. Only the
                        // placeholder and the bar are cleaned up.
                        _log.Error(ex);
                        this.Invoke(() =>
                        {
                            if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                            {
                                PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                            }
                            AddingProgressBar.Visible = false;
                            MessageBox.Show("应用程序异常：" + ex.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                    finally
                    {
                        // Always runs, so adding is re-enabled and the job entry is removed even
                        // after an error or an early exit.
                        _commandSender.Send(new StartAddingPackageCommand { Enabled = true });
                        if (_addingTasks.ContainsKey(addingModel.InfoPackage.TablePackageId))
                        {
                            _addingTasks.Remove(addingModel.InfoPackage.TablePackageId);
                        }
                        if (_addingTasks.Count <= 0)
                        {
                            _isShowCurrent = false;
                        }
                    }
                });
                // A background thread doesn't keep the process alive when the application exits.
                addingModel.Task.IsBackground = true;
                addingModel.Task.Start();
            }, null, null, _log, 500);
        }
        #endregion

        // When fillAll is false, the command is left to choose which cells to fill. Values come
        // only from the per-project link cache, so an id that was never saved yields null.
        private void CellFillDefaultInfo(AxCell cell, bool fillAll)
        {
            _commandSender.Send(new FillLinkDefaultContentCommand()
            {
                Cell = cell,
                AllFill = fillAll,
                GetLinkFirstValueFunc =
                (linkId) =>
                {
                    //得到需要显示的链接值
                    return GetLinkContent(linkId);
                }
            });
        }

        /// <summary>
        /// 获取存在的联动数据
        /// </summary>
        /// <param name="linkId"></param>
        /// <returns></returns>
        private string GetLinkContent(string linkId)
        {
            // Returns null for an unknown link id, so callers see null for an unsaved value rather
            // than an exception.
            if (_unitProjectLinkContents.ContainsKey(linkId))
            {
                return _unitProjectLinkContents[linkId];
            }
            else
            {
                return null;
            }
        }

        // Guards changes to _unitProjectLinkContents and the background save that sends it, so a
        // save never runs in the middle of a change.
        private readonly object _linkContentsLock = new object();

        /// <summary>
        /// 保存联动内容
        /// </summary>
        /// <param name="linkId"></param>
        /// <param name="linkContent"></param>
        private void SaveLinkContent(string linkId, string linkContent)
        {
            lock (_linkContentsLock)
            {
                if (_unitProjectLinkContents.ContainsKey(linkId))
                {
                    // An unchanged value returns before any save is queued, which avoids a
                    // background write on every call.
                    if (_unitProjectLinkContents[linkId] == linkContent) return;
                    _unitProjectLinkContents[linkId] = linkContent;
                }
                else
                {
                    // A new link id is added and then saved like a changed one.
                    _unitProjectLinkContents.Add(linkId, linkContent);
                }
            }
            // The whole dictionary is persisted off the UI thread and the result is not awaited.
            // Saves and changes share a lock, so a save reads the current contents. Any failure
            // is only logged.
            var result = ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    lock (_linkContentsLock)
                    {
                        // _unitProject.Id is read when the work item runs, not when it is queued.
                        _commandSender.Send(new SaveLinkSettingsCommand()
                        {
                            UnitProjectId = _unitProject.Id,
                            LinkAndSettings = _unitProjectLinkContents
                        });
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });

        }

        // Writes an inspection sheet for every selected node from one chosen template.
        // buildedCallback receives the last node in the list, even if the run was cancelled
        // earlier.
        private void CreateBao(List<TreeNode> nodes, Action<TreeNode> buildedCallback)
        {
            // Needs an open project and at least one node. A null or empty list raises the
            // BizException.
            if (_unitProject == null) throw new UnOpenUnitProjectException();
            if (!(nodes?.Count > 0)) throw new BizException("请选择节点");
            // Any open cell is saved first so that the generation below reads the current file
            // contents.
            _commandSender.Send(new SaveCellIfOpenCommand());
            // Runs on the UI thread because it shows a modal dialog owned by this form.
            this.Invoke(() =>
            {
                //获取系统报验单
                var systemTables = _commandSender.SendAndGetResult<List<SystemTableModel>, GetBaoYanTablesCommand>
                    (new GetBaoYanTablesCommand(), m => m.ReturnTables);
                //获取报验单模板参数数据
                var baoYanDanList = _commandSender.SendAndGetResult<List<BaoYanDanModel>, GetBaoYanDanListCommand>
                    (new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList) ?? new List<BaoYanDanModel>();
                //工序
                var firstInfo = (InfoModel)ListExtensions.FirstOrDefault(nodes).Tag;
                //表格参数数据
                var mbNodeInfo = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand()
                {
                    MbNodeId = firstInfo.MbNodeId,
                    OfficialMb = firstInfo.OfficialMb
                }, m => m.ReturnInfo);

                // The default table id is handed to the dialog as its last argument.
                var defaultTableId = _commandSender.SendAndGetResult<string, GetDefaultBydCommand>(new GetDefaultBydCommand(), m => m.ReturnTableId);

                // The sheet's part name, table name and work name come from the first node only.
                // Each node's own values are written later, inside the loop.
                var bydInfoPartName = mbNodeInfo != null && IsBuZhiXiang(mbNodeInfo.NodeType) ? string.Empty : firstInfo.Title;
                // When the template node can't be found, both of these are null.
                var bydInfoFbfxName = mbNodeInfo?.TableName;
                var bydInfoWorkName = mbNodeInfo?.Title;
                // Template entries use Title as their Id, so two system tables with the same title
                // cannot be told apart by Id. Cell data is fetched lazily, only when the dialog
                // asks for it.
                using (var selectTableForm = new SelectTableForBYDDialog(_commandSender, _logFactory, bydInfoFbfxName, bydInfoPartName, bydInfoWorkName, systemTables.Mapping(m => new SelectTableModel()
                {
                    Id = m.Title,
                    ParentId = null,
                    IsFolder = false,
                    Title = m.Title,
                    GetCellFunc = () => _commandSender.SendAndGetResult<byte[], GetMbCellDataCommand>(new GetMbCellDataCommand() { CellInfoId = m.CellInfoId }, m2 => m2.ReturnCellData)
                }), baoYanDanList, GetLinkContent, SaveLinkContent, defaultTableId))
                {
                    selectTableForm.StartPosition = FormStartPosition.CenterParent;
                    // A cancel returns without generating any sheet or calling buildedCallback.
                    if (selectTableForm.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    //获取选择模板的内容  
                    byte[] content = selectTableForm.ReturnResult.CellContent;

                    // Settings are read once before the loop and apply to every node.
                    var userSettings = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);

                    ProgressTaskForm.Start("生成报验单", true, (progressReport, checkCancel, form) =>
                    {
                        progressReport.Invoke(-1, "");


                        var cell1 = CellUtils.GetCell();
                        // Loading and then re-reading the content normalises the template once.
                        // Every node afterwards starts from this same byte array.
                        CellUtils.SetContent(cell1, content);
                        content = CellUtils.GetContent(cell1);
                        //创建报验单默认单元格配置
                        var bydTableNameDataSettings = BydTableNameDataSettings.GetBaoYanSettingFromCell(cell1);
                        // Both settings are read from the normalised template. Each is null when
                        // the template has none saved.
                        var bydWorkNameDataSettings = BydWorkNameDataSettings.GetBaoYanSettingFromCell(cell1);
                        // When the template carries no saved settings, defaults are built from the
                        // first node's names. If the command returns null settings, the variable
                        // stays null and the later per-node replacement is skipped.
                        if (bydTableNameDataSettings == null)
                        {
                            // The same command is sent for each missing setting, and each call
                            // uses only its own part of the result.
                            var createBydDefaultDataSettingsViaDataCommandResultModel = _commandSender.SendAndGetResult<CreateBydDefaultDataSettingsViaDataCommand.ResultModel, CreateBydDefaultDataSettingsViaDataCommand>
                            (new CreateBydDefaultDataSettingsViaDataCommand()
                            {
                                ParamModel = new CreateBydDefaultDataSettingsViaDataCommand.DefaultDataFromParm()
                                {
                                    Cell = cell1,
                                    PartNameFromInfo = bydInfoPartName,
                                    FbfxNameFromInfo = bydInfoFbfxName
                                }
                            }, m => m.ReturnResult);
                            if (createBydDefaultDataSettingsViaDataCommandResultModel.BydTableNameDataSettings != null)
                            {
                                bydTableNameDataSettings = createBydDefaultDataSettingsViaDataCommandResultModel.BydTableNameDataSettings;
                            }
                        }
                        // This check is independent of the one above, so the command can be sent
                        // twice.
                        if (bydWorkNameDataSettings == null)
                        {
                            var createBydDefaultDataSettingsViaDataCommandResultModel = _commandSender.SendAndGetResult<CreateBydDefaultDataSettingsViaDataCommand.ResultModel, CreateBydDefaultDataSettingsViaDataCommand>
                           (new CreateBydDefaultDataSettingsViaDataCommand()
                           {
                               ParamModel = new CreateBydDefaultDataSettingsViaDataCommand.DefaultDataFromParm()
                               {
                                   Cell = cell1,
                                   PartNameFromInfo = bydInfoPartName,
                                   FbfxNameFromInfo = bydInfoFbfxName 
                               }
                           }, m => m.ReturnResult);
                            if (createBydDefaultDataSettingsViaDataCommandResultModel.BydWorkNameDataSettings != null)
                            {
                                bydWorkNameDataSettings = createBydDefaultDataSettingsViaDataCommandResultModel.BydWorkNameDataSettings;
                            }
                        }
                        // total counts every node, including skipped ones. With 5 nodes and 1
                        // skipped, progress ends at 4/5.
                        int current = 0, total = nodes.Count;
                        foreach (var node in nodes)
                        {
                            if (checkCancel.Invoke())
                            {
                                break;
                            }
                            var nodeData = node.Tag as InfoModel;
                            // The template is reset before each node so that one node's filled
                            // values never carry over into the next.
                            CellUtils.SetContent(cell1, content);
                            // Each node looks up its own template node. The first node's lookup
                            // above served only the dialog.
                            var mbNodeInfo2 = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand()
                            {
                                MbNodeId = nodeData.MbNodeId,
                                OfficialMb = nodeData.OfficialMb
                            }, m => m.ReturnInfo);
                            // Nodes whose template node can't be found are skipped, and they are
                            // not counted in the progress.
                            if (mbNodeInfo2 == null) continue;
                            //填报变量
                            _commandSender.Send(new FillInfoForCreatePrimaryTableCommand()
                            {
                                Cell = cell1,
                                PartName = IsBuZhiXiang(mbNodeInfo2.NodeType) ? string.Empty : nodeData.Title,
                                GetProjectInfoFbfxBuZiName = () => _commandSender.SendAndGetResult<string, GetFbfxNameCommand>(new GetFbfxNameCommand()
                                {
                                    MbNodeId = mbNodeInfo2.Id,
                                    OfficialMb = mbNodeInfo2.OfficialMb
                                }, m => m.ReturnName),
                                GetProjectInfoFbfxName = () => mbNodeInfo2?.TableName,
                                GetProjectInfoFbfxNumber = () => mbNodeInfo2?.TableNumber,
                            });
                            //报验是否开启资料号
                            if (userSettings.AutoFillTableNumber)
                            {
                                // Each node writes its own SerialNumber into the sheet.
                                _commandSender.Send(new FillSerialNumberCommand()
                                {
                                    Cell = cell1,
                                    SerialNumber = nodeData.SerialNumber
                                });
                            }
                            //报验开启字体
                            if (!string.IsNullOrEmpty(userSettings.TableFont) || !string.IsNullOrEmpty(userSettings.UserFont))
                            {
                                // The font is changed when either setting is non-empty, and both
                                // values are passed on.
                                UpdateCellFont(cell1, userSettings.TableFont, userSettings.UserFont);
                            }

                            //如果操作 则替换表号里的模板数据                        
                            if (bydTableNameDataSettings != null)
                            {
                                // The shared settings object is overwritten for each node and
                                // saved back into that node's cell.
                                bydTableNameDataSettings.TableNameDefault = mbNodeInfo2?.TableName;
                                // The table name default is replaced per node before it is saved
                                // into the cell.
                                bydTableNameDataSettings?.ResaveThisBaoYanSettings2Cell(cell1);
                            }
                            if (bydWorkNameDataSettings != null)
                            {
                                bydWorkNameDataSettings.TableNameDefault = mbNodeInfo2?.TableName;
                                // The same IsBuZhiXiang rule as PartName above: such node types
                                // get an empty part name.
                                bydWorkNameDataSettings.PartNameDefault = IsBuZhiXiang(mbNodeInfo2.NodeType) ? string.Empty : nodeData.Title;
                                bydWorkNameDataSettings?.ResaveThisBaoYanSettings2Cell(cell1);
                            }
                            //报验单工作联系单填报
                            _commandSender.Send(new FillBydInfoCommand()
                            {
                                Cell = cell1,
                                BydWorkNameDataSettingsModel = bydWorkNameDataSettings,
                                BydTableNameDataSettingsModel= bydTableNameDataSettings,
                                FillTableTitle = true,
                                TableTitle = mbNodeInfo2?.Title,
                            });
                            //新报验填报附加信息
                            _commandSender.Send(new FillPartNameCommand()
                            {
                                Cell = cell1,
                                PartName = nodeData.Title
                            });

                            // The sheet is saved first. The date step below then reloads the saved
                            // file, writes the date, and saves again only if at least one date
                            // position was filled.
                            SaveBaoYanCell(nodeData, CellUtils.GetContent(cell1));
                            #region 临时新增日期填报
                            // The date is read from the node's table file, not from the sheet just
                            // saved.
                            var primaryDate = GetPrimaryDate(nodeData);
                            // BaoYanCellFileId is checked on nodeData after the save above, and
                            // the date step runs only when a date was found.
                            if (nodeData.BaoYanCellFileId != null && primaryDate != null)
                            {
                                var cellContent = GetFileData(nodeData.Id, InfoCellFileType.BaoYan, nodeData.BaoYanCellFileId.Value);
                                CellUtils.SetContent(cell1, cellContent);
                                // ReturnFillAmount counts the date positions filled. Zero means
                                // the sheet has none, and the second save is skipped.
                                var dateLocationFillAmount = _commandSender.SendAndGetResult<int, FillBaoYanDateTimeCommand>
                                (new FillBaoYanDateTimeCommand()
                                {
                                    Cell = cell1,
                                    DateTime = primaryDate
                                }, m => m.ReturnFillAmount);
                                if (dateLocationFillAmount > 0)
                                {
                                    SaveBaoYanCell(nodeData, CellUtils.GetContent(cell1));
                                }
                                // Cancelling here returns without releasing cell1 and without
                                // invoking buildedCallback. A cancel at the top of the loop only
                                // breaks out, so both still happen.
                                if (checkCancel.Invoke())
                                {
                                    return;
                                }

                            }
                            #endregion

                            // Tree nodes belong to the UI thread, so scrolling goes through
                            // Invoke.
                            this.Invoke(() =>
                            {
                                node.EnsureVisible();
                            });
                            current++;
                            // The third of eight nodes reports "3/8" with the matching percentage.
                            progressReport.Invoke(NumberUtils.GetPercentage(current, total), $"{current}/{total}");
                        }
                        // One cell serves all nodes and is released once, after the loop.
                        CellUtils.Release(cell1);
                        buildedCallback?.Invoke(nodes[nodes.Count - 1]);
                    }, null, null, null, _log, 500);
                }
            });
        }

        // Only nodes that already have an inspection sheet file are cleared. Every node still
        // counts toward progress, and the callback receives the last node.
        private void ClearBao(List<TreeNode> nodes, Action<TreeNode> clearedCallback)
        {
            // Same preconditions as creation, and any open cell is saved before clearing.
            if (_unitProject == null) throw new UnOpenUnitProjectException();
            if (!(nodes?.Count > 0)) throw new BizException("请选择节点");
            _commandSender.Send(new SaveCellIfOpenCommand());
            // Unlike creation, this loop never checks for cancellation.
            ProgressTaskForm.Start("清除报验单", true, (progressReport, checkCancel, form) =>
            {
                progressReport.Invoke(-1, "");
                int current = 0, total = nodes.Count;
                foreach (var node in nodes)
                {
                    // A direct cast, so every node's Tag must be an InfoModel.
                    var nodeData = (InfoModel)node.Tag;
                    // Nodes without a sheet file are left as they are and not scrolled into view.
                    if (nodeData.BaoYanCellFileId.HasValue)
                    {
                        ClearBaoYuanCell(nodeData);
                        this.Invoke(() =>
                        {
                            node.EnsureVisible();
                        });
                    }
                    current++;
                    progressReport.Invoke(NumberUtils.GetPercentage(current, total), $"{current}/{total}");
                }
                // Called before the final 100% report.
                clearedCallback?.Invoke(nodes[nodes.Count - 1]);
                progressReport.Invoke(100, "");
            }, null, null, null, _log, 500);
        }

        /// <summary>
        /// 获取单元格新报验日期
        /// </summary>
        /// <returns></returns>
        private DateTime? GetPrimaryDate(InfoModel info)
        {
            // One working cell is used, and it is released on both return paths.
            var cell1 = CellUtils.GetCell();
            //use TableData
            var cellContent = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
            // A missing table file gives null.
            if (cellContent != null)
            {
                CellUtils.SetContent(cell1, cellContent);
                //从单元格中取得日期格式
                var buildDate = LinkUtils.GetFirstContentByLinkCode(cell1, "e13");
                if (string.IsNullOrEmpty(buildDate))
                {
                    buildDate = LinkUtils.GetFirstContentByLinkCode(cell1, "edw001001001001");
                }

                if (!string.IsNullOrEmpty(buildDate))
                {
                    // Only this exact pattern parses. MM and dd need two digits, so a single-digit
                    // month or day without a leading zero fails and the method returns null.
                    string[] formats = { "yyyy年MM月dd日" };
                    DateTime outDt;
                    if (DateTime.TryParseExact(buildDate, formats, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out outDt))
                    {
                        CellUtils.Release(cell1);
                        return outDt;
                    }
                }
            }

            CellUtils.Release(cell1);
            return null;
        }
    }
}
