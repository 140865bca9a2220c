/*
 * Handles renaming, moving and copying table packages (InfoModel items) in the package tree, and
 * rewrites their stored cell documents to match. Each document is processed through one AxCell
 * from CellUtils.GetCell: load the bytes, send fill commands through _commandSender, read the
 * content back, save or upload it, and release the cell when done. Server updates are sent before
 * the local models and tree nodes are changed. Moves and copies run inside ProgressTaskForm.Start,
 * and tree changes from those jobs go through Invoke. They read _infos, _currentMbNode2 and the
 * current selection in InfoTreeView.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.BaoYan;
using BraroRia.Commands.Common;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Models;
using GarroRa.Commands.UnitProjects;
using GarroRa.Utils;
using System.Collections.Generic;
using System.Windows.Forms;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Mbs;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;

namespace GarroRa.Forms
{
    /// <summary>
    /// MainForm和UnitProjectForm的部分代码一样，都是左边一个定额树，右边一个表格树
    /// 写在一个代码里面压力比较大，拆分成2个，但又有重复代码问题
    /// 如果要合并，就必须提取相同的代码为基类
    /// </summary>
    public partial class UnitProjectForm :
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
        ICommandHandler<ShowProjectSettingFormCommand>,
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
        /// 重新刷新Cell的部件名称等信息，或者新建的表格
        /// </summary>
        private void RefreshCellPartName(InfoModel info)
        {
            // One cell is reused for the table, BaoYan and YuanShi documents in turn. Each
            // SetContent replaces what was loaded before, so every document is saved before the
            // next one is loaded, and the cell is released only at the end.
            var cell = CellUtils.GetCell(null);

            //表格
            CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId));
            // If the table cell carries work-name settings, their default part name becomes the
            // new title and is written back into the cell. The same settings object is then passed
            // to FillPartNameCommand; it is null when the cell has none.
            var tableSettings = BydWorkNameDataSettings.GetBaoYanSettingFromCell(cell);
            if (tableSettings != null)
            {
                tableSettings.PartNameDefault = info.Title;
                tableSettings.ResaveThisBaoYanSettings2Cell(cell);
            }
            // The FBFX name is supplied as a callback, so GetFbfxNameCommand is sent only if the
            // fill handler calls it. It looks the name up from the package's MbNodeId and
            // OfficialMb.
            _commandSender.Send(new FillPartNameCommand()
            {
                Cell = cell,
                PartName = info.Title,
                GetProjectInfoFbfxBuZiName = () =>
                {
                    return _commandSender.SendAndGetResult<string, GetFbfxNameCommand>(new GetFbfxNameCommand()
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb
                    }, m => m.ReturnName);
                },
                PrimaryWorkNameDataSettingsModel = tableSettings
            });
            // The table document is saved after the part name is filled. It is the only document
            // that always exists; the other two depend on their nullable file ids.
            SaveTableCell(info, CellUtils.GetContent(cell));

            //报验
            if (info.BaoYanCellFileId != null)
            {
                // The BaoYan document gets the plain part-name fill first, then its table-name and
                // work-name settings below.
                CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                _commandSender.Send(new FillPartNameCommand()
                {
                    Cell = cell,
                    PartName = info.Title
                });

                //读取最新表名
                var fbfx = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                    new GetMbNodeInfoCommand()
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb
                    }, m => m.ReturnInfo);

                //设置表名和工序名
                BydTableNameDataSettings tableNameSettings = BydTableNameDataSettings.GetBaoYanSettingFromCell(cell);
                // If either settings block is missing from the cell, defaults are built from the
                // cell data, the new title and the MB node's TableName. Only the missing blocks
                // are replaced; a block already read from the cell is kept as is.
                BydWorkNameDataSettings workNameSettings = BydWorkNameDataSettings.GetBaoYanSettingFromCell(cell);
                if (tableNameSettings == null || workNameSettings == null)
                {
                    var result = _commandSender
                    .SendAndGetResult<CreateBydDefaultDataSettingsViaDataCommand.ResultModel,
                        CreateBydDefaultDataSettingsViaDataCommand>(
                        new CreateBydDefaultDataSettingsViaDataCommand()
                        {
                            ParamModel = new CreateBydDefaultDataSettingsViaDataCommand.DefaultDataFromParm()
                            {
                                Cell = cell,
                                PartNameFromInfo = info.Title,
                                FbfxNameFromInfo = fbfx?.TableName
                            }
                        },
                        m => m.ReturnResult);

                    // FbfxNameFromInfo was null above if the MB node lookup returned nothing. In
                    // that case the default table-name settings are built without a FBFX name.
                    if (workNameSettings == null && result.BydWorkNameDataSettings != null)
                    {
                        workNameSettings = result.BydWorkNameDataSettings;
                    }
                    if (tableNameSettings == null && result.BydTableNameDataSettings != null)
                    {
                        tableNameSettings = result.BydTableNameDataSettings;
                    }
                }
                //更新Cell字段
                if (workNameSettings != null)
                {
                    // The new title becomes the default part name for the work-name settings that
                    // FillBydInfoCommand writes back.
                    workNameSettings.PartNameDefault = info.Title;
                }
                // FillTableTitle is true, so the table title is set from the MB node's Title. That
                // title is null when GetMbNodeInfoCommand found no node.
                _commandSender.Send(new FillBydInfoCommand()
                {
                    Cell = cell,
                    BydWorkNameDataSettingsModel = workNameSettings,
                    BydTableNameDataSettingsModel = tableNameSettings,
                    FillTableTitle = true,
                    TableTitle = fbfx?.Title
                });

                // The BaoYan document is saved only after both fill commands have changed the
                // cell.
                SaveBaoYanCell(info, CellUtils.GetContent(cell));
            }

            //原始记录
            if (info.YuanShiCellFileId != null)
            {
                // Unlike BaoYan, the YuanShi document gets only the part-name fill before it is
                // saved.
                CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                _commandSender.Send(new FillPartNameCommand()
                {
                    Cell = cell,
                    PartName = info.Title
                });
                SaveYuanShiCell(info, CellUtils.GetContent(cell));
            }

            // The cell is released only after the last document that exists has been saved.
            CellUtils.Release(cell);
        }

        #region 重命名/移动/复制表格包

        // Does nothing when the title is unchanged. Otherwise it runs in this order: server title
        // update, local model, tree node text, close the package editor, rewrite the cell
        // documents, then reselect the node.
        private void RenamePackageInfoNode(TreeNode node, string newTitle)
        {
            InfoModel info = (InfoModel)node.Tag;
            if (newTitle != info.Title)
            {
                // info.Title is set right after the server update because RefreshCellPartName
                // below reads the new title from this model.
                _commandSender.Send(new GarroRa.Commands.Apis.Info.UpdateTitleCommand() { Id = info.Id, Title = newTitle });
                info.Title = newTitle;

                //由于父分项可能改变，所以重建父节点
                UniteMbNodeModel mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                    new GetMbNodeInfoCommand
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb
                    }, m => m.ReturnInfo);
                // The node text is rebuilt with the MB node's current title, which is null when no
                // node is found, and the change runs on the form's thread.
                this.Invoke(() =>
                {
                    ChangePackageViewModelInfoNodeText(node, info, mb?.Title);
                });

                //关闭表格包编辑窗体
                _commandSender.Send(new CloseInfoCommand());

                //重新刷新Cell的部件名称
                RefreshCellPartName(info);

                this.Invoke(() =>
                {
                    // When the renamed node is already current, it is cleared first. The next call
                    // then sets it again rather than setting the node the tree already holds.
                    if (PackageTreeView.CurrentNode == node)
                    {
                        PackageTreeView.SetCurrentNode(null, true);
                    }
                    PackageTreeView.SetCurrentNode(node, true);
                    if (PackageTreeView.Focused == false)
                    {
                        PackageTreeView.Focus();
                    }
                });
            }
        }
        // Moves only the selected nodes whose Tag is an InfoModel; folder nodes in the selection
        // are ignored. A null folderId means the top level of InfoTreeView. Returns at once when
        // no package node is selected.
        private void MoveSelectedInfoToFolder(long? folderId)
        {
            List<TreeNode> selectInfoNodes = InfoTreeView.SelectedNodes?.FindAll(m => m.Tag is InfoModel);
            if (!(selectInfoNodes?.Count > 0))
            {
                return;
            }
            // The MB node is captured before the job starts, so the sort numbers are computed for
            // the node that was current when the move began.
            UniteMbNodeModel mbNode = _currentMbNode2;
            // Find searches only the top-level nodes, because searchAllChildren is false. Element
            // [0] requires the folder node for folderId to be in the tree.
            TreeNode folderNode = folderId != null ?
               InfoTreeView.Nodes.Find(GetFolderNodeId(folderId.Value), false)[0]
                : null;
            ProgressTaskForm.Start("移动到目录",
                    true,
                    (
                        progressReport,
                        checkCancel,
                        form) =>
                    {
                        // Progress is reported once as -1 before the loop and as 100 after it. No
                        // per-item progress is sent.
                        progressReport(-1, null);

                        foreach (var node in selectInfoNodes)
                        {
                            InfoModel info = (InfoModel)node.Tag;

                            // 是否相同目录
                            if (info.FolderId == folderId)
                            {
                                continue;
                            }

                            // Both branches pick packages of the same MB node, the same OfficialMb
                            // and the target folder (or no folder), and the new sort number is
                            // their highest SortNo plus one. Example: target sort numbers 3 and 7
                            // give 8.
                            int beginSortNo = folderId != null ?
                            CollectionUtils.Max<InfoModel, int>(_infos.FindAll(m => m.MbNodeId == mbNode.Id
                                                  && m.OfficialMb == mbNode.OfficialMb
                                                  && m.FolderId == folderId.Value), m => m.SortNo)
                            :
                            CollectionUtils.Max<InfoModel, int>(_infos.FindAll(m => m.MbNodeId == mbNode.Id
                                                  && m.OfficialMb == mbNode.OfficialMb
                                                  && m.FolderId == null), m => m.SortNo);
                            // If node.Tag is the same object held in _infos, the update at the
                            // bottom of this loop makes the next moved package get the following
                            // number. With the example above, that is 9.
                            int newSortNo = beginSortNo + 1;

                            // The server move comes first, then the local FolderId and SortNo,
                            // then the tree node. The model and tree therefore change only after
                            // the command has been sent.
                            _commandSender.Send(new GarroRa.Commands.Apis.Info.MoveInfoCommand()
                            {
                                Id = info.Id,
                                FolderId = folderId,
                                NewSortNo = newSortNo
                            });

                            info.FolderId = folderId;
                            info.SortNo = newSortNo;

                            // The node is moved on the form's thread. A closed target folder is
                            // expanded before the node is added. A move to the top level appends
                            // the node at the end of InfoTreeView's root nodes.
                            this.Invoke(() =>
                            {
                                //移动表格包节点
                                node.Remove();
                                if (folderNode != null)
                                {
                                    if (folderNode.IsExpanded == false)
                                    {
                                        folderNode.Expand();
                                    }
                                    folderNode.Nodes.Add(node);
                                }
                                else
                                {
                                    InfoTreeView.Nodes.Add(node);
                                }
                            });
                        }

                        progressReport(100, null);
                    },
                    f =>
                    {

                    },
                    null,
                    null, _log, 500);
        }
        // Builds one dictionary of nodes keyed by model Id, so a folder selected together with its
        // packages is counted once. A selected folder brings all its direct children. A selected
        // package inside a folder also brings its parent folder, but not its sibling packages.
        private void CopySelectedInfoToUnitProject(long unitProjectId, string unitProjectName)
        {
            if (InfoTreeView.SelectedNodes == null)
            {
                return;
            }

            Dictionary<long, TreeNode> selectedNodes = new Dictionary<long, TreeNode>();
            foreach (var node in InfoTreeView.SelectedNodes)
            {
                if (node.Tag is FolderModel)
                {
                    FolderModel folder = node.Tag as FolderModel;
                    if (!selectedNodes.ContainsKey(folder.Id))
                    {
                        selectedNodes.Add(folder.Id, node);
                    }

                    foreach (TreeNode child in node.Nodes)
                    {
                        InfoModel childInfo = child.Tag as InfoModel;
                        if (!selectedNodes.ContainsKey(childInfo.Id))
                        {
                            selectedNodes.Add(childInfo.Id, child);
                        }
                    }
                }
                else if (node.Tag is InfoModel)
                {
                    InfoModel info = node.Tag as InfoModel;
                    // Example: selecting package A in folder F plus top-level package B gives {F,
                    // A, B}. F is recreated in the target, A is copied into it and B is copied to
                    // the top level.
                    if (info.FolderId != null && node.Parent.Tag is FolderModel folder)
                    {
                        if (!selectedNodes.ContainsKey(folder.Id))
                        {
                            selectedNodes.Add(folder.Id, node.Parent);
                        }
                    }
                    if (!selectedNodes.ContainsKey(info.Id))
                    {
                        selectedNodes.Add(info.Id, node);
                    }
                }
            }

            if (!(selectedNodes.Count > 0))
            {
                return;
            }

            ProgressTaskForm.Start("正在复制表格到" + unitProjectName + "...",
                    true,
                    (
                        progressReport,
                        checkCancel,
                        form) =>
                    {
                        // Link contents are read from the target unit project. The copied cells
                        // are filled with that project's linked values, not the source project's.
                        progressReport(0, null);

                        //取得目标工程表格包linkId=linkContent的字典
                        Dictionary<string, string> toUnitProjectLinkAndSettings = _commandSender
                        .SendAndGetResult<Dictionary<string, string>, GarroRa.Commands.Apis.Common.GetLinkSettingsCommand>(
                            new GarroRa.Commands.Apis.Common.GetLinkSettingsCommand()
                            {
                                UnitProjectId = unitProjectId
                            }, m => m.ReturnLinkAndSettings);
                        // Returns null for a link id that the target project has no setting for.
                        XFunc<string, string> getLinkContentFunc = linkId =>
                        {
                            if (toUnitProjectLinkAndSettings.ContainsKey(linkId))
                            {
                                return toUnitProjectLinkAndSettings[linkId];
                            }
                            return null;
                        };

                        #region 分文件夹添加

                        //添加文件夹
                        long toMbNodeId = _currentMbNode2.Id;
                        // New folders are created under this form's current MB node. Each copied
                        // package keeps its own MbNodeId in CopyInfo.
                        bool toOfficialMb = _currentMbNode2.OfficialMb;
                        List<FolderModel> existsUnitProjectFolders = _commandSender.SendAndGetResult
                         <List<FolderModel>, GetFoldersCommand>(
                            new GetFoldersCommand()
                            {
                                UnitProjectId = unitProjectId
                            }, m => m.ReturnFolders);

                        // Target folders under this MB id set the starting folder sort number to
                        // their maximum plus one. Example: a maximum of 4 gives 5, 6 and so on; no
                        // folders gives 1.
                        List<FolderModel> existsMbFolders = existsUnitProjectFolders.XFindAll(m => m.MbNodeId == toMbNodeId);
                        int newSortNo;
                        if (existsMbFolders?.Count > 0)
                        {
                            newSortNo = CollectionUtils.Max<FolderModel, int>(existsMbFolders, m => m.SortNo) + 1;
                        }
                        else
                        {
                            newSortNo = 1;
                        }

                        // allCount counts folders and packages together, and each copied item
                        // advances passedCount by one. The progress text therefore reads like
                        // "1/3" after the first of three items.
                        int allCount = selectedNodes.Count;
                        int passedCount = 0;
                        // A single cell is shared by every CopyInfo call in this job and is
                        // released once after both loops.
                        AxCell cell = CellUtils.GetCell(null);

                        #region 先复制文件夹

                        // Selected folders are created in SortNo order, each taking the next
                        // target sort number.
                        List<FolderModel> selectedFolders = selectedNodes.Values.XFindAll(m => m.Tag is FolderModel)
                            .Mapping(m => (FolderModel)m.Tag)
                            .OrderBy(m => m.SortNo, true);

                        foreach (var folder in selectedFolders)
                        {
                            // The id of the newly created folder is used as the target folder for
                            // packages whose FolderId matches the source folder.
                            long addedFolderId = _commandSender.SendAndGetResult<long, AddFolderCommand>(
                                new AddFolderCommand()
                                {
                                    OfficialMb = toOfficialMb,
                                    MbNodeId = toMbNodeId,
                                    SortNo = newSortNo,
                                    UnitProjectId = unitProjectId,
                                    Name = folder.Name
                                }, m => m.ReturnId);
                            passedCount++;
                            newSortNo++;

                            int percent = NumberUtils.GetPercentage(passedCount, allCount);
                            progressReport(percent, $"{passedCount}/{allCount}");

                            // Cancellation is checked after every folder and every package, and it
                            // returns from the whole job.
                            if (checkCancel())
                            {
                                return;
                            }

                            // 复制当前文件夹下的表格包
                            List<InfoModel> sourceInfos =
                            selectedNodes.Values.XFindAll(m => m.Tag is InfoModel)
                            .Mapping(m => (InfoModel)m.Tag)
                            .OrderBy(m => m.SortNo, true);

                            foreach (var info in sourceInfos)
                            {
                                if (info.FolderId == folder.Id)
                                {
                                    CopyInfo(cell,
                                        getLinkContentFunc,
                                        info,
                                        unitProjectId,
                                        addedFolderId);

                                    passedCount++;

                                    percent = NumberUtils.GetPercentage(passedCount, allCount);
                                    progressReport(percent, $"{passedCount}/{allCount}");

                                    if (checkCancel())
                                    {
                                        return;
                                    }
                                }

                            }
                        }
                        #endregion 先复制文件夹

                        #region 再复制表格包

                        // Packages with no folder are copied last, to the top level of the target,
                        // because CopyInfo's toFolderId stays null.
                        List<InfoModel> sourceInfos1 =
                           selectedNodes.Values.XFindAll(m => m.Tag is InfoModel)
                           .Mapping(m => (InfoModel)m.Tag)
                           .OrderBy(m => m.SortNo, true);

                        foreach (var info in sourceInfos1)
                        {
                            if (info.FolderId == null)
                            {
                                CopyInfo(cell,
                                    getLinkContentFunc,
                                    info,
                                    unitProjectId);

                                passedCount++;

                                int percent = NumberUtils.GetPercentage(passedCount, allCount);
                                progressReport(percent, $"{passedCount}/{allCount}");

                                if (checkCancel())
                                {
                                    return;
                                }
                            }

                        }
                        #endregion 再复制表格包

                        #endregion 分文件夹添加

                        // Reached only when the job was not cancelled.
                        CellUtils.Release(cell);

                        progressReport(100, null);
                    },
                    f =>
                    {

                    },
                    null,
                    null, _log, 500);
        }

        // Copies one package into another unit project. Each of its cell documents that exists is
        // loaded, its link fields are filled through getLinkContentFunc, and it is uploaded. The
        // new package record is added only after all uploads have finished.
        private void CopyInfo(AxCell cell, XFunc<string, string> getLinkContentFunc, InfoModel info, long toUnitProjectId, long? toFolderId = null)
        {

            // Each path is set on every branch below. A missing BaoYan or YuanShi document yields
            // a null path.
            string tableCellFilePath, baoYanCellFilePath, yuanShiCellFilePath;
            byte[] tableDataBytes = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
            CellUtils.SetContent(cell, tableDataBytes);
            //修改关联信息
            _commandSender.Send(new FillLinkDefaultContentCommand()
            {
                Cell = cell,
                AllFill = true,
                GetLinkFirstValueFunc = getLinkContentFunc
            });

            // The content is read back after FillLinkDefaultContentCommand, so the uploaded bytes
            // include the filled link values rather than the original file.
            byte[] tableDataBytes2 = CellUtils.GetContent(cell);
            tableCellFilePath = UploadData(tableDataBytes2);//上传文件
            if (info.BaoYanCellFileId != null)
            {
                byte[] baoYanDataBytes = GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value);
                CellUtils.SetContent(cell, baoYanDataBytes);
                //修改关联信息
                _commandSender.Send(new FillLinkDefaultContentCommand()
                {
                    Cell = cell,
                    AllFill = true,
                    GetLinkFirstValueFunc = getLinkContentFunc
                });
                byte[] baoYanDataBytes2 = CellUtils.GetContent(cell);
                baoYanCellFilePath = UploadData(baoYanDataBytes2);//上传文件
            }
            else
            {
                baoYanCellFilePath = null;
            }
            if (info.YuanShiCellFileId != null)
            {
                byte[] yuanShiDataBytes = GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value);
                CellUtils.SetContent(cell, yuanShiDataBytes);
                //修改关联信息
                _commandSender.Send(new FillLinkDefaultContentCommand()
                {
                    Cell = cell,
                    AllFill = true,
                    GetLinkFirstValueFunc = getLinkContentFunc
                });
                byte[] yuanShiDataBytes2 = CellUtils.GetContent(cell);
                yuanShiCellFilePath = UploadData(yuanShiDataBytes2);//上传文件
            }
            else
            {
                yuanShiCellFilePath = null;
            }

            // The new record keeps the source package's OfficialMb, MbNodeId, title, SerialNumber
            // and SortNo. Only the unit project and folder change.
            _commandSender.Send(new GarroRa.Commands.Apis.Info.AddInfoCommand()
            {
                OfficialMb = info.OfficialMb,
                MbId = info.MbNodeId,
                FolderId = toFolderId,
                Title = info.Title,
                UnitProjectId = toUnitProjectId,
                BaoYanCellFilePath = baoYanCellFilePath,
                YuanShiCellFilePath = yuanShiCellFilePath,
                TableCellFilePath = tableCellFilePath,
                SerialNumber = info.SerialNumber,
                SortNo = info.SortNo
            });


        }

        #endregion 复制

    }
}
