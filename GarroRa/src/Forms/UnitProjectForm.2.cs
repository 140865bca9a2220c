/*
 * Builds the callbacks the unit project form attaches to its spreadsheet control: an action run
 * after a cell edit, an action run when a checkbox changes, and three handlers that may take over
 * a cell edit by showing a link-content list, a number-selector dialog or a date picker. Every
 * piece reads settings, link contents or node data through `_commandSender` and pushes the real
 * work out as commands rather than changing the sheet models itself. The edit action forwards
 * changes on Jian or JianTF sheets to the matching cell-change command, then refreshes random
 * statistics on a separate thread. The three handlers return true when they recognised the cell
 * and acted on it, and false otherwise. The number handler passes `YunNanMaterialInfoAction` to
 * most dialogs so that a chosen code and project name are written back into the unit project's
 * link contents.
 */
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using BraroRia;
using BraroRia.Commands.Common;
using BraroRia.Commands.Jians;
using BraroRia.Formulas;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;
using BraroRia.Links;
using BraroRia.Utils;
using NYAppCommon.Forms.Common;
using GarroRa.Commands;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Links;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Mains.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AxCELL50LibU;
using JianUtils = BraroRia.Jians.JianUnity.JianUtils;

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
        ICommandHandler<QueryInfoPackageCommand>,
        IEventHandler<ChangeMbNodeEvent>,
        IEventHandler<ChangePackageNodeEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<CloseUnitProjectEvent>,
        IEventHandler<UpdateCellEvent>,
        IEventHandler<RefreshDataEvent>
    {
        #region Command Function

        // Returns a delegate that runs when an edit is confirmed; nothing is read or sent until
        // the delegate is invoked with a cell.
        private Action<AxCell> CreateEditCellAction()
        {
            Action<AxCell> action = cell =>
            {
                CellPosition position = cell.GetCurrentPosition();
                string originalContent = cell.GetCellString(position);
                // The editing text is trimmed but the stored text it is compared with is not, so a
                // stored value with surrounding spaces counts as changed when retyped.
                string content = StringUtils.Trim(cell.GetCellStringInEditing(position));
                // An empty edit sends no commands at all, not even the statistics refresh at the
                // end.
                if (string.IsNullOrEmpty(content))
                {
                    return;
                }
                // Re-confirming an unchanged value is also ignored, so a plain click through a
                // cell triggers no random filling.
                if (content == originalContent)
                {
                    return;
                }
                // Settings are fetched on every edit, so changes made in the settings form apply
                // from the next edit on.
                GetSettingsCommand.Setting appSetting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting,
                    GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);
                // A cell may carry a Jian model, a JianTF model or neither; if both are present,
                // only the Jian branch runs, and with neither only the delayed refresh below runs.
                Jian eJian = JianUtils.GetJian(cell);
                JianTF jianTF = JianTFUtils.GetJian(cell);
                if (eJian != null || jianTF != null)
                {
                    CellPosition capacityPosition;
                    Dictionary<string, string> percentAndUnits;
                    if (eJian != null)
                    {
                        // This instance is only used to read `IsCopySourceKey`; a fresh command is
                        // built and sent below.
                        JianV4CellChangeCommand command = new JianV4CellChangeCommand();

                        // True when the cell has no content for that variable, i.e. the variable
                        // is missing or empty.
                        bool isCopySource = string.IsNullOrEmpty(cell.GetStringVarContent(command.IsCopySourceKey));

                        // Each percentage delegate adds 1 to the end value because Random.Next
                        // excludes its upper bound; with start 80 and end 95 every value from 80
                        // to 95 can come out. `UnPassRandomNumberShowTag` is true only when the
                        // start is above zero.
                        _commandSender.Send<JianV4CellChangeCommand>(new JianV4CellChangeCommand
                        {
                            Cell = cell,
                            BuildRandom = appSetting.AutoFillRandom,
                            CheckRecordFormatContent = appSetting.JianCheckRecordFormat,
                            JianCheckResultFormatContent = appSetting.JianCheckResultFormat,
                            JianCheckRecordAllCapacityFormat = appSetting.JianCheckRecordAllCapacityFormat,
                            GetPassPercentFunc = () => RandomUtils.CreateRandom()
                                .Next(appSetting.RandomPassPercentStart, appSetting.RandomPassPercentEnd + 1),
                            ChangePosition = position,
                            OriginalCapacity = originalContent,
                            RandomPrecision = appSetting.RandomDecimalDigits,
                            RandomLess2Precision = appSetting.RandomLess2DecimalDigits,
                            UnPassRandomNumberShowTag = appSetting.RandomPassPercentStart > 0,
                            RandomFailNumberIcon = GetRandomFailNumberIcon(appSetting.FailNumberIcon),
                            IsCopySourceTable = isCopySource,

                        });

                        // The capacity position and unit map come from the model loaded before the
                        // command was sent, not from anything the command changed.
                        capacityPosition = eJian.CapacityPosition;
                        percentAndUnits = eJian.PartAndUnits;
                    }
                    else if (jianTF != null)
                    {
                        // The JianTF command gets two separate percentage delegates, one for
                        // primary and one for common projects, each inclusive of its configured
                        // end value.
                        _commandSender.Send<JianTFCellChangeCommand>(new JianTFCellChangeCommand
                        {
                            Cell = cell,
                            BuildRandom = appSetting.AutoFillRandom,
                            CheckRecordFormatContent = appSetting.JianTFCheckRecordFormat,
                            ChangePosition = position,
                            OriginalCapacity = originalContent,
                            GetPrimaryProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom()
                                .Next(appSetting.TFPrimaryProjectRandomQualifiedPercentStart, appSetting.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                            GetCommonProjectQualifiedPercentFunc = () => RandomUtils.CreateRandom()
                                .Next(appSetting.TFCommonProjectRandomQualifiedPercentStart, appSetting.TFCommonProjectRandomQualifiedPercentEnd + 1)
                        });

                        capacityPosition = jianTF.CapacityPosition;
                        percentAndUnits = jianTF.PartAndUnits;
                    }
                    else
                    {
                        // The outer check guarantees one of the branches above ran; this branch
                        // only lets both locals be definitely assigned.
                        throw new InvalidOperationException();
                    }

                    // The unit is appended only when the edited cell is the model's capacity cell.
                    if (capacityPosition.EqualPosition(position))
                    {
                        // The map must contain an entry under `string.Empty` and the text must be
                        // a number or decimal; for example typing 120 with that entry holding "m"
                        // writes "120m".
                        if (percentAndUnits?.ContainsKey(string.Empty) == true &&
                            (ValidationUtils.IsNumber(content) || ValidationUtils.IsDecimal(content)))
                        {
                            string commonTargetUnit = percentAndUnits[string.Empty];


                            // The write goes through `ThreadUtils.Execute` with this form, the
                            // logger and the command sender instead of calling the cell directly.
                            ThreadUtils.Execute(this, _log, _commandSender, () =>
                            {
                                cell.SetCellString(position, content + commonTargetUnit);
                            });

                            // Runs after the unit is appended and only in that case.
                            SetCellDefaultContent(cell, "b101");
                        }
                    }
                }
                // The refresh runs on a new thread after a 100 ms pause, so the action returns
                // immediately; it fires for every changed non-empty edit, whether or not the sheet
                // has a Jian model.
                new Thread(() =>
                {
                    Thread.Sleep(100);
                    _commandSender.Send(new UpdateRandomStatInfoCommand(cell, appSetting.PassRateDecimalDigits));
                    _commandSender.Send(new UpdatePZHGLCommand(cell, appSetting.PassRateDecimalDigits));
                }).Start();
            };
            return action;
        }

        // `JianPcz` is a shared static reset once here, when the action is created, not each time
        // it fires; afterwards it holds the text read below a checked `ck_e1501` box.
        private XAction<AxCell, CellPosition> CreateCellCheckboxChangeAction()
        {
            GarroRa.Utils.JianUtils.JianPcz = "";
            return (cell, position) =>
            {

                // Only checkbox cells are handled, and only those noted `ck_e1501` or `ck_e1502`;
                // other checkboxes do nothing.
                CellType cellType = cell.GetCellType(position);
                if (cellType == CellType.CHECKBOX)
                {
                    string note = cell.GetCellNote(position);
                    if (note == "ck_e1501")
                    {
                        // Work happens only when the box is being checked; unchecking leaves the
                        // sheet and the static value as they were.
                        if (cell.GetCheckStatusInEditing(position))
                        {
                            if (JianUtils.IsJian(cell)||JianTFUtils.IsJian(cell))
                            {
                                // Reads the cell in the same sheet and column one row below the
                                // checkbox.
                                GarroRa.Utils.JianUtils.JianPcz = cell.GetCellString(new CellPosition() { Sheet = position.Sheet, Col = position.Col, Row = position.Row + 1 });
                            }
                            // Fills the whole sheet with random values using the same inclusive
                            // percentage ranges as the edit action, and marks the checkbox
                            // position as the `MultiplePingDingPosition` for the fill.
                            GetSettingsCommand.Setting appSetting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting,
                    GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);
                            RandomFailNumberIconType randomFailNumberIcon = GetRandomFailNumberIcon(appSetting.FailNumberIcon);
                            _commandSender.Send<FillRandomCommand>(new FillRandomCommand(cell,
                                RandomFillingRangeType.All,//随机填充范围类型
                                 () => RandomUtils.CreateRandom()
                                .Next(appSetting.RandomPassPercentStart, appSetting.RandomPassPercentEnd + 1),//随机数
                                appSetting.RandomDecimalDigits,
                                appSetting.RandomLess2DecimalDigits,
                                appSetting.PassRateDecimalDigits,
                                appSetting.JianCheckRecordFormat,
                               appSetting.RandomPassPercentStart > 0,
                               appSetting.JianTFCheckRecordFormat,
                               () => RandomUtils.CreateRandom()
                                .Next(appSetting.TFPrimaryProjectRandomQualifiedPercentStart, appSetting.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                               () => RandomUtils.CreateRandom().Next(appSetting.TFCommonProjectRandomQualifiedPercentStart, appSetting.TFCommonProjectRandomQualifiedPercentEnd + 1),
                                randomFailNumberIcon, appSetting.NoPassMultiple,
                                appSetting.JianCheckRecordAllCapacityFormat)
                            {
                                MultiplePingDingPosition = position
                            });
                            // This update uses 2 decimal digits, while the edit action passes the
                            // `PassRateDecimalDigits` setting.
                            _commandSender.Send<UpdatePZHGLCommand>(new UpdatePZHGLCommand(cell, 2));
                            // Recalculates all formulas after the fill so totals reflect the new
                            // values.
                            cell.CalculateAll();
                        }
                    }
                    else if (note == "ck_e1502")
                    {
                        if (cell.GetCheckStatusInEditing(position))
                        {
                            // Unlike `ck_e1501`, this branch handles only Jian models; JianTF
                            // sheets are left unchanged.
                            if (JianUtils.IsJian(cell))
                            {
                                Jian jian = JianUtils.GetJian(cell);
                                if (jian != null)
                                {
                                    foreach (var project in jian.Projects)
                                    {
                                        // Each project's setting position sits in the checkbox's
                                        // sheet and column, on the row of its total, else its
                                        // check amount, else its minimum check amount; with the
                                        // checkbox in column 9 and a total on row 14 the position
                                        // is sheet, column 9, row 14.
                                        project.MultiRandomSettingPosition = new CellPosition
                                        {
                                            Sheet = position.Sheet,
                                            Col = position.Col,
                                            Row = project.TotalPosition != null ? project.TotalPosition.Row : project.CheckAmountPosition != null ? project.CheckAmountPosition.Row : project.MinCheckAmountPosition.Row
                                        };
                                    }

                                    // Saving writes the changed positions back into the cell so
                                    // later reads of the model see them.
                                    JianUtils.SaveJian(cell, jian);
                                }
                            }
                        }
                    }
                }
            };
        }

        // Returns false only when the link has no note; otherwise it shows the dialog and returns
        // true whether the user confirms or cancels.
        private bool HandlerCellForLinkContentSelect(AxCell cell, CellPosition position, LinkModel varContent)
        {
            if (string.IsNullOrEmpty(varContent?.Note))
            {
                return false;
            }

            // The link note serves as the link id for the path shown in the dialog.
            var pathString = _commandSender.SendAndGetResult<string, GetLinkPathStringCommand>(new GetLinkPathStringCommand
            {
                LinkId = varContent.Note
            }, m => m.ReturnPathString);
            var originalText = cell.GetCellString(position);
            // Passed as `!canEdit`, so the dialog's last argument is always true here.
            var canEdit = false;

            // The target position is copied before the modal dialog opens, and the result is
            // written there.
            var selectColumn = position.Col;
            var selectRow = position.Row;
            var selectSheet = position.Sheet;

            using (var dialog = new LinkContentSelectDialog(pathString, () =>
            {
                var content = GetLinkContent(varContent.Note);
                // Splitting on both newline characters with empty entries removed turns "a\r\nb"
                // into two items, "a" and "b".
                return content?.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }, originalText, newSettingValues =>
            {
                // A null result is stored as an empty string; otherwise items are joined with
                // newlines, the format the loader above splits.
                var content = newSettingValues == null
                    ? string.Empty
                    : string.Join(Environment.NewLine, newSettingValues);
                SaveLinkContent(varContent.Note, content);
            }, !canEdit))
            {
                dialog.StartPosition = FormStartPosition.CenterScreen;

                // Only OK writes the chosen content and commits it with `SaveEdit`; cancelling
                // leaves the cell unchanged.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    cell.SetCellString(selectColumn, selectRow, selectSheet, dialog.ReturnContent);
                    cell.SaveEdit();
                }
            }

            return true;
        }

        // Callback handed to the number dialogs; it stores a code and records a project name in
        // the current unit project's link contents.
        private void YunNanMaterialInfoAction(string yunNanCode, string yunNanProject)
        {
            // The returned map must contain `_yunNanProjectLink`; the dictionary indexer throws if
            // that key is missing.
            var link = _commandSender.SendAndGetResult<Dictionary<string, string>, GetLinkSettingsCommand>(new GetLinkSettingsCommand
            {
                UnitProjectId = _unitProject.Id
            }, m => m.ReturnLinkAndSettings);
            var yunNanProjectValue = link[_yunNanProjectLink];
            // A non-empty code replaces the stored one; an empty code leaves it as it is.
            if (!string.IsNullOrEmpty(yunNanCode))
            {
                SaveLinkContent(_yunNanCodeLink, yunNanCode);
            }

            // Blank and whitespace-only lines are dropped before the list is checked.
            var yunNanProjects = yunNanProjectValue?
                .Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .XFindAll(text => !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text.Trim()));
            if (!string.IsNullOrEmpty(yunNanProject))
            {
                if (yunNanProjects?.Count > 0)
                {
                    // Names are compared exactly, so "B" already stored blocks another "B" but not
                    // "b"; stored "A\r\nB" plus "C" becomes "A\r\nB\r\nC".
                    if (!yunNanProjects.Contains(yunNanProject))
                    {
                        SaveLinkContent(_yunNanProjectLink, yunNanProjectValue + Environment.NewLine + yunNanProject);
                    }
                }
                else
                {
                    // With no stored names the project becomes the whole stored content.
                    SaveLinkContent(_yunNanProjectLink, yunNanProject);
                }
            }
        }

        // Chooses a number dialog from the link note; notes not listed in the switch return false
        // and show nothing.
        private bool HandlerCellForInfoNumber(InfoModel info, AxCell cell, CellPosition position, LinkModel varContent)
        {
            // Both link keys must be present in `_unitProjectLinkContents`, or the indexer throws
            // before any dialog is chosen.
            string yunNanCode = _unitProjectLinkContents[_yunNanCodeLink];
            string yunNanProject = _unitProjectLinkContents[_yunNanProjectLink];

            // "D3" pads to at least three digits: 7 becomes "007", while 1234 stays "1234".
            string sortNo = info.SortNo.ToString("D3");
            var mbNodeInfo = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                new GetMbNodeInfoCommand {MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb}, m => m.ReturnInfo);
            // Null when no node info is found; dialogs that take it then receive null.
            string mbNumber = mbNodeInfo?.TableNumber;
            Form dialog;

            // Each case passes a different subset of cell, position, sort number, table number,
            // code and project to its dialog.
            switch (varContent.Note)
            {
                case "e70402":
                    dialog = new NYAppCommon.Forms.NumberSelectors.BeiJingFangJian.ShiNumberDialog(cell, position, sortNo);
                    break;

                case "e70502":
                    dialog = new NYAppCommon.Forms.NumberSelectors.BeiJingShiZheng.ShiNumberDialog(cell, position, sortNo);
                    break;

                case "e70302":
                    dialog = new NYAppCommon.Forms.NumberSelectors.HeBeiShiZheng.CommonNumberDialog(cell, position, sortNo);
                    break;

                case "e70303":
                    dialog = new NYAppCommon.Forms.NumberSelectors.HeBeiShiZheng.JianNumberDialog(cell, position, sortNo);
                    break;

                case "e70101":
                    //分部单元工程验评表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.FenBuNumberDialog(cell, position,
                    mbNumber, sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70102":
                    //子分部工程验评表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ZhiFenBuNumberDialog(cell, position,
                        mbNumber, sortNo, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70103":
                    //分项工程验评表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.FenXiangNumberDialog(cell, position,
                        mbNumber, sortNo, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70104":
                    //单位工程验评表
                    UniteMbNodeModel parentMbNodeInfo = mbNodeInfo;
                    // Stays empty when the node is already of type Bu or has no parent.
                    string parentTableName = string.Empty;
                    // Walks up the parents until a Bu node, a root or a failed lookup; a leaf two
                    // levels below a Bu node takes two lookups and ends with that Bu node's table
                    // name.
                    while (parentMbNodeInfo != null && parentMbNodeInfo.NodeType != MbNodeType.Bu && parentMbNodeInfo.ParentNodeId != null)
                    {
                        // Parent lookups always use official nodes, whatever `OfficialMb` the info
                        // itself had.
                        parentMbNodeInfo =
                            _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                                new GetMbNodeInfoCommand
                                    {
                                        MbNodeId = parentMbNodeInfo.ParentNodeId.Value,
                                        OfficialMb = true
                                    },
                                m => m.ReturnInfo);
                        // Becomes null rather than empty if a parent lookup returns nothing.
                        parentTableName = parentMbNodeInfo?.TableName;
                    }

                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.JianNumberDialog(cell, position,
                        mbNumber, sortNo, parentTableName, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70113":
                    //单元工程施工单位工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.Shi1NumberDialog(cell, position,
                        sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70114":
                    //工程项目施工分包单位工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.Shi2NumberDialog(cell, position,
                        sortNo, yunNanCode, YunNanMaterialInfoAction);
                    break;

                case "e70105":
                    //单元工程监理单位工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.JianLi1NumberDialog(cell, position,
                        sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70106":
                    //工程项目监理质量评定中心工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.JianLi2NumberDialog(cell, position,
                        sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70107":
                    // The single-character first argument is the only thing that differs among
                    // these two variants; unlike the Word1 variants below, they are not given the
                    // project name.
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord2NumberDialog("质", cell,
                        position, sortNo, yunNanCode, YunNanMaterialInfoAction);
                    break;

                case "e70108":
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord2NumberDialog("技", cell,
                        position, sortNo, yunNanCode, YunNanMaterialInfoAction);
                    break;

                case "e70109":
                    // The Word1 variants also take the project name, and again differ only in
                    // their first character.
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord1NumberDialog("测", cell,
                        position, sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70110":
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord1NumberDialog("物", cell,
                        position, sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70111":
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord1NumberDialog("记", cell,
                        position, sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70112":
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ShiWithWord1NumberDialog("试", cell,
                        position, sortNo, yunNanCode, yunNanProject, YunNanMaterialInfoAction);
                    break;

                case "e70701":
                    //2021 施工单位工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.Shi1Number2021Dialog(cell, position,
                        yunNanProject, sortNo, YunNanMaterialInfoAction);
                    break;

                case "e70702":
                    //2021 质量检测单位施工单位
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.YanShouNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, YunNanMaterialInfoAction);
                    break;

                case "e70703":
                    //2021 分部工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.FenBuNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, YunNanMaterialInfoAction);
                    break;

                case "e70704":
                    //2021 子分部工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.ZiFenBuNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, YunNanMaterialInfoAction);
                    break;
                case "e70705":
                    //2021 分项工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.FenXiangNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, YunNanMaterialInfoAction);
                    break;
                case "e70706":
                    //2021 单位工程报验表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.JianNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, sortNo, YunNanMaterialInfoAction);
                    break;
                case "e70707":
                    //2021 单元工程质量评定表
                    dialog = new NYAppCommon.Forms.NumberSelectors.YunNanFangJian.YuanShiNumber2021Dialog(cell, position,
                        yunNanProject, mbNumber, sortNo, YunNanMaterialInfoAction);
                    break;

                default:
                    dialog = null;
                    break;
            }

            if (dialog != null)
            {
                // Shown modally over the form; the dialog result is ignored, so cancelling still
                // returns true.
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(this);

                dialog.Dispose();
                return true;
            }
            return false;
        }

        // Opens a date picker when the cell is a date cell, judged first by link note and then by
        // date style.
        private bool HandlerCellEditForDate(AxCell cell, CellPosition position, LinkModel varContent)
        {
            if (varContent != null)
            {
                // Notes are compared case-insensitively, so "E1" matches as well.
                if ("e1".Equals(varContent.Note, StringComparison.OrdinalIgnoreCase))
                {
                    cell.ShowDateSet(position);
                    return true;
                }
                else if ("e13".Equals(varContent.Note, StringComparison.OrdinalIgnoreCase))
                {
                    // This note and the next both keep the chosen date in `_byDate`;
                    // Convert.ToDateTime gives DateTime.MinValue for null and throws
                    // FormatException for text that is not a date.
                    string date = cell.ShowAndReturnDateSet(position);
                    _byDate = Convert.ToDateTime(date);
                    return true;
                }
                else if ("edw001001001001".Equals(varContent.Note, StringComparison.OrdinalIgnoreCase))
                {
                    string date = cell.ShowAndReturnDateSet(position);
                    _byDate = Convert.ToDateTime(date);
                    return true;
                }
                else if (SpecialSNotes.IsStructuredDate(varContent.Note))
                {
                    cell.ShowDateSet(position);
                    return true;
                }
            }

            // Checked for every cell whose note matched nothing above, including cells with no
            // link at all, so a cell with date style 12 still opens the picker.
            if (cell.GetCellDateStyle(position.Col, position.Row, position.Sheet) == 12)
            {
                cell.ShowDateSet(position);
                return true;
            }

            return false;
        }

        #endregion Command Function
    }
}
