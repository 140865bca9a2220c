/*
 * Generates original-record sheets for a batch of project-information tree nodes, and edits the
 * project overview. The build method reads the first node's inspection-lot settings, then shows a
 * selection dialog on the UI thread. It saves the chosen options and builds one record per
 * inspection-lot node from the chosen template. Progress, cancellation and the final callback
 * reach the caller only through delegates. A single cell object is reused for every node and
 * released after the loop. The overview method validates the dialog's values and merges them into
 * the shared link-content dictionary. It then persists them on a pool thread and records the
 * selected information type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json.Linq;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.DisposableObjects;
using NY.Common.Exceptions;
using NY.Common.Ex;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Objects;
using NY.Common.Utils;
using NY.Common.Controls;
using NY.Common.Win32Api;
using NY.Cell;
using NY.ThemeSet;
using NYAppCommon;
using NYAppCommon.Controls;
using NYAppCommon.Forms.Common;
using NYAppCommon.TreeConfigService;
using NYAppCommon.Utils;
using BraroRia;
using BraroRia.Commands.Common;
using BraroRia.Commands.Image;
using BraroRia.Commands.MbCodeToFormatte;
using BraroRia.Commands.MbConfig;
using BraroRia.Commands.MbConfigService;
using BraroRia.Commands.Packages;
using BraroRia.Commands.ProjectConfigService;
using BraroRia.Commands.Setting;
using BraroRia.Commands.Wrapper;
using GarroRa.Auth;
using GarroRa.Auth.CommentPerformers;
using GarroRa.Commands.Apis;
using GarroRa.Commands.Apis.Axis;
using GarroRa.Commands.Apis.Cad;
using GarroRa.Commands.Apis.Capacity;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Master;
using GarroRa.Commands.Apis.Template;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.CodeFormattes;
using GarroRa.Commands.Detail;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.Mbs.MbDetails;
using GarroRa.Commands.MbTestInformations;
using GarroRa.Commands.Packages;
using GarroRa.Commands.Packages.PackageDetails;
using GarroRa.Commands.SystemTables;
using GarroRa.Common;
using GarroRa.Common.InfoLookProjects;
using GarroRa.Forms.Common;
using GarroRa.Forms.Common.Ant;
using GarroRa.Forms.Common.AxesManageForm4CloudEdition;
using GarroRa.Forms.Common.BaoYan;
using GarroRa.Forms.Common.CommentProjectExport;
using GarroRa.Forms.Common.CommentProjectImport;
using GarroRa.Forms.Common.ExportYuanShi;
using GarroRa.Forms.Common.Export;
using GarroRa.Forms.Common.ImportForm;
using GarroRa.Forms.Common.RefreshAllTable;
using GarroRa.Forms.Common.Rename;
using GarroRa.Forms.Common.RenameMb;
using GarroRa.Forms.Common.RenamePackage;
using GarroRa.Forms.Common.RunningProjectImport;
using GarroRa.Forms.Common.YuanState;
using GarroRa.Models;
using GarroRa.Events.Infos;
using GarroRa.Events.UnitProjects;
using GarroRa.Commands.UnitProjects;
using GarroRa.Commands.UnitProjects.Save;
using GarroRa.Events.Detail;
using GarroRa.Events.Master;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.Mains;
using GarroRa.Properties;
using NYAppCommon.Models;
using GarroRa.Commands.Caches;
using GarroRa.Forms._UnitProject.MenuActions;
using GarroRa.Framework;
using Resources = GarroRa.Properties.Resources;
using GarroRa.Forms.Common.UnitProject;
using GarroRa.Forms.Common.Ycj;
using GarroRa.Forms.Common.Ycj.TigerDown;
using GarroRa.Commands.Ycjs;
using GarroRa.Forms.Common.Ycj.BatchExport;
using NYAppCommon.TableService;
using GarroRa.Commands.Task;
using GarroRa.Forms._Task;
using GarroRa.Commands.Mbs.MbLibraries;
using GarroRa.Forms.Common.InformationMergeForm;
using GarroRa.Commands.UnitProjects.Models;
using GarroRa.Commands.UnitProjects.ImportYuanShiTable;
using GarroRa.Forms.Common.AttachmentPic;
using GarroRa.Forms.Common.PicCompare;
using System.Drawing.Drawing2D;
using iTextSharp.text;
using iTextSharp.text.pdf;
using GarroRa.Forms.Common.RunningProjectImportCloudEdition;
using GarroRa.Commands.Apis.Backup;
using NYHttpClient2;
using BraroRiaV2;
using GarroRa.Infrastructure;
using GarroRa.Forms.Common.PublishProject;
using GarroRa.Commands.PublishProjects;
using GarroRa.Forms.Common.ExportCacheFilesForm;
using System.IO.Compression;
using NYAppCommon.Forms.GlodonStandard;
using AxCELL50LibU;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;
using BraroRia.Jians.JianInfo;
using GarroRa.Forms._UnitProject;
using BraroRia.Commands.Yuans;
using NYCommonV2.Models;
using NYCommonV2.Services;
using GarroRa.Commands.Common;
using NYCommonV2.Http;
using GarroRa.Models.RefreshCode;
using GarroRa.Commands.ParseProjectFileCommand;
using System.Runtime.Remoting.Messaging;

namespace GarroRa.Forms
{
    /// <summary>
    /// 工程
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
        

        #region 处理自动生成报验表

        // Needs a non-empty node list whose Tags are InfoModel, because both the first and the
        // last node are indexed directly. It reports -1 with no text before any work; later
        // reports pass a percentage and a "current/total" string.
        private void DoBuildBaoYanInternal(Delegates.XAction<int, string> progressReport, Delegates.XFunc<bool> checkCancel, Form f, List<TreeNode> nodes, Action<TreeNode> eachNodeBuildedCallback)
        {
            progressReport(-1, null);
            // 得到“补充填报信息”对话框必须的原始记录表列表
            var capacityTypes = new List<string>();
            {
                // Only the first node's table supplies the capacity-type list offered in the
                // dialog.
                var model = (InfoModel)nodes[0].Tag;
                var cellContent = this.GetFileData(model.Id, InfoCellFileType.Table, model.TableCellFileId);
                if (cellContent == null)
                {
                    throw new BizException("表格内容找不到");
                }
                var cell = CellUtils.GetCell(cellContent);
                var unityJian = JianUtils.GetJian(cell);
                var tfJian = JianTFUtils.GetJian(cell);
                // The table needs either unified or TF inspection-lot settings; without both there
                // is nothing to offer, so it fails early.
                if (unityJian == null && tfJian == null)
                {
                    throw new BizException("表格的检验批设置为空");
                }
                // When both kinds of settings exist, the unified settings win.
                if (unityJian != null)
                {
                    // Entries with an empty key are dropped. If PartAndUnits is null the list
                    // becomes null, and the dialog later receives null through ?.ToArray().
                    capacityTypes = unityJian.PartAndUnits?.FindAll(m => !string.IsNullOrEmpty(m.Key)).Mapping(m => m.Key);
                } else
                {
                    capacityTypes = tfJian.PartAndUnits?.FindAll(m => !string.IsNullOrEmpty(m.Key)).Mapping(m => m.Key);
                }
                // This temporary cell is released before the dialog opens; a separate cell is
                // created for building.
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
                // Runs inside Invoke so the modal dialog is created on the UI thread. Each system
                // table becomes a flat, non-folder entry keyed by its title. Its cell content is
                // fetched lazily through GetCellFunc, only when the dialog asks for it.
                using (var form = new SelectOriginalRecordInfoForm(this._logFactory, yuanTables.Mapping(m => new SelectTableModel()
                {
                    Id = m.Title,
                    IsFolder = false,
                    ParentId = null,
                    Title = m.Title,
                    GetCellFunc = () =>
                    {
                        var command = new GetMbCellDataCommand()
                        {
                            CellInfoId = m.CellInfoId
                        };
                        return this._commandSender.SendAndGetResult<byte[], GetMbCellDataCommand>(command, m2 => m2.ReturnCellData);
                    }
                }), capacityTypes?.ToArray(), appSetting.AutoFillRandom, appSetting.OriginalRecordNumberCellSplited,
                    appSetting.OriginalRecordSameProjectOutputMode, bgRq, appSetting.OriginalRecordTable, () =>
                    {
                        // Factory for the axis manager. Its four callbacks load, delete, add and
                        // rename axis items, each by sending a command scoped to the current unit
                        // project or axis.
                        var form2 = new AxesManageForm4CloudEdition(
                            () =>
                            {
                                var getCommand = new GetAxesCommand()
                                {
                                    UnitProjectId = this._unitProject.Id
                                };
                                var axes = _commandSender.SendAndGetResult<List<AxisModel>, GetAxesCommand>(getCommand, m => m.ReturnAxisModelList);
                                // A null axis list from the command is passed on as null rather
                                // than as an empty list.
                                return axes?.Mapping(m => new AxisModel4CloudEdition()
                                {
                                    AxisId = m.Id,
                                    AxisName = m.Name,
                                    AxisItems = m.AxisItems
                                });
                            },
                            arg =>
                            {
                                var command = new DeleteAxisCommand()
                                {
                                    AxisId = arg.AxisId
                                };
                                _commandSender.Send(command);
                            },
                            arg =>
                            {
                                var command = new AddAxisCommand()
                                {
                                    UnitProjectId = this._unitProject.Id,
                                    AxisName = arg.AxisName
                                };
                                // The id of the newly created axis is written back into the
                                // argument so the form can use it.
                                arg.ReturnAxisId = _commandSender.SendAndGetResult<long, AddAxisCommand>(command, m => m.ReturnId);
                            },
                            arg =>
                            {
                                var command = new UpdateAxisItemsCommand()
                                {
                                    AxisId = arg.AxisId,
                                    AxisItemNames = arg.AxisItemNames
                                };
                                _commandSender.Send(command);
                            }
                            );
                        return form2;
                    }))
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    // Cancelling the dialog yields null, which ends the build below.
                    return form.ShowDialog(this) == DialogResult.OK ? form.ReturnResult : null;
                }
            });

            // When the user cancels, nothing is built, no settings are saved and the callback is
            // not invoked.
            if (result == null)
            {
                return;
            }
            // The chosen table, split flag and output mode are stored as defaults for next time,
            // before any node is built.
            this._commandSender.Send(new SaveSettingsCommand()
            {
                OriginalRecordTable = result.TableName,
                OriginalRecordNumberCellSplited = result.NumberCellSplited,
                OriginalRecordSameProjectOutputMode = result.SameProjectOutputMode
            });


            // 初始化 cell
            var cell2 = CellUtils.GetCell(result.CellContent);
            // The chosen template is filled with default info and, if the user picked one, a date.
            // These become the shared starting point for every record.
            this.CellFillDefaultInfo(cell2, true);
            if (result.FillDateTime != null)
            {
                this._commandSender.Send(new FillBaoYanDateTimeCommand()
                {
                    Cell = cell2,
                    DateTime = result.FillDateTime.Value
                });
            }

            // This snapshot of the prepared template is needed because cell2 is overwritten for
            // each node. The bytes are passed to every BuildYuanCommand as YuanCellContent.
            var cellContent3 = cell2.GetContent();
            // The total counts all nodes, but currIndex advances only for processed nodes. With 10
            // nodes of which 3 are skipped, the last report is 7/10.
            var total = nodes.Count;
            var currIndex = 0;
            foreach (var node in nodes)
            {
                // Cancellation is checked before each node; breaking here still releases the cell
                // and fires the callback.
                if (checkCancel())
                {
                    break;
                }
                var info = (InfoModel)node.Tag;
                var mb = this._commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand()
                {
                    MbNodeId = info.MbNodeId,
                    OfficialMb = info.OfficialMb
                }, m => m.ReturnMB);
                // Only nodes whose template node is an inspection lot are built. A null lookup
                // result is also skipped, and skipped nodes do not advance the progress.
                if (mb?.NodeType != MbNodeType.Jian)
                {
                    continue;
                }
                var cellContent = this.GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);

                string capatity = string.Empty;
                // cell2 briefly holds the node's own table so its capacity value can be read.
                cell2.SetContent(cellContent);
                // The unified settings are tried first, then TF. The capacity stays empty when
                // neither yields a position.
                if (JianUtils.IsJian(cell2) ||JianTFUtils.IsJian(cell2))
                {
                    // 读取检验批容量内容
                    var jian = JianUtils.GetJian(cell2);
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

                // The command returns the built record as bytes. Template-tree names and paths are
                // supplied as delegates, so they are only looked up if the builder calls them.
                var r = this._commandSender.SendAndGetResult<byte[], BuildYuanCommand>(new BuildYuanCommand()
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
                });
                // The built record is loaded back into cell2 so that part name, capacity and fonts
                // can be applied on top.
                cell2.SetContent(r);

                // The node title is written as the part name of the record.
                this._commandSender.Send(new FillPartNameCommand()
                {
                    Cell = cell2,
                    PartName = info.Title
                });

                // Capacity is filled only when a value was read from the node's table above.
                if (!string.IsNullOrEmpty(capatity))
                {
                    this._commandSender.Send(new FillCapacityCommand()
                    {
                        Cell = cell2,
                        Capacity = capatity
                    });
                }

                // The font update runs when either the table font or the user font is configured.
                if (!string.IsNullOrEmpty(appSetting.TableFont) || !string.IsNullOrEmpty(appSetting.UserFont))
                {
                    this.UpdateCellFont(cell2, appSetting.TableFont, appSetting.UserFont);
                }

                // The built record is saved before the date pass below, which may reload and save
                // it again.
                this.SaveYuanShiCell(info, cell2.GetContent());

                // When the model carries a stored original-record file id, that file is reloaded
                // and stamped with the node's primary date. It is saved again only when the fill
                // command returns a positive count.
                var primaryDate = this.GetPrimaryDate(info);
                if (info.YuanShiCellFileId != null)
                {
                    var yuanShiGzFileContent = this.GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value);
                    cell2.SetContent(yuanShiGzFileContent);
                    var fc = this._commandSender.SendAndGetResult<int, FillBaoYanDateTimeCommand>(new FillBaoYanDateTimeCommand()
                    {
                        Cell = cell2,
                        DateTime = primaryDate
                    }, m => m.ReturnResult);
                    if (fc > 0)
                    {
                        this.SaveYuanShiCell(info, cell2.GetContent());
                    }
                    // Cancelling here returns at once after the node is saved. Unlike the break
                    // above, it skips the progress report and everything after the loop.
                    if (checkCancel())
                    {
                        return;
                    }
                }
                // Scrolling the node into view is done through Invoke so the tree is touched only
                // on the UI thread.
                this.Invoke(() =>
                {
                    node.EnsureVisible();
                });

                currIndex += 1;
                // For example, the third processed node of eight reports GetPercentage(3, 8) with
                // the text "3/8".
                progressReport(NumberUtils.GetPercentage(currIndex, total), $"{currIndex}/{total}");
            }
            // The shared cell is released once, after the loop, since it was reused for every
            // node.
            CellUtils.Release(cell2);
            // The callback receives the last node in the list, whether or not that node was built.
            eachNodeBuildedCallback?.Invoke(nodes[nodes.Count - 1]);
        }

        #endregion

        #region 修改工程概况

        // Shows the project-overview dialog; a positive result stores the selected information
        // type in the database and in _projectInformationType.
        private void DoShowProjectSettingForm(ShowProjectSettingFormCommand command)
        {
            string tag;

            // The dialog gets a title, a reader for current tag values, a save handler, the
            // current information type and a label for switching the type.
            var f = new ProjectSettingDialog(
            this._commandSender, this._eventPublisher, this._logFactory,
            "修改工程概况",
            linkId =>
            {
                // Only the first line of the stored content is returned. Splitting on the newline
                // characters means either a CR or an LF ends the first line.
                var content = GetLinkContent(linkId);
                // 只取工程名称标签中第一行信息，双击标签弹出窗口主题定义为“修改工程概况”。
                // 如果标签内进行分行处理，数据带入后，所有行显示为双击标签弹出窗口主题。
                return content?.Split(Environment.NewLine.ToCharArray())?.FirstOrDefault();
            },
            (f2, projectTagValues) =>
            {
                // 保存工程概况
                var projectName = projectTagValues.GetValue("a100");
                // Both the project name and the unit-project name are required; on a missing value
                // a message is shown and the dialog stays open.
                if (string.IsNullOrEmpty(projectName))
                {
                    MessageBox.Show(f2, "请填写工程名称！");
                    return;
                }
                var unitProjectName = projectTagValues.GetValue("a101");
                if (string.IsNullOrEmpty(unitProjectName))
                {
                    MessageBox.Show(f2, "请填写单位工程名称！");
                    return;
                }

                // The merge into the cached dictionary skips unchanged values, overwrites changed
                // ones and adds new keys. Keys absent from the dialog stay as they were.
                foreach (var item in projectTagValues.Keys)
                {
                    //比较数据，然后在保存
                    if (this._unitProjectLinkContents.ContainsKey(item))
                    {
                        if (this._unitProjectLinkContents[item] == projectTagValues[item])
                        {
                            continue;
                        }
                        else
                        {
                            this._unitProjectLinkContents[item] = projectTagValues[item];
                        }
                    }
                    else
                    {
                        this._unitProjectLinkContents.Add(item, projectTagValues[item]);
                    }
                }
                // Saving runs on a pool thread so the dialog can return immediately. The saver
                // reads the shared dictionary that was just updated.
                ThreadPool.QueueUserWorkItem(m =>
                {
                    this.DoSaveProjectLinkContents();
                });

                // The refresh prompt appears only when the command does not flag a null project.
                // Confirming it sends RefreshAllTableCommand with the user's rebuild-random
                // choice.
                if (!command.IsNullProject)
                {
                    var frm = new ProjectRefreshTipsDialog("工程概况保存成功!", false);
                    frm.StartPosition = FormStartPosition.CenterParent;
                    var dr = frm.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        this._commandSender.Send(new RefreshAllTableCommand() { ReBuildRandom = frm.ReBuildRandom });
                    }
                }


                // The settings dialog is closed with OK so that the type-saving branch below runs.
                f2.DialogResult = DialogResult.OK;
                f2.Close();
            }, this._projectInformationType, "切换工程概况");
            f.StartPosition = FormStartPosition.CenterScreen;
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                // The dialog's Tag holds the selected information type, which is both persisted
                // for the project and cached in the field.
                tag = f.Tag.ToString();
                this._commandSender.Send(new SaveProjectInformationTypeCommand()
                {
                    ProjectId = this._projectId,
                    Type = tag
                });
                _projectInformationType = tag;
            }
        }

        #endregion
    }
}
