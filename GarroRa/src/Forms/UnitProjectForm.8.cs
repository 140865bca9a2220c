/*
 * Copies selected work packages into another unit project, and saves edited cell files for the
 * current project. Cell bytes go into an AxCell, are rewritten through bus commands, and are
 * uploaded with UploadData. The returned file path is then passed to the add and update commands
 * sent through _commandSender. The three Save methods follow one order: upload, UpdateCellCommand
 * to get a file ID, optionally re-send the inspection date, then, unless the client is read-only,
 * replace the stored file data with the encrypted bytes. _infos, _currentTablePackage and
 * _unitProject are read as shared form state, and the two sort helpers order tree nodes in place.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Commands.Common;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.InfoCells;
using GarroRa.Commands.InfoChangedCells;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 单位工程窗体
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
        ICommandHandler<ShowProjectSettingFormCommand>,
        ICommandHandler<RefreshDataCommand>,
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
        // Runs the copy inside ProgressTaskForm with a 500 argument and the form's log; each
        // selected package node becomes a new package in the target project, holding new infos
        // copied from the source infos.
        private void CopySelectedInfoPackageToUnitProject(long unitProjectId, string unitProjectName)
        {
            // Only selected nodes whose Tag is an InfoPackageModel are copied; folder or info
            // nodes in the selection are ignored.
            var selectInfoNodes = PackageTreeView.SelectedNodes?.FindAll(m => m.Tag is InfoPackageModel);
            // Nothing happens, not even the progress form, when the selection is null or holds no
            // package nodes.
            if (!(selectInfoNodes?.Count > 0)) return;

            ProgressTaskForm.Start($"正在复制工序到{unitProjectName}...", true, (progressReport, checkCancel, form) =>
            {
                progressReport.Invoke(0, null);

                // The target project's folders are fetched once and then kept up to date locally,
                // so folders created later in this run are found again by the lookup below.
                var folders = _commandSender.SendAndGetResult<List<FolderModel>, GetFoldersCommand>(
                    new GetFoldersCommand { UnitProjectId = unitProjectId }, m => m.ReturnFolders);

                // Link names mapped to the target project's values; every link in the copied cells
                // is resolved against this map instead of the source project's.
                var toUnitProjectLinkAndSettings =
                    _commandSender.SendAndGetResult<Dictionary<string, string>, GetLinkSettingsCommand>(
                        new GetLinkSettingsCommand { UnitProjectId = unitProjectId },
                        m => m.ReturnLinkAndSettings);

                // Resolves one link text: a "[url=Name]" form is reduced to Name, any other text
                // is looked up as it is; an unknown name yields null.
                string GetLinkContentFunc(string linkStr)
                {
                    var m = Regex.Match(linkStr, @"\[url=(.*?)\]");
                    // Example: "[url=Builder]" gives the key "Builder", while plain "Builder" is
                    // used unchanged.
                    var linkName = m.Success ? m.Groups[1].Value : linkStr;
                    if (toUnitProjectLinkAndSettings.TryGetValue(linkName, out string linkValue))
                    {
                        return linkValue;
                    }

                    return null;
                }

                int selectCount = selectInfoNodes.Count;
                int i = 0;

                // One AxCell is reused for every file of every info in the loop and is released on
                // both the cancel path and the normal end.
                AxCell cell = CellUtils.GetCell(null);

                foreach (TreeNode node in selectInfoNodes)
                {
                    // 复制工序到选择的工程中
                    var sourcePackage = (InfoPackageModel)node.Tag;
                    // The new package keeps the source's TablePackageId and Name, gets the fixed
                    // sort number 99999 and starts with no InfoIds; infos are attached one by one
                    // below.
                    long packageId = _commandSender.SendAndGetResult<long, AddPackageCommand>(
                        new AddPackageCommand
                        {
                            UnitProjectId = unitProjectId,
                            TablePackageId = sourcePackage.TablePackageId,
                            Name = sourcePackage.Name,
                            SortNo = 99999,
                            InfoIds = null
                        },
                        m => m.ReturnId);

                    // Each package item points at an info by InfoId; the info itself is copied,
                    // and then linked to the new package with the item's original SortNo.
                    foreach (var nodeItem in sourcePackage.Items)
                    {
                        var copyInfo = _infos.XFind(m => m.Id == nodeItem.InfoId);
                        // Items whose info is not in _infos are skipped silently, so the copied
                        // package can have fewer items than the source.
                        if (copyInfo == null) continue;

                        // 表格、报验、原始记录和语句中有链接，需要替换为选择的单位工程的链接

                        byte[] mbData = GetFileData(copyInfo.Id, InfoCellFileType.Table, copyInfo.TableCellFileId); // 获取模板文件的数据
                        CellUtils.SetContent(cell, mbData);
                        // AllFill with the target-project resolver rewrites every link in the
                        // table cell to the target's values.
                        _commandSender.Send(
                            new FillLinkDefaultContentCommand { Cell = cell, AllFill = true,
                                GetLinkFirstValueFunc = GetLinkContentFunc
                            });
                        // The inspection date in the table is cleared with a null DateTime, so the
                        // copy does not carry the source's date.
                        _commandSender.Send(new FillBaoYanDateTimeCommand { Cell = cell, DateTime = null });
                        var mb = CellUtils.GetContent(cell);
                        string tableCellFilePath = UploadData(mb); // 上传模板数据

                        string baoYanCellFilePath;
                        // Inspection and original-record files are optional: when the source has
                        // no file ID, the copy gets a null path for that type.
                        if (copyInfo.BaoYanCellFileId != null) // 报验规则：有数据则导入，没有数据则不创建
                        {
                            var baoYanCellData =
                                GetFileData(copyInfo.Id, InfoCellFileType.BaoYan, copyInfo.BaoYanCellFileId.Value); // 先获取源报验数据
                            CellUtils.SetContent(cell, baoYanCellData);
                            _commandSender.Send(
                                new FillLinkDefaultContentCommand { Cell = cell, AllFill = true,
                                    GetLinkFirstValueFunc = GetLinkContentFunc
                                });
                            // Like the table, the inspection sheet has its date cleared after the
                            // links are filled.
                            _commandSender.Send(new FillBaoYanDateTimeCommand { Cell = cell, DateTime = null });
                            byte[] baoYanReport = CellUtils.GetContent(cell);
                            baoYanCellFilePath = UploadData(baoYanReport); // 上传报验数据
                        }
                        else
                        {
                            baoYanCellFilePath = null;
                        }

                        // 原始记录
                        string yuanShiCellFilePath;
                        if (copyInfo.YuanShiCellFileId != null) // 原始记录
                        {
                            var yuanShiCellData =
                                GetFileData(copyInfo.Id, InfoCellFileType.YuanShi, copyInfo.YuanShiCellFileId.Value); // 先获取源原始记录数据
                            CellUtils.SetContent(cell, yuanShiCellData);
                            // The original record only has its links refilled; unlike the other
                            // two files, its date is left untouched.
                            _commandSender.Send(
                                new FillLinkDefaultContentCommand { Cell = cell, AllFill = true,
                                    GetLinkFirstValueFunc = GetLinkContentFunc
                                });
                            byte[] yuanShiReport = CellUtils.GetContent(cell);
                            yuanShiCellFilePath = UploadData(yuanShiReport); // 上传原始记录数据
                        }
                        else
                        {
                            yuanShiCellFilePath = null;
                        }

                        // 更新模板分类
                        var tablePackageItem = _currentTablePackage.Items.Find(m => m.MbNodeId == copyInfo.MbNodeId);
                        long? folderId;
                        if (tablePackageItem != null && !string.IsNullOrEmpty(tablePackageItem.MbFolderName))
                        {
                            // An existing target folder is reused only when MbNodeId, OfficialMb
                            // and Name all match.
                            var existFolder = folders.Find(m =>
                                m.MbNodeId == tablePackageItem.MbNodeId && m.OfficialMb == tablePackageItem.OfficialMb &&
                                m.Name == tablePackageItem.MbFolderName);
                            if (existFolder != null)
                            {
                                folderId = existFolder.Id;
                            }
                            else
                            {
                                int sortNo = 1; // 顺序号
                                // The new folder's sort number counts all folders of the same
                                // MbNodeId whatever their OfficialMb. Example: existing sort
                                // numbers 1 and 4 give 5; with no such folder it is 1.
                                var tempSameMbFolders = folders.XFindAll(m => m.MbNodeId == tablePackageItem.MbNodeId);
                                if (tempSameMbFolders?.Count > 0)
                                {
                                    sortNo = tempSameMbFolders.Max(m => m.SortNo) + 1;

                                }
                                // The created folder is also added to the local list, so the next
                                // info with the same folder name reuses it instead of creating a
                                // duplicate.
                                folderId = _commandSender.SendAndGetResult<long, AddFolderCommand>(
                                    new AddFolderCommand
                                    {
                                        OfficialMb = tablePackageItem.OfficialMb,
                                        MbNodeId = tablePackageItem.MbNodeId,
                                        SortNo = sortNo,
                                        UnitProjectId = unitProjectId,
                                        Name = tablePackageItem.MbFolderName
                                    }, m => m.ReturnId);
                                // 将新增加的添加到folders中
                                folders.Add(new FolderModel
                                {
                                    Id = folderId.Value,
                                    Name = tablePackageItem.MbFolderName,
                                    MbNodeId = tablePackageItem.MbNodeId,
                                    OfficialMb = tablePackageItem.OfficialMb,
                                    SortNo = sortNo
                                });
                            }
                        }
                        else
                        {
                            folderId = null;
                        }

                        // 插入工作表格
                        var addInfoResult = _commandSender.SendAndGetResult<AddInfoCommand.ResultModel, AddInfoCommand>(
                            new AddInfoCommand
                            {
                                OfficialMb = copyInfo.OfficialMb,
                                MbId = copyInfo.MbNodeId,
                                FolderId = folderId,
                                Title = copyInfo.Title,
                                UnitProjectId = unitProjectId,
                                BaoYanCellFilePath = baoYanCellFilePath,
                                YuanShiCellFilePath = yuanShiCellFilePath,
                                TableCellFilePath = tableCellFilePath,
                                SerialNumber = copyInfo.SerialNumber,
                                SortNo = copyInfo.SortNo
                            },
                            m => m.ReturnResult);

                        // 插入表格列表项
                        _commandSender.SendAndGetResult<long, AddPackageItemCommand>(
                            new AddPackageItemCommand
                            {
                                PackageId = packageId, InfoId = addInfoResult.Id, SortNo = nodeItem.SortNo
                            }, m => m.ReturnItemId);
                    }

                    // Progress is counted per package, not per info. Example: after the third of
                    // four packages the text is "3/4".
                    i++;
                    int percent = NumberUtils.GetPercentage(i, selectCount);
                    progressReport.Invoke(percent, $"{i}/{selectCount}");

                    // Cancellation is checked only after a whole package is copied, so packages
                    // already copied stay in the target project.
                    if (checkCancel.Invoke())
                    {
                        CellUtils.Release(cell);
                        return;
                    }
                }

                CellUtils.Release(cell);

                progressReport.Invoke(100, null);
            }, form => {}, null, null, _log, 500);
        }

        // 模板节点排序
        private void SortInfoTreeNode(List<TreeNode> nodes)
        {
            // Sorts in place: nodes in the same folder, or both outside any folder, are ordered by
            // info SortNo; nodes in different folders are ordered by their parent folder's SortNo;
            // nodes in a folder come before nodes outside one.
            nodes.Sort((xNode, yNode) =>
            {
                var xInfo = (InfoModel)xNode.Tag;
                var yInfo = (InfoModel)yNode.Tag;
                if ((xInfo.FolderId == null && yInfo.FolderId == null) ||
                    (xInfo.FolderId != null && yInfo.FolderId != null && xInfo.FolderId.Value == yInfo.FolderId.Value))
                {
                    return xInfo.SortNo - yInfo.SortNo;
                }
                else if (xInfo.FolderId != null && yInfo.FolderId != null)
                {
                    // A node with a FolderId must have a parent whose Tag is a FolderModel, or the
                    // cast fails.
                    var xFolder = (FolderModel) xNode.Parent.Tag;
                    var yFolder = (FolderModel) yNode.Parent.Tag;
                    // Example: x in a folder with SortNo 2 and y in one with SortNo 1 gives 1, so
                    // y is placed first.
                    return xFolder.SortNo - yFolder.SortNo;
                }
                else if (xInfo.FolderId != null)
                {
                    return -1;
                }
                else if (yInfo.FolderId != null)
                {
                    return 1;
                }

                return 0;
            });
        }

        // 表格分组节点排序
        private void SortPackageTreeNode(List<TreeNode> nodes)
        {
            // The sort key of each node and its parent is the ToolTipText read as an integer, with
            // empty text counting as 0; every node passed in must have a parent.
            nodes.Sort((xNode, yNode) =>
            {
                int xId = string.IsNullOrEmpty(xNode.ToolTipText) ? 0 : Convert.ToInt32(xNode.ToolTipText);
                int yId = string.IsNullOrEmpty(yNode.ToolTipText) ? 0 : Convert.ToInt32(yNode.ToolTipText);
                int xParentId = string.IsNullOrEmpty(xNode.Parent.ToolTipText) ? 0 : Convert.ToInt32(xNode.Parent.ToolTipText);
                int yParentId = string.IsNullOrEmpty(yNode.Parent.ToolTipText) ? 0 : Convert.ToInt32(yNode.Parent.ToolTipText);

                // Siblings are ordered by their own key; otherwise the parents' keys decide.
                // Example: parent 2, child 5 against parent 1, child 9 gives 1, so the second node
                // sorts first.
                if (xParentId == yParentId)
                {
                    return xId - yId;
                }
                else
                {
                    return xParentId - yParentId;
                }
            });
        }

        // 上传文件
        private string UploadData(byte[] data)
        {
            // Asks the server for temporary upload details for a file named "cell.data" of the
            // given length; the bytes are then put to PutUrl with the returned authorization.
            var result = _commandSender.SendAndGetResult<GetTempFileUploadInfoCommand.ResultModel,
                GetTempFileUploadInfoCommand>(
                new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = data.Length },
                m => m.ReturnResult);
            QCloudUtils.Put(result.PutUrl, result.Authorization, data);
            // The returned FilePath is what the add and update commands take as the cell file
            // path.
            return result.FilePath;
        }

        // 清除报验单
        private void ClearBaoYuanCell(InfoModel info)
        {
            // Removes both the cell record and the stored file data for the inspection type of
            // this info in the current project.
            _commandSender.Send(new RemoveCellCommand {InfoId = info.Id, CellFileType = InfoCellFileType.BaoYan});
            _commandSender.Send(new RemoveFileDataCommand
            {
                InfoId = info.Id, CellFileType = InfoCellFileType.BaoYan, UnitProjectId = _unitProject.Id
            });
            // Clearing the ID on the model makes later checks treat the info as having no
            // inspection sheet.
            info.BaoYanCellFileId = null;
        }

        // 清除原始记录
        private void ClearYuanShiCell(InfoModel info)
        {
            _commandSender.Send(new RemoveCellCommand { InfoId = info.Id, CellFileType = InfoCellFileType.YuanShi });
            _commandSender.Send(new RemoveFileDataCommand
            {
                InfoId = info.Id, CellFileType = InfoCellFileType.YuanShi, UnitProjectId = _unitProject.Id
            });
            // Same as the inspection case, but for the original-record type.
            info.YuanShiCellFileId = null;
        }

        /// <summary>
        /// 保存报验表
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cellData"></param>
        private void SaveBaoYanCell(InfoModel info, byte[] cellData)
        {
            // 保存之前先获取原始的报验日期，准备判断报验日期是否有变化
            DateTime? oldBaoYanDate = GetBaoYanDate(info);

            // 上传服务器
            string baoYanCellFilePath = UploadData(cellData);

            // 提交保存请求，获取文件ID
            var baoYanCellFileId = _commandSender.SendAndGetResult<long, UpdateCellCommand>(
                new UpdateCellCommand
                {
                    CellFilePath = baoYanCellFilePath, CellFileType = InfoCellFileType.BaoYan, InfoId = info.Id
                }, m => m.ReturnCellFileId);

            if (oldBaoYanDate != null) // 如果已经修改报验日期
            {
                // 修改报验日期
                _commandSender.Send(new UpdateBaoYanDateCommand { InfoId = info.Id, BaoYanDate = oldBaoYanDate });
            }

            // In read-only mode the new file is uploaded and registered, but the model's file ID
            // and the stored file data are left as they were.
            if (!ClientLoginType.ReadOnly)
            {
                // 清除已更改的报验表
                _commandSender.Send(new RemoveFileDataCommand
                    { CellFileType = InfoCellFileType.BaoYan, InfoId = info.Id, UnitProjectId = _unitProject.Id });
                // The model takes the file ID returned by UpdateCellCommand, which keys the
                // encrypted data saved next.
                info.BaoYanCellFileId = baoYanCellFileId;

                // 保存文件数据表
                _commandSender.Send(
                    new GarroRa.Commands.InfoCells.SaveFileDataCommand()
                    {
                        FileId = baoYanCellFileId,
                        FileData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.V1),
                    });
            }
        }

        /// <summary>
        /// 保存原始记录
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cellData"></param>
        private void SaveYuanShiCell(InfoModel info, byte[] cellData)
        {
            // 上传服务器
            string cellFilePath = UploadData(cellData);

            // 提交保存请求，获取文件ID
            var cellFileId = _commandSender.SendAndGetResult<long, UpdateCellCommand>(
                new UpdateCellCommand
                {
                    CellFilePath = cellFilePath, CellFileType = InfoCellFileType.YuanShi, InfoId = info.Id
                }, m => m.ReturnCellFileId);

            // 报验日期保持不变
            DateTime? oldBaoYanDate = GetBaoYanDate(info);
            if (oldBaoYanDate != null) // 如果已经修改报验日期
            {
                 // 修改报验日期
                _commandSender.Send(new UpdateBaoYanDateCommand { InfoId = info.Id, BaoYanDate = oldBaoYanDate });
            }

            // Same read-only rule as the inspection sheet: the stored data of the old type is
            // removed and the encrypted bytes are saved under the new ID.
            if (!ClientLoginType.ReadOnly)
            {
                _commandSender.Send(new RemoveFileDataCommand
                    { CellFileType = InfoCellFileType.YuanShi, InfoId = info.Id, UnitProjectId = _unitProject.Id });
                info.YuanShiCellFileId = cellFileId;

                _commandSender.Send(
                new GarroRa.Commands.InfoCells.SaveFileDataCommand()
                {
                    FileId = cellFileId,
                    FileData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.V1),
                });
            }
        }

        /// <summary>
        /// 保存工作表
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cellData"></param>
        private void SaveTableCell(InfoModel info, byte[] cellData)
        {
            // 上传服务器
            string cellFilePath = UploadData(cellData);

            // 提交保存请求，获取文件ID
            var cellFileId = _commandSender.SendAndGetResult<long, UpdateCellCommand>(
                new UpdateCellCommand
                {
                    CellFilePath = cellFilePath, CellFileType = InfoCellFileType.Table, InfoId = info.Id
                }, m => m.ReturnCellFileId);

            // The table save does not read the date back from the info; it writes the form's
            // _byDate, and only when that is set.
            if (_byDate != null) // 如果已经修改报验日期
            {
                // 修改报验日期
                _commandSender.Send(new UpdateBaoYanDateCommand { InfoId = info.Id, BaoYanDate = _byDate });
            }

            // When not read-only, the old table file data is removed, the model takes the new ID,
            // and the cell is stored encrypted with version V1.
            if (!ClientLoginType.ReadOnly)
            {
                _commandSender.Send(new RemoveFileDataCommand
                    { CellFileType = InfoCellFileType.Table, InfoId = info.Id, UnitProjectId = _unitProject.Id });
                info.TableCellFileId = cellFileId;

                // 保存文件数据表
                _commandSender.Send(
                    new GarroRa.Commands.InfoCells.SaveFileDataCommand()
                    {
                        FileId = cellFileId,
                        FileData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.V1),
                    });
            }
        }
    }
}
