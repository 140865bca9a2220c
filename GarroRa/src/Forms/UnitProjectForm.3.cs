/*
 * Handles edits to special cells of the form's AxCell grid: the capacity cell and project rows of
 * a Jian or JianTF check table, areas linked to auto-fill tags, and the work-name area marked with
 * the link note "e902". Each method first checks whether it applies to the edited position or link
 * and returns false if not. Otherwise it takes over the edit and returns true, often before any
 * dialog is answered. The follow-up work runs inside ThreadUtils.Execute. Dialogs are raised
 * through this.Invoke and the result is passed on as commands over the shared _commandSender.
 * Random-fill options are read fresh through GetSettingsCommand each time a recalculation command
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Models;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;
using BraroRia;
using BraroRia.BaoYan;
using BraroRia.Commands.Common;
using BraroRia.Commands.Jians;
using BraroRia.Commands.Links;
using BraroRia.Links;
using BraroRia.Utils;
using NYAppCommon.Forms.Common;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Forms.Common.BaoYans;
using GarroRa.Forms.Common.BaoYanDataSettings;
using GarroRa.Models;
using GarroRa.Utils;
using BraroRia.Jians.JianDatas;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;

// ReSharper disable once CheckNamespace
namespace GarroRa.Forms
{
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
        IEventHandler<ChangeMbNodeEvent>,
        IEventHandler<ChangePackageNodeEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<CloseUnitProjectEvent>,
        IEventHandler<UpdateCellEvent>,
        IEventHandler<RefreshDataEvent>, 
        ICommandHandler<QueryInfoPackageCommand>
    {
        // Opens EditCapacitiesForm when the edited position is the capacity cell of the given Jian
        // or JianTF and it has at least one non-empty part name. If the dialog is confirmed, the
        // new capacity text is written and JianV4CellChangeCommand or JianTFCellChangeCommand is
        // sent so the table is recalculated. Returns true whenever the dialog was shown, whether
        // it was confirmed or cancelled.
        private bool HandlerJianMutipleCapacity(Jian jian, JianTF jianTF, AxCell cell, CellPosition position)
        {
            CellPosition capacityPosition;
            Dictionary<string, string> partAndUnits;
            // A Jian takes precedence when both are passed. If both are null,
            // InvalidOperationException is thrown, so callers must supply at least one of them.
            if (jian != null)
            {
                capacityPosition = jian.CapacityPosition;
                partAndUnits = jian.PartAndUnits;
            }
            else if (jianTF != null)
            {
                capacityPosition = jianTF.CapacityPosition;
                partAndUnits = jianTF.PartAndUnits;
            }
            else
            {
                throw new InvalidOperationException();
            }

            // Any position other than the capacity cell falls through to return false without
            // touching the cell.
            if (position.EqualPosition(capacityPosition))
            {
                if (partAndUnits?.Count > 0)
                {
                    // Builds the part list for the dialog: entries with a null or empty part name
                    // are dropped, and the ContainsKey guard keeps Add from throwing on a repeated
                    // key. For example, {"": "m", "A": "m3"} becomes {"A": "m3"}.
                    var parts = new Dictionary<string, string>();
                    foreach (var kv in partAndUnits)
                    {
                        if (!string.IsNullOrEmpty(kv.Key))
                        {
                            if (!parts.ContainsKey(kv.Key))
                            {
                                parts.Add(kv.Key, kv.Value);
                            }
                        }
                    }

                    // If every part name was empty, no dialog is shown and the method returns
                    // false.
                    if (parts.Count > 0)
                    {
                        // The cell's current text is the dialog's starting value.
                        var capacity = CellUtils.GetCellString(cell, position);
                        using (var frm = new EditCapacitiesForm(parts, capacity))
                        {
                            frm.StartPosition = FormStartPosition.CenterParent;
                            frm.ShowDialog(this);
                            if (frm.DialogResult == DialogResult.OK)
                            {
                                // SaveEdit is called before the cell is read, and the text read
                                // here as id is the value before the dialog result is written. It
                                // is sent on as OriginalCapacity.
                                cell.SaveEdit();
                                var id = CellUtils.GetCellString(cell, position);
                                CellUtils.SetCellString(cell, position, frm.GetCapacityText);
                                // Settings are fetched only after the dialog is confirmed, so
                                // changed settings apply to the next edit.
                                var appSetting = _commandSender.SendAndGetResult(new GetSettingsCommand(),
                                    m => m.ReturnSetting);
                                if (jian != null)
                                {
                                    // This instance is built only to read IsCopySourceKey.
                                    // isCopySource is true when the cell's string variable under
                                    // that key is empty.
                                    var command = new JianV4CellChangeCommand();
                                    var isCopySource = string.IsNullOrEmpty(
                                        CellUtils.GetStringVarContent(cell, command.IsCopySourceKey));
                                    // Random.Next excludes its upper bound, so the +1 makes the
                                    // pass percent inclusive. With start 80 and end 95, values run
                                    // from 80 to 95. UnPassRandomNumberShowTag is set only when
                                    // the start is above zero.
                                    this._commandSender.Send(new JianV4CellChangeCommand
                                    {
                                        Cell = cell,
                                        BuildRandom = appSetting.AutoFillRandom,
                                        CheckRecordFormatContent = appSetting.JianCheckRecordFormat,
                                        JianCheckResultFormatContent = appSetting.JianCheckResultFormat,
                                        JianCheckRecordAllCapacityFormat =
                                            appSetting.JianCheckRecordAllCapacityFormat,
                                        GetPassPercentFunc =
                                            () => RandomUtils.CreateRandom().Next(
                                                appSetting.RandomPassPercentStart,
                                                appSetting.RandomPassPercentEnd + 1),
                                        ChangePosition = position,
                                        OriginalCapacity = id,
                                        RandomPrecision = appSetting.RandomDecimalDigits,
                                        RandomLess2Precision = appSetting.RandomLess2DecimalDigits,
                                        UnPassRandomNumberShowTag = appSetting.RandomPassPercentStart > 0,
                                        IsCopySourceTable = isCopySource,
                                        RandomFailNumberIcon = GetRandomFailNumberIcon(appSetting.FailNumberIcon),
                                    });
                                }
                                else
                                {
                                    // The JianTF variant takes separate inclusive random ranges
                                    // for primary and common projects, built with the same +1
                                    // pattern, and has no copy-source flag.
                                    this._commandSender.Send(new JianTFCellChangeCommand
                                    {
                                        Cell = cell,
                                        BuildRandom = appSetting.AutoFillRandom,
                                        CheckRecordFormatContent = appSetting.JianTFCheckRecordFormat,
                                        ChangePosition = position,
                                        OriginalCapacity = id,
                                        GetPrimaryProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom().Next(
                                            appSetting.TFPrimaryProjectRandomQualifiedPercentStart,
                                            appSetting.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                                        GetCommonProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom().Next(
                                            appSetting.TFCommonProjectRandomQualifiedPercentStart,
                                            appSetting.TFCommonProjectRandomQualifiedPercentEnd + 1)
                                    });
                                }
                            }
                        }

                        // Reached whether the dialog ended with OK or not, because the edit of the
                        // capacity cell has been taken over either way.
                        return true;
                    }
                }
            }

            return false;
        }

        // Reacts to an edit on a project row: position.Value3 is matched case-insensitively
        // against the non-empty project names of the Jian or JianTF. The parts typed into the
        // capacity cell are then compared with the part amounts stored in the cell's jian data,
        // and a recalculation command is sent only when they differ. originalText is passed
        // through as OriginalCapacity.
        private bool HandlerJianProjectAmountEdit(Jian jian, JianTF jianTF, AxCell cell, CellPosition position, string originalText)
        {
            CellPosition capacityPosition;
            Dictionary<string, string> partAndUnits;
            // Uses the same Jian-first selection as the capacity handler and the same exception
            // when neither is given.
            if (jian != null)
            {
                capacityPosition = jian.CapacityPosition;
                partAndUnits = jian.PartAndUnits;
            }
            else if (jianTF != null)
            {
                capacityPosition = jianTF.CapacityPosition;
                partAndUnits = jianTF.PartAndUnits;
            }
            else
            {
                throw new InvalidOperationException();
            }

            if (capacityPosition != null || partAndUnits?.Count > 1)
            {
                // The capacity cell text is parsed into items keyed by part name. Only entries
                // with a non-empty key are kept, and the Value.Item1 of each is compared as the
                // amount below.
                var capacityItems = CommonUtils.AnayleCapacityAmountAndUnit(CellUtils.GetCellString(cell, capacityPosition));
                var inputedParts = capacityItems.Mapping2(m => m.Key,
                    m => !string.IsNullOrEmpty(m.Key));

                // If the capacity cell names no part, the edit is left alone and false is
                // returned.
                if (inputedParts?.Count > 0)
                {
                    // Project names that are null or empty never match, so an empty Value3 never
                    // triggers processing.
                    if (jian?.Projects?.XAny(m => !string.IsNullOrEmpty(m.Name) &&
                                                 string.Equals(m.Name, position.Value3,
                                                     StringComparison.OrdinalIgnoreCase)) == true ||
                        jianTF?.Projects?.XAny(m => !string.IsNullOrEmpty(m.Name) &&
                                                    string.Equals(m.Name, position.Value3,
                                                        StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        // The stored part capacities of this capacity cell are read on the UI thread,
                        // before the work is handed to ThreadUtils. The comparison below then uses
                        // the state as it was at edit time.
                        var jianData = JianDataUtils.GetJianData(cell);
                        // Finds the stored check-amount entry whose Position equals the capacity
                        // position. currentPartAmounts is null when the cell has no jian data, no
                        // CheckAmounts, or no matching entry.
                        var currentPartAmounts = jianData?.CheckAmounts?.XFind(m =>
                            m.Position?.EqualPosition(capacityPosition) == true)?.PartAmount;
                        // The method returns true right after this call. Whether a command is
                        // actually sent is decided inside the delegate.
                        ThreadUtils.Execute(this, _log, _commandSender, () =>
                        {
                            var shouldProcess = false; // 仅有输入的分部发生变化时才处理
                            // With no stored amounts to compare against, the table is always
                            // recalculated.
                            if (currentPartAmounts == null)
                            {
                                shouldProcess = true;
                            }
                            else
                            {
                                // The count differs, or some entered part is missing from the
                                // stored names (case-insensitive), or its amount differs.
                                if (inputedParts.Count != currentPartAmounts.Count ||
                                    !inputedParts.All(m => currentPartAmounts.XAny(t =>
                                                               string.Equals(t.Key, m.Key,
                                                                   StringComparison.OrdinalIgnoreCase) &&
                                                               t.Value == m.Value.Item1)))
                                {
                                    // Example: entered {A: 3, B: 2} against stored {a: 3, b: 5}
                                    // has equal counts and matching names, but B's amount differs,
                                    // so processing runs.
                                    shouldProcess = true;
                                }
                                else if (currentPartAmounts.Keys.Any(m =>
                                             !string.IsNullOrEmpty(m) &&
                                             !inputedParts.ContainsKey(m)))
                                {
                                    // Catches a stored non-empty part name that
                                    // inputedParts.ContainsKey does not find, even though counts
                                    // and amounts matched in the check above.
                                    shouldProcess = true;
                                } //没有输入
                                else if (inputedParts.All(
                                             m => m.Value.Item1 <= 0))
                                {
                                    // When parts and amounts match but every entered amount is
                                    // zero or below, processing runs for both Jian and JianTF.
                                    // When they match and some amount is positive, nothing is
                                    // sent.
                                    if (jian != null)
                                    {
                                        shouldProcess = true;
                                    }
                                    else
                                    {
                                        shouldProcess = true;
                                    }
                                }
                            }

                            if (shouldProcess)
                            {
                                // Settings are read inside the delegate at the moment a command is
                                // about to be sent.
                                var appSetting = _commandSender.SendAndGetResult(new GetSettingsCommand(),
                                    m => m.ReturnSetting);
                                if (jian != null)
                                {
                                    // Same fields as the capacity-dialog path, except that there
                                    // is no IsCopySourceTable and OriginalCapacity is the caller's
                                    // originalText.
                                    this._commandSender.Send(new JianV4CellChangeCommand
                                    {
                                        Cell = cell,
                                        BuildRandom = appSetting.AutoFillRandom,
                                        CheckRecordFormatContent = appSetting.JianCheckRecordFormat,
                                        JianCheckResultFormatContent = appSetting.JianCheckResultFormat,
                                        JianCheckRecordAllCapacityFormat = appSetting.JianCheckRecordAllCapacityFormat,
                                        GetPassPercentFunc =
                                            () => RandomUtils.CreateRandom().Next(
                                                appSetting.RandomPassPercentStart,
                                                appSetting.RandomPassPercentEnd + 1),
                                        OriginalCapacity = originalText,
                                        ChangePosition = position,
                                        RandomPrecision = appSetting.RandomDecimalDigits,
                                        RandomLess2Precision = appSetting.RandomLess2DecimalDigits,
                                        UnPassRandomNumberShowTag = appSetting.RandomPassPercentStart > 0,
                                        RandomFailNumberIcon = GetRandomFailNumberIcon(appSetting.FailNumberIcon),
                                    });
                                }
                                else
                                {
                                    // JianTF recalculation, with inclusive qualified-percent
                                    // ranges for primary and common projects.
                                    this._commandSender.Send(new JianTFCellChangeCommand
                                    {
                                        Cell = cell,
                                        BuildRandom = appSetting.AutoFillRandom,
                                        CheckRecordFormatContent = appSetting.JianTFCheckRecordFormat,
                                        ChangePosition = position,
                                        OriginalCapacity = originalText,
                                        GetPrimaryProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom().Next(
                                            appSetting.TFPrimaryProjectRandomQualifiedPercentStart,
                                            appSetting.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                                        GetCommonProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom().Next(
                                            appSetting.TFCommonProjectRandomQualifiedPercentStart,
                                            appSetting.TFCommonProjectRandomQualifiedPercentEnd + 1)
                                    });
                                }
                            }
                        });
                        // True means the edit was taken over, even when the comparison later finds
                        // no change.
                        return true;
                    }
                }
            }

            // Reached when there is no capacity position and at most one part, when no part was
            // entered, or when the edited row is not a project.
            return false;
        }

        // Guards cells whose link note is one of LinkCodes.AutoFillTagIds. The typed input is
        // undone and the user is told the area is filled automatically. They can keep that or
        // cancel auto-fill, which removes the link and reopens the cell for manual editing.
        private bool HandlerCellEditForAutoFillLink(AxCell cell,CellPosition position,LinkModel linkModel)
        {
            if (LinkCodes.AutoFillTagIds.Contains(linkModel.Note))
            {
                // The text is captured before ThreadUtils.Execute and written back inside it,
                // together with SaveEdit, to put back the value the cell held when this method was
                // called.
                var originalText = CellUtils.GetCellString(cell, position);
                ThreadUtils.Execute(this, _log, _commandSender, () =>
                {
                    CellUtils.SetCellString(cell, position, originalText);
                    cell.SaveEdit();

                    // The dialog is shown through Invoke on the form. The "2" button is bound to
                    // Escape, so pressing Escape keeps auto-fill, and only the "1" button leads to
                    // clearing the link.
                    var dialogResult = this.Invoke<string>(() => MessageDialog.ShowMessageAndGetResultCode(this,
                        "该区域为软件自动填写！",
                        new MessageDialog.ButtonItem { Code = "2", Text = "知道了", Key = Keys.Escape },
                        new MessageDialog.ButtonItem { Code = "1", Text = "取消自动填写" }));
                    if (dialogResult == "1")
                    {
                        // The link is cleared for the whole area that contains the edited
                        // position, not just the single cell.
                        _commandSender.Send(new ClearLinkToCellCommand
                        {
                            Cell = cell,
                            Area = CellUtils.GetAreaOnPostion(cell, position),
                        });
                        // After the link is removed, the editor is reopened on the same column and
                        // row so the user can type a value by hand.
                        cell.StartEdit(position.Col, position.Row);
                    }
                });
            
                // Returned without waiting for the user's choice, since the dialog runs inside the
                // scheduled delegate.
                return true;
            }
            else
            {
                return false;
            }
        }

        // Handles the work-name cell marked with link note "e902" using the BaoYanModel settings
        // stored in the cell. It restores the cell text, asks the template node service for the
        // table name, and shows one of three work-name dialogs. If confirmed, it saves the choice
        // into the cell and sends FillBaoYanInfoCommand.
        private bool HandlerCellEditForBaoYuanWorkName(InfoModel info, AxCell cell, CellPosition position, LinkModel linkModel)
        {
            if (linkModel.Note == "e902")
            {
                var originalText = CellUtils.GetCellString(cell, position);

                ThreadUtils.Execute(this, _log, _commandSender, () =>
                {
                    CellUtils.SetCellString(cell, position, originalText);
                    cell.SaveEdit();
                    // A cell without saved settings uses a new BaoYanModel, so the dialog opens
                    // with that model's default WorkNameAutoFill and suffix.
                    var baoYanSetting = BaoYanModel.GetBaoYanSetting(cell) ?? new BaoYanModel();
                    var mbNodeInfo = _commandSender.SendAndGetResult(new GetMbNodeInfoCommand()
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb,
                    }, m => m.ReturnInfo);
                    var infoFbfxName = mbNodeInfo?.TableName;
                    // The part name is empty when the node type passes IsBuZhiXiang, and otherwise
                    // it is info.Title. If no node info comes back, the table name is null and the
                    // title is used as the part name.
                    var infoPartName = mbNodeInfo != null && IsBuZhiXiang(mbNodeInfo.NodeType) ? string.Empty : info.Title;
                    // autoFill stays null unless a dialog returns OK, so a cancelled dialog leaves
                    // the cell settings unchanged and sends no command.
                    bool? autoFill = null;
                    string autoFillSubffix = null, text = null;
                    // Dialog choice: with both part and table names, WorkNameWithPartSettingForm;
                    // with a part name only, the form without a table name; with no part name,
                    // WorkNameSettingForm receives only the table name, which may be null.
                    if (!string.IsNullOrEmpty(infoPartName))
                    {
                        if (!string.IsNullOrEmpty(infoFbfxName))
                        {
                            this.Invoke(() =>
                            {
                                // The current cell text is passed as the starting manual text only
                                // when auto-fill is off. When auto-fill is on, null is passed.
                                using (var frm = new WorkNameWithPartSettingForm(infoPartName, infoFbfxName,
                                    baoYanSetting.WorkNameAutoFill, baoYanSetting.WorkNameAutoFillSubffix,
                                    baoYanSetting.WorkNameAutoFill ? null : CellUtils.GetCellString(cell, position)))
                                {
                                    frm.StartPosition = FormStartPosition.CenterParent;
                                    if (frm.ShowDialog(this) == DialogResult.OK)
                                    {
                                        autoFill = frm.Result.AutoFill;
                                        autoFillSubffix = frm.Result.AutoFillSubFixx;
                                        text = frm.Result.Text;
                                    }
                                }
                            });
                        }
                        else
                        {
                            this.Invoke(() =>
                            {
                                using (var frm = new WorkNameWithPartWithoutTableNameSettingForm(infoPartName,
                                    baoYanSetting.WorkNameAutoFill, baoYanSetting.WorkNameAutoFillSubffix,
                                    baoYanSetting.WorkNameAutoFill ? null : CellUtils.GetCellString(cell, position)))
                                {
                                    frm.StartPosition = FormStartPosition.CenterParent;
                                    if (frm.ShowDialog(this) == DialogResult.OK)
                                    {
                                        autoFill = frm.Result.AutoFill;
                                        autoFillSubffix = frm.Result.AutoFillSubFixx;
                                        text = frm.Result.Text;
                                    }
                                }
                            });
                        }
                    }
                    else
                    {
                        this.Invoke(() =>
                        {
                            using (var frm = new WorkNameSettingForm(infoFbfxName,
                                baoYanSetting.WorkNameAutoFill, baoYanSetting.WorkNameAutoFillSubffix,
                                baoYanSetting.WorkNameAutoFill ? null : CellUtils.GetCellString(cell, position)))
                            {
                                frm.StartPosition = FormStartPosition.CenterParent;
                                if (frm.ShowDialog(this) == DialogResult.OK)
                                {
                                    autoFill = frm.Result.AutoFill;
                                    autoFillSubffix = frm.Result.AutoFillSubFixx;
                                    text = frm.Result.Text;
                                }
                            }
                        });
                    }

                    if (autoFill.HasValue)
                    {
                        // Manual text is written to the cell only when auto-fill was turned off.
                        // In auto mode this method does not write the cell.
                        if (!autoFill.Value)
                        {
                            CellUtils.SetCellString(cell, position, text);
                        }

                        // The auto-fill flag and suffix are saved into the cell before the fill
                        // command runs.
                        BaoYanModel.SaveWorkNameSetting(cell, autoFill.Value, autoFillSubffix);
                        // The delegates return the part and table names already resolved above, so
                        // the fill uses the same values the dialog showed.
                        _commandSender.Send(new FillBaoYanInfoCommand
                        {
                            Cell = cell,
                            GetPartFunc = () => infoPartName,
                            GetTableNameFunc = () => infoFbfxName
                        });
                    }
                });
            
                return true;
            }
            else
            {
                return false;
            }
        }

        // A second handler for the same "e902" note, driven by BydWorkNameDataSettings instead of
        // BaoYanModel. It loads the settings from the cell or builds defaults from the cell and
        // the resolved names, and shows the form chosen by formType. A confirmed result is saved
        // back into the cell, and FillBydInfoCommand is then sent with that result.
        private bool HandlerCellEditForBaoYuanWorkName2(InfoModel info, AxCell cell, CellPosition position, LinkModel linkModel)
        {
            if (linkModel.Note == "e902")
            {
                var originalText = CellUtils.GetCellString(cell, position);

                ThreadUtils.Execute(this, _log, _commandSender, () =>
                {
                    // As in the other handlers, the text is restored from the value captured
                    // before scheduling, and SaveEdit is called after it.
                    CellUtils.SetCellString(cell, position, originalText);
                    cell.SaveEdit();

                    var mbNodeInfo = _commandSender.SendAndGetResult(new GetMbNodeInfoCommand()
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb,
                    }, m => m.ReturnInfo);
                    var infoFbfxName = mbNodeInfo?.TableName;
                    var infoPartName = mbNodeInfo != null && IsBuZhiXiang(mbNodeInfo.NodeType) ? string.Empty : info.Title;

                    // Settings saved in the cell take priority. Only when the cell has none are
                    // defaults requested from CreateBydDefaultDataSettingsViaDataCommand, using
                    // the part and table names derived from the template node.
                    var bydWorkNameDataSettings = BydWorkNameDataSettings.GetBaoYanSettingFromCell(cell);
                    if (bydWorkNameDataSettings == null)
                    {
                        var ret = _commandSender.SendAndGetResult(
                            new CreateBydDefaultDataSettingsViaDataCommand()
                            {
                                ParamModel = new CreateBydDefaultDataSettingsViaDataCommand.DefaultDataFromParm()
                                {
                                    Cell = cell,
                                    PartNameFromInfo = infoPartName,
                                    FbfxNameFromInfo = infoFbfxName,
                                }
                            }, m => m.ReturnResult);
                        // A null result from the default-settings command leaves
                        // bydWorkNameDataSettings null, and then no dialog is shown.
                        if (ret.BydWorkNameDataSettings != null)
                        {
                            bydWorkNameDataSettings = ret.BydWorkNameDataSettings;
                        }
                    }

                    // Stays null unless a dialog returns OK. It decides both whether the cell is
                    // resaved and what model the fill command receives.
                    BydWorkNameDataSettings bydWorkNameDataSettingsAfterForm = null;

                    if (bydWorkNameDataSettings != null)
                    {
                        // Only these three form types open a dialog. Any other formType skips
                        // straight to the fill command with a null model.
                        switch (bydWorkNameDataSettings.formType)
                        {
                            case WorkNameSettingFormType.WorkNameSettingsWithAllForm:

                                this.Invoke(() =>
                                {
                                    using (var frm = new WorkNameSettingsWithAllForm(bydWorkNameDataSettings))
                                    {
                                        frm.StartPosition = FormStartPosition.CenterParent;
                                        if (frm.ShowDialog(this) == DialogResult.OK)
                                        {
                                            bydWorkNameDataSettingsAfterForm = frm.Result;
                                        }
                                    }
                                });

                                break;
                            case WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm:
                                this.Invoke(() =>
                                {
                                    using (var frm =
                                        new WorkNameSettingsWithPartNameAndAdditionalContentForm(
                                            bydWorkNameDataSettings))
                                    {
                                        frm.StartPosition = FormStartPosition.CenterParent;
                                        if (frm.ShowDialog(this) == DialogResult.OK)
                                        {
                                            bydWorkNameDataSettingsAfterForm = frm.Result;
                                        }
                                    }
                                });
                                break;
                            case WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm:
                                this.Invoke(() =>
                                {
                                    using (var frm =
                                        new WorkNameSettingsWithTableNameAndAdditionalContentForm(
                                            bydWorkNameDataSettings))
                                    {
                                        frm.StartPosition = FormStartPosition.CenterParent;
                                        if (frm.ShowDialog(this) == DialogResult.OK)
                                        {
                                            bydWorkNameDataSettingsAfterForm = frm.Result;
                                        }
                                    }
                                });
                                break;
                        }
                    }

                    // The settings are written back to the cell only when a dialog was confirmed.
                    bydWorkNameDataSettingsAfterForm?.ResaveThisBaoYanSettings2Cell(cell);

                    // This command is sent even when the dialog was cancelled or never shown, in
                    // which case BydWorkNameDataSettingsModel is null. FillTableTitle is always
                    // false here.
                    _commandSender.Send(new FillBydInfoCommand
                    {
                        Cell = cell,
                        BydWorkNameDataSettingsModel = bydWorkNameDataSettingsAfterForm,
                        FillTableTitle = false,
                    });
                });

                // Returned before the dialog is answered, because the dialog and the fill run
                // inside the scheduled delegate.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
