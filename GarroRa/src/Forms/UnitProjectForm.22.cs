/*
 * Re-processes every unit-project info's stored cell files in bulk, renames selected tree nodes,
 * applies authority flags to the tree menus, opens the info selector and reports the active view
 * mode, each as a handler for a command sent over the shared command bus. The bulk handler works
 * through a single reusable cell, fills each table, BaoYan and YuanShi file in turn and saves it
 * back. After each info is done it appends that info's id to a history file, so an interrupted run
 * can resume and skip finished infos. The history is deleted in each of the three completion
 * callbacks given to ProgressTaskForm.Start. The rename, selector and view-mode handlers read the
 * form's view-mode flags and tree views to decide what to act on.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Models;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Commands.Common;
using BraroRia.Formulas;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Forms;
using GarroRa.Commands.UnitProjects;
using GarroRa.Models;
using GarroRa.Models.UnitProjects;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using TreeView = System.Windows.Forms.TreeView;
using Mbs = GarroRa.Commands.Mbs;
using TablePackage = GarroRa.Commands.TablePackage;
using AppSettings = GarroRa.Commands.AppSettings;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form,
        ICommandHandler<RefreshAllTableCommand>,
        ICommandHandler<ShowCurrentNodePropertyEditCommand>,
        ICommandHandler<ChangeAuthorityCommand>,
        ICommandHandler<ShowInfoSelectorCommand>,
        ICommandHandler<GetCurrentViewModeCommand>
    {
        #region "续部成果资料-专业模板上忽略-20230808"
        /// <summary>
        /// 读取已替换概况的resource文件
        /// </summary>
        /// <returns></returns>
        private string ReadReplaceProjectProfileHistory()
        {
            // Returns an empty string when no history file exists, so callers treat "no file" and
            // "empty file" the same way: as no previous unfinished run.
            string path = PathUtils.GetReplaceProjectProfileFilePath();
            string text = string.Empty;
            if (File.Exists(path))
            {
                text = File.ReadAllText(path, Encoding.UTF8);
            }
            return text;
        }

        /// <summary>
        /// 写替换成功概况到resource文件
        /// </summary>
        /// <param name="content"></param>
        private void WriteReplaceProjectProfileHistory(string content)
        {
            string path = PathUtils.GetReplaceProjectProfileFilePath();
            // Each completed info id goes on its own line, appended rather than overwritten, so
            // the file grows as the run progresses and survives a crash mid-run.
            File.AppendAllText(path, content + "\r\n", Encoding.UTF8);
        }

        /// <summary>
        /// 清空已替换记录文件
        /// </summary>
        private void ClearReplaceProjectProfileHistory()
        {
            string path = PathUtils.GetReplaceProjectProfileFilePath();
            if (File.Exists(path))
            {
                // Any failure to delete is swallowed, so clearing never interrupts the completion
                // callbacks that call it; a file left behind would make the next run offer to
                // resume.
                try
                {
                    File.Delete(path);
                }
                catch
                { }
            }
        } 
        #endregion

        void ICommandHandler<RefreshAllTableCommand>.Handle(RefreshAllTableCommand command)
        {
            //保存当前打开的概况表格
            _commandSender.Send<SaveCellIfOpenCommand>(new SaveCellIfOpenCommand());

            //刷新所有数据-以保证替换成功
            _commandSender.Send<Mbs.RefreshDataCommand>(new Mbs.RefreshDataCommand());

            // Both the template data and this form's own data are reloaded after the open cell is
            // saved, so the loop below works from the stored state, including any edits just
            // saved.
            _commandSender.Send<RefreshDataCommand>(new RefreshDataCommand());

            string filePath = PathUtils.GetReplaceProjectProfileFilePath();

            ProgressTaskForm.Start("正在替换概况信息...", true, (progressReport, checkCancel, form) =>
            {
                // Counts every info visited, including ones skipped from history, so the progress
                // text always ends at totalCount/totalCount on a full run.
                int current = 0;

                int totalCount = _infos.Count;

                // Settings are read once per run and captured by updateCellFunc, so every file in
                // the run uses the same random ranges and formats.
                var appSetting = _commandSender.SendAndGetResult<AppSettings.GetSettingsCommand.Setting, AppSettings.GetSettingsCommand>(new AppSettings.GetSettingsCommand(),
                    (m) => m.ReturnSetting);
                // Applied to each file loaded into workCell before it is saved. Date filling and
                // project defaults happen for every info; the random fill that follows only runs
                // for official templates when ReBuildRandom is set.
                XAction<InfoModel, AxCell> updateCellFunc = (info, cell) =>
                {
                    //自动回填日期
                    if (appSetting.AutoFillCurrentDataTime)
                    {
                        _commandSender.Send<FillDateTimeCommand>(new FillDateTimeCommand() { Cell = cell });
                    }

                    // Applied before the official-template check, so non-official infos still
                    // receive project defaults even though they return just after.
                    _cellFillProjectDefaultSettingAction(cell, true);

                    //官方模板才能随机生成
                    if (!info.OfficialMb)
                    {
                        return;
                    }

                    //替换专业模板之后，随机生成
                    if (command.ReBuildRandom)
                    {
                        //受到初始化影响，这里不能取缓存，重新取最新数据
                        var returnInfoMb = _commandSender.SendAndGetResult<Mbs.GetMbInfoCommand.MbInfoModel, Mbs.GetMbInfoCommand>(new Mbs.GetMbInfoCommand() { MbNodeId = info.MbNodeId },
                        (m) => m.ReturnMbInfo);
                        // A template whose node cannot be found leaves the cell with only the date
                        // and default filling done above.
                        if (returnInfoMb?.MbNode == null)
                        {
                            return;
                        }

                        // Resolved once per file from the configured icon setting and passed into
                        // the random fill below.
                        var failNumberIcon = GetRandomFailNumberIcon(appSetting.FailNumberIcon);
                        // Only Jian and Shi node types get random pass rates; other node types are
                        // saved without random data. Each Random.Next upper bound gets +1 because
                        // Next excludes its maximum: with start 80 and end 95, Next(80, 96) yields
                        // 80 through 95 inclusive. The seventh flag passed is true only when the
                        // pass start is above zero.
                        if (returnInfoMb.MbNode.NodeType == MbNodeType.Jian || returnInfoMb.MbNode.NodeType == MbNodeType.Shi)
                        {
                            //主分项全部合格
                            _commandSender.Send(new FillRandomCommand(cell, RandomFillingRangeType.All, () => RandomUtils.CreateRandom().Next(appSetting.RandomPassPercentStart, appSetting.RandomPassPercentEnd + 1)
                                , appSetting.RandomDecimalDigits, appSetting.RandomLess2DecimalDigits, appSetting.PassRateDecimalDigits, appSetting.JianCheckRecordFormat, appSetting.RandomPassPercentStart > 0, appSetting.JianTFCheckRecordFormat
                                , () => RandomUtils.CreateRandom().Next(appSetting.TFPrimaryProjectRandomQualifiedPercentStart, appSetting.TFPrimaryProjectRandomQualifiedPercentEnd + 1)
                                , () => RandomUtils.CreateRandom().Next(appSetting.TFCommonProjectRandomQualifiedPercentStart, appSetting.TFCommonProjectRandomQualifiedPercentEnd + 1), failNumberIcon
                                , appSetting.NoPassMultiple, appSetting.JianCheckRecordAllCapacityFormat, null));
                            _commandSender.Send(new UpdatePZHGLCommand(cell, 2));

                            //随机数据计算
                            cell.CalculateAll();
                        }
                    }
                };

                // A non-empty history means an earlier run stopped before a completion callback
                // could delete the file.
                string replacedHistory = ReadReplaceProjectProfileHistory();
                if (!string.IsNullOrEmpty(replacedHistory))
                {
                    // MessageBox is shown through Invoke because this lambda runs off the UI
                    // thread; the result is copied out through the captured local.
                    DialogResult dialogResult = DialogResult.No;
                    this.Invoke(() =>
                    {
                        dialogResult = MessageBox.Show("您上次任务未正常完成，是否继续执行？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    });
                    if (dialogResult != DialogResult.Yes)
                    {
                        // Declining only discards the in-memory copy, so every info is processed
                        // again; the file itself is appended to further and deleted when the run
                        // ends.
                        replacedHistory = string.Empty;
                    }
                }

                // One cell instance is reused for every file of every info: its content is
                // replaced by SetContent, read back with GetContent after filling, and released
                // once after the loop.
                AxCell workCell = CellUtils.GetCell(null);
                bool stopAll = false;
                foreach (var item in _infos.OrderBy(m => m.SortNo, true))
                {
                    // The loop lets a failed info be retried in place. Each path out of the try
                    // ends with break, with return on cancel, or with continue after the user
                    // chooses to retry.
                    while (true)
                    {
                        try
                        {
                            current = current + 1;
                            // Example: the third info of ten reports GetPercentage(3, 10) with the
                            // text "3/10".
                            progressReport(NumberUtils.GetPercentage(current, totalCount), $"{current}/{totalCount}");

                            // Cancellation is checked before the info starts and again after each
                            // file is filled, so a cancel never saves a half-processed file.
                            if (checkCancel())
                            {
                                return;
                            }

                            //是否已替换过
                            if (!string.IsNullOrEmpty(replacedHistory) && replacedHistory.Contains(item.Id.ToString()))
                            {
                                break;
                            }

                            //表格
                            byte[] tableData = GetFileData(item.Id, InfoCellFileType.Table, item.TableCellFileId);
                            // The table file is always present; the BaoYan and YuanShi files are
                            // processed only when their file ids have values.
                            CellUtils.SetContent(workCell, tableData);
                            updateCellFunc(item, workCell);
                            if (checkCancel())
                            {
                                return;
                            }
                            SaveTableCell(item, CellUtils.GetContent(workCell));

                            if (item.BaoYanCellFileId.HasValue)
                            {
                                byte[] baoYanData = GetFileData(item.Id, InfoCellFileType.BaoYan, item.BaoYanCellFileId.Value);
                                CellUtils.SetContent(workCell, baoYanData);
                                updateCellFunc(item, workCell);
                                if (checkCancel())
                                {
                                    return;
                                }
                                SaveBaoYanCell(item, CellUtils.GetContent(workCell));
                            }

                            if (item.YuanShiCellFileId.HasValue)
                            {
                                byte[] yuanShiData = GetFileData(item.Id, InfoCellFileType.YuanShi, item.YuanShiCellFileId.Value);
                                CellUtils.SetContent(workCell, yuanShiData);
                                updateCellFunc(item, workCell);
                                if (checkCancel())
                                {
                                    return;
                                }
                                SaveYuanShiCell(item, CellUtils.GetContent(workCell));
                            }

                            // Recorded only after all of this info's files are saved, so a retry
                            // or a resumed run redoes the whole info, not just the file that
                            // failed.
                            WriteReplaceProjectProfileHistory(item.Id.ToString());
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Errors from any file of this info land here; the user chooses
                            // between retrying the same info and stopping the whole run.
                            _log.Error(ex);
                            DialogResult dialogResult = DialogResult.No;
                            this.Invoke(() =>
                            {
                                dialogResult = MessageBox.Show($"{ex.Message}", "出错了，是否重试继续替换概况信息？", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                            });
                            if (dialogResult == DialogResult.Yes)
                            {
                                // Undoes the increment made at the top of the try, so the retried
                                // info reports the same position instead of counting twice.
                                current = current - 1;
                                continue;
                            }
                            else
                            {
                                // Ending the inner loop alone would move on to the next info; this
                                // flag makes the outer foreach stop as well.
                                stopAll = true;
                                break;
                            }
                        }
                    }
                    if (stopAll)
                    {
                        break;
                    }
                }
                CellUtils.Release(workCell);
            }, form =>
            {
                // On success the history is no longer needed, and FinishAction tells the sender
                // the run has ended.
                ClearReplaceProjectProfileHistory();
                command.FinishAction?.Invoke();
            }, (exception, form) =>
            {
                // On an unhandled failure the history is also deleted, so the next run starts
                // fresh rather than offering to resume.
                ClearReplaceProjectProfileHistory();
                MessageBox.Show($"{exception.Message}", "出错了，请重新替换！", MessageBoxButtons.OK, MessageBoxIcon.Error);

                _log.Error(exception);

                command.FinishAction?.Invoke();
            }, form =>
            {
                // This callback also clears the history and signals completion, so all three
                // completion paths leave no history file and always call FinishAction.
                ClearReplaceProjectProfileHistory();
                command.FinishAction?.Invoke();
            }, _log, 500);
        }

        void ICommandHandler<ShowCurrentNodePropertyEditCommand>.Handle(ShowCurrentNodePropertyEditCommand command)
        {
            // Template view renames from the info tree; every other mode renames from the package
            // tree.
            List<TreeNode> selectedNodes = null;
            if (_isMbViewMode)
            {
                selectedNodes = InfoTreeView.SelectedNodes;
            }
            else
            {
                selectedNodes = PackageTreeView.SelectedNodes;
            }

            if (selectedNodes?.Count <= 0)
            {
                throw new BizException("请选择节点");
            }

            // The dialog is prefilled with the name of the first selected node only; the loop
            // always breaks after its first pass.
            string text = string.Empty;
            foreach (var node in selectedNodes)
            {
                if (node.Tag is InfoModel)
                {
                    text = (node.Tag as InfoModel).Title;
                }
                else if (node.Tag is FolderModel)
                {
                    text = (node.Tag as FolderModel).Name;
                }
                else if (node.Tag is InfoPackageModel)
                {
                    text = (node.Tag as InfoPackageModel).Name;
                }
                break;
            }

            using (var dialog = new EditTextDialog("重命名", "名称", text,
                    (newTitle) =>
                    {
                        // The validator throws instead of returning false, so a blank or
                        // whitespace-only name is rejected inside the dialog before OK takes
                        // effect.
                        if (string.IsNullOrEmpty(newTitle?.Trim()))
                        {
                            throw new BizException("名称不能为空！");
                        }
                    }))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The same trimmed title is applied to every selected node, not only to the
                    // first one shown in the dialog.
                    var newTitle = dialog.Content?.Trim();

                    ProgressTaskForm.Start("正在重命名,请稍候...", false, (progressReport, checkCancel, form2) =>
                    {
                        foreach (var node in selectedNodes)
                        {
                            progressReport(-1, node.Text);
                            // Allowed tag types depend on the view: folders exist only in template
                            // view and packages only in the other views; any other tag throws and
                            // stops renaming the nodes that remain.
                            if (_isMbViewMode)
                            {
                                if (node.Tag is InfoModel)
                                {
                                    RenameInfoNode(node, newTitle);
                                }
                                else if (node.Tag is FolderModel)
                                {
                                    RenameFolderNode(node, newTitle);
                                }
                                else
                                {
                                    throw new Exception($"节点数据类型超出范围");
                                }
                            }
                            else
                            {
                                if (node.Tag is InfoPackageModel)
                                {
                                    RenamePackageNode(node, newTitle);
                                }
                                else if (node.Tag is InfoModel)
                                {
                                    RenamePackageInfoNode(node, newTitle);
                                }
                                else
                                {
                                    throw new Exception($"node.Tag超出范围");
                                }
                            }
                        }
                        progressReport(100, "");
                    }, null, null, null, _log, 500);
                }
            }
        }

        void ICommandHandler<ChangeAuthorityCommand>.Handle(ChangeAuthorityCommand command)
        {
            // These are static flags on ClientLoginType, so the change applies beyond this form.
            ClientLoginType.ReadOnly = command.InfoReadOnly;
            ClientLoginType.IsEditableLimit = command.InfoEditableLimit;

            //操作权限，控制树形菜单
            if (ClientLoginType.ReadOnly)
            {
                InfoMenu.Enabled = false;
                PackageMenu.Enabled = false;
            }
            else
            {
                InfoMenu.Enabled = true;
                PackageMenu.Enabled = true;
            }
        }

        void ICommandHandler<ShowInfoSelectorCommand>.Handle(ShowInfoSelectorCommand command)
        {
            //目录树
            XFunc<List<InfoSelectorNodeModel>> getPackageNodesFunc = () =>
            {
                // Makes sure the table package data is loaded before querying, since the selector
                // may open before that data was ever loaded.
                _commandSender.Send(new TablePackage.LoadDataIfNotCommand());

                var packages = _commandSender.SendAndGetResult<List<TablePackageModel>, Mbs.GetTablePackageHasTableCommand>(new Mbs.GetTablePackageHasTableCommand(),
                                (m) => m.ReturnTablePackages);

                var output = new List<InfoSelectorNodeModel>();
                foreach (var p in packages.FindAll(m => !m.ParentId.HasValue))
                {
                    //科目，父科目已带入自己
                    var packageChildNode = FillPackageTreeForInfoSelector(p, packages);
                    output.Add(packageChildNode);
                }
                return output;
            };

            //模板树
            XFunc<List<InfoSelectorNodeModel>> getMbNodesFunc = () =>
            {
                var returnMbs = _commandSender.SendAndGetResult<Mbs.GetMbHasTableCommand.ReturnMbModel, Mbs.GetMbHasTableCommand>(new Mbs.GetMbHasTableCommand(),
                        (m) => m.ReturnMbs);
                var output = new List<InfoSelectorNodeModel>();

                //官方模板
                var rootNodeOfficialMbs = output.AddReturn(new InfoSelectorNodeModel() { NodeId = "officemb", Title = "官方模板", Childs = new List<InfoSelectorNodeModel>() });

                //先按大省，后按专业排列-大省
                foreach (var provinceGroup in returnMbs.Mbs.XGroup(m => m.Province))
                {
                    //先按大省，后按专业排列-专业
                    foreach (var professionGroup in provinceGroup.List.XGroup(m => m.Profession))
                    {
                        //大省-专业
                        int province = provinceGroup.Key;
                        // Group node ids combine both keys, so province 3 with profession 5 gives
                        // "mb_group_3_5"; the title joins the two enum display names with no
                        // separator.
                        int profession = professionGroup.Key;
                        var rootNodeProvince = rootNodeOfficialMbs.Childs.AddReturn(new InfoSelectorNodeModel()
                        {
                            NodeId = $"mb_group_{province}_{profession}",
                            Title = EnumUtils.GetDisplay((Province)province) + EnumUtils.GetDisplay((Profession)profession),
                            Childs = new List<InfoSelectorNodeModel>()
                        });

                        // Templates within a group are ordered by descending SortNo.
                        foreach (var mb in professionGroup.List.OrderByDesc(m => m.SortNo))
                        {
                            //模板
                            var rootNodeMb = rootNodeProvince.Childs.AddReturn(new InfoSelectorNodeModel()
                            {
                                NodeId = $"mb_{mb.MbId}",
                                Title = mb.Name,
                                Childs = new List<InfoSelectorNodeModel>()
                            });

                            //模板节点
                            var nodes = returnMbs.MbNodes.FindAll(m => m.MbId == mb.MbId && !m.ParentNodeId.HasValue).OrderBy(m => m.SortNo, true, m => m.Id, true);
                            // Only top-level nodes (no ParentNodeId) are added here;
                            // FillMbTreeForInfoSelector attaches their children from the full
                            // MbNodes list.
                            foreach (var node in nodes)
                            {
                                var nodeChild = FillMbTreeForInfoSelector(node, returnMbs.MbNodes);
                                rootNodeMb.Childs.Add(nodeChild);
                            }
                        }
                    }
                }

                //自建模板
                if (returnMbs.SelfMbNodes?.Count > 0)
                {
                    // With no self-built nodes this root is left out, so the selector shows only
                    // the official tree.
                    var rootNodeSelfMbs = output.AddReturn(new InfoSelectorNodeModel() { NodeId = "selfmb", Title = "自建模板", Childs = new List<InfoSelectorNodeModel>() });

                    var nodes = returnMbs.SelfMbNodes.FindAll(m => !m.ParentNodeId.HasValue);
                    foreach (var node in nodes)
                    {
                        var nodeChild = FillSelfMbTreeForInfoSelector(node, returnMbs.SelfMbNodes);
                        rootNodeSelfMbs.Childs.Add(nodeChild);
                    }
                }
                return output;
            };

            // The dialog is created on the UI thread, and ReturnInteractor is set before the
            // dialog is shown, so the sender can close it as soon as Handle returns.
            this.Invoke(() =>
            {
                var dialog = new Common.UnitProjects.InfoSelectorForm(command.SingleMode, command.FormTitle, command.FirstPackageMode, command.CheckedInfoIds, command.EnsureVisibleInfoId,
                getMbNodesFunc, getPackageNodesFunc, command.NodesSubmitAction);
                command.ReturnInteractor = new ShowInfoSelectorCommand.Interactor()
                {
                    CloseAction = () =>
                     {
                         dialog.Close();
                     }
                };

                // Showing the modal dialog from a queued work item lets this Invoke, and so
                // Handle, return without waiting. The nested Invoke then runs ShowDialog on the UI
                // thread while the pool thread waits for it to close.
                ThreadPool.QueueUserWorkItem((object state) =>
                {
                    this.Invoke(() =>
                    {
                        dialog.StartPosition = FormStartPosition.CenterParent;
                        dialog.ShowDialog(this);
                    });
                });
            });
        }

        void ICommandHandler<GetCurrentViewModeCommand>.Handle(GetCurrentViewModeCommand command)
        {
            // The flags are checked in a fixed order, so template mode wins over WBS, package and
            // custom project mode if more than one is set; when none is set, ReturnMode is left
            // unchanged.
            if (_isMbViewMode)
            {
                command.ReturnMode = GetCurrentViewModeCommand.ViewMode.Mb;
            }
            else if (_isWbsMode)
            {
                command.ReturnMode = GetCurrentViewModeCommand.ViewMode.Wbs;
            }
            else if (_isPackageMode)
            {
                command.ReturnMode = GetCurrentViewModeCommand.ViewMode.Package;
            }
            else if (_isProjectMode)
            {
                command.ReturnMode = GetCurrentViewModeCommand.ViewMode.CustomProject;
            }
        }
    }
}
