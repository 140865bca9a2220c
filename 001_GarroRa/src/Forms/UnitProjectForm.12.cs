using AxCELL50LibU;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using BraroRia.Commands.Common;
using BraroRia.Links;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Mbs;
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
using System.Globalization;
using System.Windows.Forms;

namespace GarroRa.Forms {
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
        ICommandHandler<ExportSummaryCommand>,
        ICommandHandler<GetPrintNodesCommand>,
        ICommandHandler<GetImportNodesCommand>,
        ICommandHandler<GetImportTemplateNodesCommand>,
        ICommandHandler<GetImportWbsMbNodesCommand>,
        ICommandHandler<GetImportWbsPackageNodesCommand>,
        ICommandHandler<RefreshAllTableCommand>,
        ICommandHandler<ShowCurrentNodePropertyEditCommand>,
        ICommandHandler<FastAddTableCommand>,
        ICommandHandler<FastAddPackageCommand>,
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
        IEventHandler<RefreshDataEvent> {

        /// <summary>
        /// 取得报验日期
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private DateTime? GetBaoYanDate(InfoModel info) {
            string dateStr = "";
            // Work cell loaded first from the table file and then, if that yields no date, from
            // the inspection file. A table date is returned before the inspection file is read.
            var workCell = CellUtils.GetCell(null);
            var data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
            if (data != null) {
                CellUtils.SetContent(workCell, data);
                // Link code "e13" is tried first and "edw001001001001" only when the first gives
                // null or empty text. The two codes are used as they stand.
                dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "e13");
                if (string.IsNullOrEmpty(dateStr)) {
                    dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "edw001001001001");
                }
                if (!string.IsNullOrEmpty(dateStr)) {
                    DateTime date;
                    // Only the exact pattern parses, e.g. "2023年05月07日". "2023年5月7日" fails
                    // TryParseExact and falls through to the next source.
                    string[] formats = { "yyyy年MM月dd日" };
                    if (DateTime.TryParseExact(dateStr, formats, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) {
                        return date;
                    }
                }
            }
            // Inspection file is consulted only when the table file gave no parsable date and the
            // record has an inspection file id.
            if (info.BaoYanCellFileId != null) {
                var baoYanData = GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value);
                if (baoYanData != null) {
                    CellUtils.SetContent(workCell, baoYanData);
                    dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "e13");
                    if (string.IsNullOrEmpty(dateStr)) {
                        dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "edw001001001001");
                    }
                    if (!string.IsNullOrEmpty(dateStr)) {
                        DateTime date;
                        string[] formats = { "yyyy年MM月dd日" };
                        if (DateTime.TryParseExact(dateStr, formats, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) {
                            return date;
                        }
                    }
                }
            }
            // Release is reached only when no date is found. The early returns above leave the
            // work cell unreleased.
            CellUtils.Release(workCell);
            return null;
        }

        /// <summary>
        /// 是否存在报验日期的link
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private bool IsExistBaoyanDateLink(AxCell cell) {
            //返回所有的link
            var links = LinkUtils.GetCellLinkModels(cell);
            // Matches on the link's Note, not on its content. Any single link noted "e13" is
            // enough.
            foreach (var item in links) {
                if (item.Note == "e13") {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 生成原始记录
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="eachNodeBuildedCallback"></param>
        private void CreateYuan(
            List<TreeNode> nodes,
            Action<TreeNode> eachNodeBuildedCallback) {
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            // Null list and empty list are both rejected. "nodes?.Count > 0" is false for null, so
            // the negation throws.
            if (!(nodes?.Count > 0)) {
                throw new BizException("请选择节点");
            }
            //先保存一下当前编辑的资料
            _commandSender.Send(new SaveCellIfOpenCommand());
            ProgressTaskForm.Start("生成原始记录", true,
                (progressReport, checkCancel, form) => {
                    BuildYuanShiCells(nodes, eachNodeBuildedCallback, progressReport, checkCancel, form);
                },
                (form)=> { }, null, null, _log, 500);
        }

        private void SetDate(
            List<TreeNode> nodes,
            Action<TreeNode> setCallback) {
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            if (!(nodes?.Count > 0)) {
                throw new BizException("请选择节点");
            }
            // One dialog row per node, keyed by the record id as a string. The date starts empty
            // so the user sets each one.
            var models = new List<GarroRa.Forms.Common.SetDateForm.ItemModel>();
            foreach (var node in nodes) {
                var info = (InfoModel)node.Tag;
                models.Add(new GarroRa.Forms.Common.SetDateForm.ItemModel {
                    Id = info.Id.ToString(),
                    Name = node.Text,
                    Date = null
                });
            }
            GarroRa.Forms.Common.SetDateForm.ResultModel result;
            using (var dlg = new GarroRa.Forms.Common.SetDateForm(models)) {
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    result = dlg.Result;
                }
                else {
                    // Cancelling the dialog returns before anything is saved or any progress
                    // window is opened.
                    return;
                }
            }
            //先保存一下当前编辑的资料
            _commandSender.Send(new SaveCellIfOpenCommand());
            ProgressTaskForm.Start("设置日期", true,
                (progressReport, checkCancel, form) => {
                    // -1 is sent before the loop starts. The real percentage follows once the
                    // first node is counted.
                    progressReport.Invoke(-1, "");
                    var nIndex = 0;
                    var nCount = nodes.Count;
                    // One work cell is reused for every file of every node. Each file's content
                    // replaces the previous one through SetContent.
                    var cell = CellUtils.GetCell(null);
                    foreach (var node in nodes) {
                        nIndex++;
                        // Percentage is counted before the node is processed. For 4 nodes the
                        // first step reports 1/4, i.e. GetPercentage(1, 4).
                        progressReport.Invoke(NumberUtils.GetPercentage(nIndex, nCount), string.Format("{0}/{1}", nIndex, nCount));
                        //获取资料记录
                        var info = (InfoModel)node.Tag;
                        // Dialog result is looked up by the same string id used to build the rows.
                        // The chosen date is read from the match.
                        var date = result.Dates.XFind(m => m.Id == info.Id.ToString()).Date;
                        //是否要修改表格资料设置日期
                        if (result.Primary) {
                            var data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
                            CellUtils.SetContent(cell, data);
                            // Filling returns how many places received the date. A file is written
                            // back only when at least one place changed, so a file with nothing to
                            // fill is left untouched.
                            var count = _commandSender.SendAndGetResult(new FillBaoYanDateTimeCommand {
                                Cell = cell,
                                DateTime = date
                            }, m => m.ReturnFillAmount);
                            if (count > 0) {
                                SaveTableCell(info, CellUtils.GetContent(cell));
                            }
                            // Cancellation is checked after each file is saved, never in the
                            // middle of a save. Returning here skips the cell release and the
                            // final selection callback.
                            if (checkCancel()) {
                                return;
                            }
                        }
                        //是否要修改报验资料设置日期
                        if (result.BaoYan && info.BaoYanCellFileId != null) {
                            var data = GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value);
                            CellUtils.SetContent(cell, data);
                            var count = _commandSender.SendAndGetResult(new FillBaoYanDateTimeCommand {
                                Cell = cell,
                                DateTime = date
                            }, m => m.ReturnFillAmount);
                            if (count > 0) {
                                SaveBaoYanCell(info, CellUtils.GetContent(cell));
                            }
                            if (checkCancel()) {
                                return;
                            }
                        }
                        //是否要修改原始记录设置日期
                        if (result.YuanShi && info.YuanShiCellFileId != null) {
                            var data = GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value);
                            CellUtils.SetContent(cell, data);
                            var count = _commandSender.SendAndGetResult(new FillBaoYanDateTimeCommand {
                                Cell = cell,
                                DateTime = date
                            }, m => m.ReturnFillAmount);
                            if (count > 0) {
                                SaveYuanShiCell(info, CellUtils.GetContent(cell));
                            }
                            if (checkCancel()) {
                                return;
                            }
                        }
                        // Tree nodes belong to the UI thread, so scrolling is marshalled with
                        // Invoke from the worker.
                        this.Invoke(() => {
                            node.EnsureVisible();
                        });
                    }
                    CellUtils.Release(cell);
                    //选中导航树的指定节点
                    setCallback?.Invoke(nodes[nodes.Count - 1]);
                    progressReport.Invoke(100, "");

                }, null, null, null, _log, 500);
        }

        private void ClearYuan(List<TreeNode> nodes, Action<TreeNode> clearedCallback) {
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            if (!(nodes?.Count > 0)) {
                throw new BizException("请选择节点");
            }
            //先保存一下当前编辑的资料
            _commandSender.Send(new SaveCellIfOpenCommand());
            ProgressTaskForm.Start("清除原始记录", true,
                (progressReport, checkCancel, form2) => {
                    progressReport.Invoke(-1, "");
                    var nIndex = 0;
                    var nCount = nodes.Count;
                    foreach (var node in nodes) {
                        var info = (InfoModel)node.Tag;
                        // Records without an original-record file are counted for progress but not
                        // cleared or scrolled to.
                        if (info.YuanShiCellFileId != null) {
                            ClearYuanShiCell(info);
                            this.Invoke(() => {
                                node.EnsureVisible();
                            });
                        }
                        nIndex++;
                        progressReport.Invoke(NumberUtils.GetPercentage(nIndex, nCount), string.Format("{0}/{1}", nIndex, nCount));
                    }
                    //选中导航树的指定节点
                    clearedCallback?.Invoke(nodes[nodes.Count - 1]);
                    progressReport.Invoke(100, "");

                }, null, null, null, _log, 500);
        }

        /// <summary>
        /// 汇总
        /// </summary>
        /// <param name="node"></param>
        /// <param name="mb"></param>
        /// <param name="buildedCallback"></param>
        private void Collection(TreeNode node, UniteMbNodeModel mb, Action<TreeNode> buildedCallback) {
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            // Summaries are built only for static template nodes. A null template or any other
            // node type returns silently.
            if (!MbNodeUtils.IsStaticTable(mb?.NodeType)) {
                return;
            }

            // Closing the open record, rather than only saving it, frees its cell before a new one
            // is built.
            _commandSender.Send(new CloseInfoCommand());//为节省内存，先关闭当前编辑的资料

            int sortNo;
            int serialNumber;
            var infos = _infos.XFindAll(m => m.MbNodeId == mb.Id);
            // A new summary goes after existing records of this template. With SortNo values 1..3
            // and SerialNumber max 5, it gets 4 and 6. With no records, both start at 1.
            if (infos?.Count > 0) {
                sortNo = CollectionUtils.Max(infos, m => m.SortNo) + 1;
                serialNumber = CollectionUtils.Max(infos, m => m.SerialNumber) + 1;
            }
            else {
                sortNo = 1;
                serialNumber = 1;
            }

            // This task is started as not cancellable, and checkCancel is never consulted.
            ProgressTaskForm.Start("汇总", false,
                (progressReport, checkCancel, f) => {
                    progressReport.Invoke(-1, null);

                    byte[] data = null;
                    // With a null node, a new summary table is built from the template. Otherwise
                    // the existing table record is refilled in place.
                    if (node == null) {
                        //获取模板表格
                        data = _commandSender.SendAndGetResult(new GetMbNodeCellDataCommand { MbNodeId = mb.Id, OfficialMb = mb.OfficialMb }, m => m.ReturnCellData);
                    }
                    else {
                        //获取表格资料
                        var info = node.Tag as InfoModel;
                        data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
                    }

                    var cell = CellUtils.GetCell(data);
                    //获取设置
                    var setting = _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
                    //填充封面固定信息
                    CellFillDefaultInfo(cell, true);
                    _commandSender.Send(new FillInfoForCreatePrimaryTableCommand()
                    {
                        Cell = cell,
                        PartName = null,
                        GetProjectInfoFbfxName = () => {
                            return mb.TableName;
                        },
                        GetProjectInfoFbfxNumber = () => {
                            return mb.TableNumber;
                        },
                        GetProjectInfoFbfxBuZiName = () => {
                            return _commandSender.SendAndGetResult(new GetFbfxNameCommand { MbNodeId = mb.Id, OfficialMb = mb.OfficialMb }, m => m.ReturnName);
                        },
                    });
                    // Serial number is written only when the setting enables it. The computed
                    // number is still used for the new record either way.
                    if (setting.AutoFillTableNumber) {
                        _commandSender.Send(new FillSerialNumberCommand { Cell = cell, SerialNumber = serialNumber });
                    }
                    // Item-type nodes use the item summary. Every other static type uses the
                    // sub-item summary.
                    if (mb.NodeType == MbNodeType.Xiang) {
                        CollectionXiang(cell, mb);
                    }
                    else {
                        CollectionBuZi(cell, mb);
                    }

                    // Content is read before Release, because the cell is gone once released.
                    data = CellUtils.GetContent(cell);
                    CellUtils.Release(cell);
                    if (node == null) {
                        //插入新的记录
                        var newInfo = AddTable(mb, null, mb.Title + "汇总表", data, sortNo, serialNumber, null);
                        // Adding the tree node must run on the UI thread. The new node is returned
                        // from Invoke so the callback can select it.
                        var newNode = this.Invoke(() => {
                            SetCurrentFormActive();
                            TreeNode infoNode = MappingInfoNode(newInfo);
                            ((TreeView)InfoTreeView).Nodes.Add(infoNode);
                            return infoNode;
                        });
                        buildedCallback?.Invoke(newNode);
                    }
                    else {
                        //更新原资料记录
                        var info = node.Tag as InfoModel;
                        SaveTableCell(info, data);
                        buildedCallback?.Invoke(node);
                    }
                    progressReport.Invoke(100, null);
                }, null, null, null, _log, 500);
        }
    }
}
