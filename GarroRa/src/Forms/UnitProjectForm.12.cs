/*
 * Builds and maintains the extra records attached to each info node of the navigation tree:
 * original records generated from a template the user picks, report dates written into table,
 * report and original record files, cleared original records, and summary tables for static table
 * template nodes. The node-list operations first check that a unit project is open and that nodes
 * are selected. They send SaveCellIfOpenCommand and then run their loop inside
 * ProgressTaskForm.Start, reporting index/count and stopping when the cancel delegate returns
 * true. Cells are loaded through GetFileData and changed by commands sent through _commandSender.
 * They are then written back with the Save*Cell helpers and freed with CellUtils.Release. Tree and
 * dialog work from the task goes through Invoke, and a node is handed to the caller's callback at
 * the end.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using BraroRia.Commands.Common;
using BraroRia.Commands.Yuans;
using BraroRia.Jians.JianTF;
using BraroRia.Links;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.Apis.Axis;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.SystemTables;
using GarroRa.Commands.UnitProjects;
using GarroRa.Forms.Common;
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
        ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>,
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
            // Starting empty means a node with no table data falls straight through to the report
            // file lookup.
            string dateStr = "";
            // One empty work cell is reused for both the table file and the report file, so it is
            // created once and released on each of the three return paths.
            var workCell = CellUtils.GetCell(null);
            // The table file wins: the report file is read only when the table has no data, no
            // content under either link, or content that does not parse.
            var data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
            if (data != null) {
                CellUtils.SetContent(workCell, data);
                // The "e13" link is tried first; the second link code is read only when the first
                // gives null or empty text.
                dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "e13");
                if (string.IsNullOrEmpty(dateStr)) {
                    dateStr = LinkUtils.GetFirstContentByLinkCode(workCell, "edw001001001001");
                }
                if (!string.IsNullOrEmpty(dateStr)) {
                    DateTime date;
                    // Exact match only, so text in any other layout makes TryParseExact return
                    // false and the search moves on instead of throwing.
                    string[] formats = { "yyyy年MM月dd日" };
                    if (DateTime.TryParseExact(dateStr, formats, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) {
                        CellUtils.Release(workCell);
                        return date;
                    }
                }
            }
            // BaoYanCellFileId is nullable, and a node without a report file skips this lookup and
            // returns null.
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
                            CellUtils.Release(workCell);
                            return date;
                        }
                    }
                }
            }
            // Release here covers the path where no date is found. The early returns above
            // release the work cell themselves.
            CellUtils.Release(workCell);
            // BuildYuanShiCells passes this value, null included, straight to the selection
            // dialog.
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
            // Returns on the first link whose Note equals "e13", so duplicates do not matter; an
            // empty link list gives false.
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
            // Both guards throw before anything is saved or a progress window opens.
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            // A lifted comparison with null is false, so this test rejects both a null list and an
            // empty one.
            if (!(nodes?.Count > 0)) {
                throw new BizException("请选择节点");
            }
            //先保存一下当前编辑的资料
            _commandSender.Send(new SaveCellIfOpenCommand());
            // All work happens in BuildYuanShiCells, which receives the task's progress, cancel
            // and form delegates; the completion callback is an empty lambda.
            ProgressTaskForm.Start("生成原始记录", true,
                (progressReport, checkCancel, form) => {
                    BuildYuanShiCells(nodes, eachNodeBuildedCallback, progressReport, checkCancel, form);
                },
                (form)=> { }, null, null, _log, 500);
        }

        // Collects the dialog inputs from the first selected node and asks the user for a template
        // and options. Then, for each Jian-type node, it builds an original record from the
        // template and that node's table. It fills part name, capacity and fonts, saves the
        // record, and stamps the primary date into the stored record.
        private void BuildYuanShiCells(List<TreeNode> nodes, Action<TreeNode> eachNodeBuildedCallback, ProgressTaskForm.ProgressReport progressReport, XFunc<bool> checkCancel, Form f)
        {
            // -1 is reported before any real percentage, as in SetDate and ClearYuan.
            progressReport(-1, null);
            // 得到“补充填报信息”对话框必须的原始记录表列表
            var capacityTypes = new List<string>();
            {
                // Only the first selected node supplies the capacity and part keys shown in the
                // dialog; the other selected nodes do not change that list.
                var model = (InfoModel)nodes[0].Tag;
                // A missing table file aborts the whole run with BizException before the dialog
                // appears.
                var cellContent = this.GetFileData(model.Id, InfoCellFileType.Table, model.TableCellFileId);
                if (cellContent == null)
                {
                    throw new BizException("表格内容找不到");
                }
                var cell = CellUtils.GetCell(cellContent);
                var unityJian = BraroRia.Jians.JianUnity.JianUtils.GetJian(cell);
                var tfJian = JianTFUtils.GetJian(cell);
                // Either Jian kind is enough; when both are present the unity one supplies the
                // keys.
                if (unityJian == null && tfJian == null)
                {
                    throw new BizException("表格的检验批设置为空");
                }
                if (unityJian != null)
                {
                    // Only non-empty keys are kept; a null PartAndUnits leaves capacityTypes null,
                    // and the dialog then gets null through capacityTypes?.ToArray().
                    capacityTypes = unityJian.PartAndUnits?.FindAll(m => !string.IsNullOrEmpty(m.Key)).Mapping(m => m.Key);
                } else
                {
                    capacityTypes = tfJian.PartAndUnits?.FindAll(m => !string.IsNullOrEmpty(m.Key)).Mapping(m => m.Key);
                }
                // This cell is only read for the keys, so it is released before the dialog opens.
                CellUtils.Release(cell);
            }
            // 读取报验日期
            var bgRq = this.GetBaoYanDate((InfoModel)nodes[0].Tag);
            // 读取原始记录表
            var yuanTables = this._commandSender.SendAndGetResult<List<SystemTableModel>, GetYuanShiTablesCommand>(new GetYuanShiTablesCommand(), m => m.ReturnTables);
            // 读取设置数据
            var appSetting = this._commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);

            // 弹出对话框
            var result = this.Invoke(() =>
            {
                // Invoke runs the dialog on the form's thread. Each template entry uses its title
                // as both Id and Title, and its cell data is fetched through GetCellFunc.
                using (var form = new SelectOriginalRecordInfoForm(this._logFactory, yuanTables.Mapping(m => new SelectTableModel()
                {
                    Id = m.Title,
                    IsFolder = false,
                    ParentId = null,
                    Title = m.Title,
                    GetCellFunc = () =>
                    {
                        // Runs only when GetCellFunc is called, so building the list itself sends
                        // no cell data requests.
                        var command = new GetMbCellDataCommand()
                        {
                            CellInfoId = m.CellInfoId
                        };
                        return this._commandSender.SendAndGetResult<byte[], GetMbCellDataCommand>(command, m2 => m2.ReturnCellData);
                    }
                }), capacityTypes?.ToArray(), appSetting.AutoFillRandom, appSetting.OriginalRecordNumberCellSplited,
                    appSetting.OriginalRecordSameProjectOutputMode, bgRq, appSetting.OriginalRecordTable, () =>
                    {
                        // Factory for the axis manager opened from the dialog; its four lambdas
                        // load, delete, add and update axes of the open unit project through
                        // commands.
                        var form2 = new NYAppCommon.Forms.Common.AxisesManageForm(
                            () =>
                            {
                                var getCommand = new GetAxesCommand()
                                {
                                    UnitProjectId = this._unitProject.Id
                                };
                                var axes = _commandSender.SendAndGetResult<List<AxisModel>, GetAxesCommand>(getCommand, m => m.ReturnAxisModelList);
                                // 轴线的各项在管理窗口中一行一项
                                return axes?.Mapping(m => new NYAppCommon.Forms.Common.AxisesManageForm.AxisesModel()
                                {
                                    Id = m.Id.ToString(),
                                    Name = m.Name,
                                    Content = string.Join(Environment.NewLine, m.AxisItems ?? new List<string>())
                                }) ?? new List<NYAppCommon.Forms.Common.AxisesManageForm.AxisesModel>();
                            },
                            axisId =>
                            {
                                // The manager form holds ids as strings, so long.Parse turns them
                                // back into numbers and throws on non-numeric text.
                                var command = new DeleteAxisCommand()
                                {
                                    AxisId = long.Parse(axisId)
                                };
                                _commandSender.Send(command);
                            },
                            arg =>
                            {
                                var command = new AddAxisCommand()
                                {
                                    UnitProjectId = this._unitProject.Id,
                                    AxisName = arg.Name
                                };
                                // The id returned by AddAxisCommand is handed back as text through
                                // arg.ReturnId.
                                arg.ReturnId = _commandSender.SendAndGetResult<long, AddAxisCommand>(command, m => m.ReturnId).ToString();
                            },
                            arg =>
                            {
                                // Content is split on each CR and LF character with empty entries
                                // dropped, so "A\r\nB\r\n\r\nC" gives A, B, C; a null Content
                                // gives an empty list.
                                var command = new UpdateAxisItemsCommand()
                                {
                                    AxisId = long.Parse(arg.Id),
                                    AxisItemNames = (arg.Content ?? string.Empty).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Mapping(m => m)
                                };
                                _commandSender.Send(command);
                            }
                            );
                        return form2;
                    }))
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    // Cancel or any other non-OK result gives null, which ends the build at the
                    // check below without saving settings.
                    return form.ShowDialog(this) == DialogResult.OK ? form.ReturnResult : null;
                }
            });

            if (result == null)
            {
                return;
            }
            // Written back only after the user confirms; these are the same settings read through
            // GetSettingsCommand and passed into the dialog on the next run.
            this._commandSender.Send(new SaveSettingsCommand()
            {
                OriginalRecordTable = result.TableName,
                OriginalRecordNumberCellSplited = result.NumberCellSplited,
                OriginalRecordSameProjectOutputMode = result.SameProjectOutputMode
            });


            // 初始化 cell
            var cell2 = CellUtils.GetCell(result.CellContent);
            // cell2 now holds the chosen template; cover info and, if the user set one, a report
            // date are filled here once for all nodes.
            this.CellFillDefaultInfo(cell2, true);
            if (result.FillDateTime != null)
            {
                this._commandSender.Send(new FillBaoYanDateTimeCommand()
                {
                    Cell = cell2,
                    DateTime = result.FillDateTime.Value
                });
            }

            // Snapshot taken before cell2 is reused for each node's table, so every node's build
            // starts from the same prepared template.
            var cellContent3 = cell2.GetContent();
            var total = nodes.Count;
            var currIndex = 0;
            // Nodes are handled in list order; cancel is checked at the top of each pass and again
            // after the date stamping.
            foreach (var node in nodes)
            {
                if (checkCancel())
                {
                    break;
                }
                var info = (InfoModel)node.Tag;
                var mb = this._commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand()
                {
                    MbNodeId = info.MbNodeId,
                    OfficialMb = info.OfficialMb
                }, m => m.ReturnInfo);
                // Skipped nodes do not advance currIndex, so the progress text can stop short of
                // total: 5 nodes with 1 skipped ends at 4/5.
                if (mb?.NodeType != MbNodeType.Jian)
                {
                    continue;
                }
                var cellContent = this.GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);

                string capatity = string.Empty;
                // cell2 holds the node's table while capacity is read; the template survives in
                // cellContent3.
                cell2.SetContent(cellContent);
                // The unity Jian position is read first, then the TF one; if neither gives a Jian,
                // capatity stays empty and no capacity fill happens below.
                if (BraroRia.Jians.JianUnity.JianUtils.IsJian(cell2) ||JianTFUtils.IsJian(cell2))
                {
                    // 读取检验批容量内容
                    var jian = BraroRia.Jians.JianUnity.JianUtils.GetJian(cell2);
                    if (jian != null)
                    {
                        capatity = cell2.GetCellString(jian.CapacityPosition);
                    } else
                    {
                        var tfJian = JianTFUtils.GetJian(cell2);
                        if(tfJian != null)
                        {
                            capatity = cell2.GetCellString(tfJian.CapacityPosition);
                        }
                    }
                }

                // The command gets the node table both as cell2 and as raw bytes, plus the
                // prepared template bytes, and returns the generated record. The fbfx name and
                // path lambdas send their commands only when invoked.
                var yuanShiData = this._commandSender.SendAndGetResult<byte[], BuildYuanCommand>(new BuildYuanCommand()
                {
                    Cell = cell2,
                    ProjectInfoName = info.Title,
                    ProjectInfoSerialNumber =  info.SerialNumber,
                    ProjectInfoCellContent = cellContent,
                    AutoFillRandom = result.Random,
                    Less2RandomDecimalDigits = appSetting.RandomLess2DecimalDigits,
                    RandomDecimalDigits = appSetting.RandomDecimalDigits,
                    JianCheckRecordFormatContent = appSetting.JianCheckRecordFormat,
                    JianTFCheckRecordFormatContent = appSetting.JianTFCheckRecordFormat,
                    GetProjectInfoFbfxBuZiName = () =>
                    {
                        return mb != null ? this._commandSender.SendAndGetResult<string, GetFbfxNameCommand>(new GetFbfxNameCommand()
                        {
                            MbNodeId = mb.Id,
                            OfficialMb = mb.OfficialMb
                        }, m => m.ReturnName) : null;
                    },
                    GetProjectInfoFbfxName = () => mb?.TableName,
                    GetProjectInfoFbfxNumber = () => mb?.TableNumber,
                    GetProjectInfoFbfxPath = () =>
                    {
                        return mb != null ? this._commandSender.SendAndGetResult<string[], GetFbfxPathCommand>(new GetFbfxPathCommand()
                        {
                            MbNodeId = mb.Id,
                            OfficialMb = mb.OfficialMb
                        }, m => m.ReturnName) : null;
                    },
                    CapacityAndPartes = result.CapacityAndPartNames,
                    YuanName = result.TableName,
                    YuanCellContent = cellContent3,
                    YuanCheckSituationFormatContent = appSetting.YuanCheckSituationFormat,
                    SameProjectOutputMode = result.SameProjectOutputMode,
                    SplitCell = result.NumberCellSplited,
                    AutoFillTableNumber = appSetting.AutoFillTableNumber,
                }, m => m.ReturnCellContent);
                // From here cell2 is the generated record, and the fill commands below edit it,
                // not the node table.
                cell2.SetContent(yuanShiData);

                this._commandSender.Send(new FillPartNameCommand()
                {
                    Cell = cell2,
                    PartName = info.Title
                });

                // Capacity is filled only when a non-empty value was read above.
                if (!string.IsNullOrEmpty(capatity))
                {
                    this._commandSender.Send(new FillCapacityCommand()
                    {
                        Cell = cell2,
                        Capacity = capatity
                    });
                }

                // Runs when either font setting is non-empty; both values go to UpdateCellFont as
                // they are.
                if (!string.IsNullOrEmpty(appSetting.TableFont) || !string.IsNullOrEmpty(appSetting.UserFont))
                {
                    this.UpdateCellFont(cell2, appSetting.TableFont, appSetting.UserFont);
                }

                // First save of the generated record, made before the stored file is reloaded
                // below.
                this.SaveYuanShiCell(info, cell2.GetContent());

                // The record is then reloaded from its stored file and the primary date filled in;
                // a second save happens only when at least one place was filled.
                var primaryDate = this.GetPrimaryDate(info);
                if (info.YuanShiCellFileId != null)
                {
                    var yuanShiGzFileContent = this.GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value);
                    cell2.SetContent(yuanShiGzFileContent);
                    var filledCount = this._commandSender.SendAndGetResult<int, FillBaoYanDateTimeCommand>(new FillBaoYanDateTimeCommand()
                    {
                        Cell = cell2,
                        DateTime = primaryDate
                    }, m => m.ReturnFillAmount);
                    if (filledCount > 0)
                    {
                        this.SaveYuanShiCell(info, cell2.GetContent());
                    }
                    // A cancel here ends the method at once.
                    if (checkCancel())
                    {
                        return;
                    }
                }
                // EnsureVisible touches the TreeView, so it goes through Invoke.
                this.Invoke(() =>
                {
                    node.EnsureVisible();
                });

                currIndex += 1;
                // With currIndex 3 of total 8 this reports GetPercentage(3, 8) and the text "3/8".
                progressReport(NumberUtils.GetPercentage(currIndex, total), $"{currIndex}/{total}");
            }
            CellUtils.Release(cell2);
            // The callback gets the last selected node even if that node was skipped or the loop
            // broke on cancel; CreateYuan guarantees the list is not empty.
            eachNodeBuildedCallback?.Invoke(nodes[nodes.Count - 1]);
        }

        // Asks for a date per selected node, then writes it into the kinds of file the user ticked
        // (table, report, original record) for each node.
        private void SetDate(
            List<TreeNode> nodes,
            Action<TreeNode> setCallback) {
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            if (!(nodes?.Count > 0)) {
                throw new BizException("请选择节点");
            }
            // One row per node, keyed by the info id as text and labelled with the tree text, with
            // the date left empty for the user.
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
                // Any result other than OK returns before anything is saved or the progress task
                // starts.
                if (dlg.ShowDialog() == DialogResult.OK) {
                    result = dlg.Result;
                }
                else {
                    return;
                }
            }
            //先保存一下当前编辑的资料
            _commandSender.Send(new SaveCellIfOpenCommand());
            ProgressTaskForm.Start("设置日期", true,
                (progressReport, checkCancel, form) => {
                    progressReport.Invoke(-1, "");
                    var nIndex = 0;
                    var nCount = nodes.Count;
                    // One empty cell is reused for every file of every node and released once
                    // after the loop.
                    var cell = CellUtils.GetCell(null);
                    foreach (var node in nodes) {
                        // Counted before the node is processed, so the text reads 1/n while the
                        // first node is being handled.
                        nIndex++;
                        progressReport.Invoke(NumberUtils.GetPercentage(nIndex, nCount), string.Format("{0}/{1}", nIndex, nCount));
                        //获取资料记录
                        var info = (InfoModel)node.Tag;
                        // Rows are matched by the same id string used when the models were built
                        // above.
                        var date = result.Dates.XFind(m => m.Id == info.Id.ToString()).Date;
                        //是否要修改表格资料设置日期
                        if (result.Primary) {
                            // The table file is filled only when the user chose the primary
                            // option; each fill replaces the whole content of the shared cell.
                            var data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
                            CellUtils.SetContent(cell, data);
                            var count = _commandSender.SendAndGetResult(new FillBaoYanDateTimeCommand {
                                Cell = cell,
                                DateTime = date
                            }, m => m.ReturnFillAmount);
                            // A file is saved only when the fill reports at least one filled
                            // place, so files without date links are left as they were.
                            if (count > 0) {
                                SaveTableCell(info, CellUtils.GetContent(cell));
                            }
                            // Cancel is checked after each kind of file, so a cancelled node can
                            // have some kinds updated and others not.
                            if (checkCancel()) {
                                return;
                            }
                        }
                        //是否要修改报验资料设置日期
                        if (result.BaoYan && info.BaoYanCellFileId != null) {
                            // Report and original record files are optional per node; a null file
                            // id skips that kind even when the user ticked it.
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
                                // Uses the same fill command as the table and report files, so all
                                // three kinds get the date the same way.
                                SaveYuanShiCell(info, CellUtils.GetContent(cell));
                            }
                            if (checkCancel()) {
                                return;
                            }
                        }
                        // EnsureVisible touches the TreeView, so it goes through Invoke.
                        this.Invoke(() => {
                            node.EnsureVisible();
                        });
                    }
                    // Reached only when the loop ends without a cancel; a cancel also skips the
                    // callback and the final 100 report.
                    CellUtils.Release(cell);
                    //选中导航树的指定节点
                    setCallback?.Invoke(nodes[nodes.Count - 1]);
                    progressReport.Invoke(100, "");

                }, null, null, null, _log, 500);
        }

        // Clears the original record of each selected node that has one, inside a cancellable
        // progress task.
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
                        // Nodes without an original record file still count toward progress, but
                        // they are neither cleared nor scrolled into view.
                        if (info.YuanShiCellFileId != null) {
                            ClearYuanShiCell(info);
                            this.Invoke(() => {
                                node.EnsureVisible();
                            });
                        }
                        nIndex++;
                        progressReport.Invoke(NumberUtils.GetPercentage(nIndex, nCount), string.Format("{0}/{1}", nIndex, nCount));
                        // Cancel is checked after each node, so the node just handled stays
                        // cleared.
                        if (checkCancel()) {
                            return;
                        }
                    }
                    //选中导航树的指定节点
                    clearedCallback?.Invoke(nodes[nodes.Count - 1]);
                    // Reached only after every node was handled; a cancel returns before the
                    // callback and this report.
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
            // Unlike the node-list operations, this takes a single node, which may be null, and
            // closes the open record instead of saving it.
            if (_unitProject == null) {
                throw new UnOpenUnitProjectException();
            }
            // Only static table template nodes are summarised; other node types return without
            // error.
            if (!MbNodeUtils.IsStaticTable(mb?.NodeType)) {
                return;
            }

            _commandSender.Send(new CloseInfoCommand());//为节省内存，先关闭当前编辑的资料

            int sortNo;
            int serialNumber;
            // The summary goes after this template's existing records: SortNo 1, 2, 5 and
            // SerialNumber 1, 2, 3 give sortNo 6 and serialNumber 4, and with no records both are
            // 1.
            var infos = _infos.XFindAll(m => m.MbNodeId == mb.Id);
            if (infos?.Count > 0) {
                sortNo = CollectionUtils.Max(infos, m => m.SortNo) + 1;
                serialNumber = CollectionUtils.Max(infos, m => m.SerialNumber) + 1;
            }
            else {
                sortNo = 1;
                serialNumber = 1;
            }

            // The second argument is false here, and the work lambda never calls checkCancel.
            ProgressTaskForm.Start("汇总", false,
                (progressReport, checkCancel, f) => {
                    progressReport.Invoke(-1, null);

                    byte[] data = null;
                    // A null node means a new summary built from the template cell; otherwise the
                    // existing record's table is rebuilt in place.
                    if (node == null) {
                        //获取模板表格
                        data = _commandSender.SendAndGetResult(new GetMbNodeCellDataCommand { MbNodeId = mb.Id, OfficialMb = mb.OfficialMb }, m => m.ReturnCellData);
                    }
                    else {
                        //获取表格资料
                        var info = node.Tag as InfoModel;
                        data = GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
                    }

                    // Settings are read inside the task, after the cell is created from the
                    // fetched data.
                    var cell = CellUtils.GetCell(data);
                    //获取设置
                    var setting = _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
                    //填充封面固定信息
                    CellFillDefaultInfo(cell, true);
                    // Cover fields take the template's table name and number plus its fbfx name;
                    // PartName is null.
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
                    // serialNumber is filled into the cell only when auto numbering is on, but it
                    // is still passed to AddTable below.
                    if (setting.AutoFillTableNumber) {
                        _commandSender.Send(new FillSerialNumberCommand { Cell = cell, SerialNumber = serialNumber });
                    }
                    // Xiang nodes go through CollectionXiang; every other static table type goes
                    // through CollectionBuZi.
                    if (mb.NodeType == MbNodeType.Xiang) {
                        CollectionXiang(cell, mb);
                    }
                    else {
                        CollectionBuZi(cell, mb);
                    }

                    // Content is read back before the cell is released, since both branches below
                    // need the bytes.
                    data = CellUtils.GetContent(cell);
                    CellUtils.Release(cell);
                    if (node == null) {
                        //插入新的记录
                        var newInfo = AddTable(mb, null, mb.Title + "汇总表", data, sortNo, serialNumber, null);
                        // Tree changes run through Invoke; the new node is appended at the root of
                        // InfoTreeView.
                        var newNode = this.Invoke(() => {
                            SetCurrentFormActive();
                            TreeNode infoNode = MappingInfoNode(newInfo);
                            InfoTreeView.Nodes.Add(infoNode);
                            return infoNode;
                        });
                        buildedCallback?.Invoke(newNode);
                    }
                    else {
                        //更新原资料记录
                        var info = node.Tag as InfoModel;
                        // The existing record keeps its node and id; only its table content is
                        // replaced.
                        SaveTableCell(info, data);
                        buildedCallback?.Invoke(node);
                    }
                    // 100 is reported only after the record is added or saved.
                    progressReport.Invoke(100, null);
                }, null, null, null, _log, 500);
        }
    }
}
