/*
 * Keeps the state of one open unit project (its infos, folders, info packages and link contents)
 * and builds the delegates the cell editor runs on key presses and double clicks. Opening a
 * project first closes any current one, then loads the data in a cancellable progress task through
 * the command sender, stores it, publishes an open event and enables the toolbar on the form's
 * thread. Closing does the reverse: it closes the info shown in the center, clears the trees and
 * buttons, nulls the state and publishes a close event. Each cell delegate runs a chain of
 * handlers in a fixed order, and the first handler that returns true ends the chain.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Commands.Common;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;
using BraroRia.Links;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Apis.Info;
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
using System.Threading;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form
        , ICommandHandler<CloseUnitProjectCommand>
        , ICommandHandler<ShowAddTableCommand>
        , ICommandHandler<ShowAddPackageCommand>
        , ICommandHandler<ShowUnitProjectSelectCommand>
        , ICommandHandler<ReloadDataCommand>
        , ICommandHandler<ShowBuildBaoYanCommand>
        , ICommandHandler<ShowBuildYuanShiCommand>
        , ICommandHandler<ShowBuildCollectionCommand>
        , ICommandHandler<ShowUnitProjectInfoEditCommand>
        , ICommandHandler<TurnViewModeCommand>
        , ICommandHandler<GetInfoMbNodeIdsCommand>
        , ICommandHandler<GetInfoTablePackageIdsCommand>
        , ICommandHandler<OpenUnitProjectCommand>
        , ICommandHandler<PrintCommand>
        , ICommandHandler<ImportCommand>
        , ICommandHandler<ImportWbsCommand>
        , ICommandHandler<GetMbUsedCountCommand>
        , ICommandHandler<GetTablePackageUsedCountCommand>
        , ICommandHandler<ShowProjectSettingFormCommand>
        , ICommandHandler<RefreshDataCommand>
        , ICommandHandler<ExportCommand>
        , ICommandHandler<GetPrintNodesCommand>
        , ICommandHandler<GetImportNodesCommand>
        , ICommandHandler<GetImportTemplateNodesCommand>
        , ICommandHandler<GetImportWbsMbNodesCommand>
        , ICommandHandler<GetImportWbsPackageNodesCommand>
        , ICommandHandler<RefreshAllTableCommand>
        , ICommandHandler<ShowCurrentNodePropertyEditCommand>
        , ICommandHandler<FastAddTableCommand>
        , ICommandHandler<FastAddPackageCommand>
        , ICommandHandler<ExportSummaryCommand>
        , ICommandHandler<GetInfoModelCommand>
        , ICommandHandler<GetQrCodeContentCommand>
        , ICommandHandler<ChangeAuthorityCommand>
        , ICommandHandler<ShowInfoSelectorCommand>
        , ICommandHandler<GetCurrentViewModeCommand>
        , ICommandHandler<GetInfoCellDataCommand>
        , ICommandHandler<QueryInfoPackageCommand>
        , IEventHandler<ChangeMbNodeEvent>
        , IEventHandler<ChangePackageNodeEvent>
        , IEventHandler<OpenUnitProjectEvent>
        , IEventHandler<CloseUnitProjectEvent>
        , IEventHandler<UpdateCellEvent>
        , IEventHandler<RefreshDataEvent>
    {
        /// <summary>
        /// 关闭当前单位工程
        /// </summary>
        private void CloseUnitProjectIf()
        {
            // A null _unitProject means nothing is open, so repeated calls do nothing and the
            // close event is published only when a project was actually open.
            if (_unitProject == null) return;
            // A non-null node means an info is shown in the central area, so it is closed before
            // the trees it came from are emptied.
            if (_centerFormOpenNode != null)
            {
                //关闭当前打开的资料
                _commandSender.Send(new CloseInfoCommand());
            }
            // Invoke runs the control changes on the thread that owns the form, so this method can
            // be called from any thread.
            this.Invoke(() =>
            {
                InfoTreeView.Nodes.Clear();
                InfoTreeView.Visible = false;

                PackageTreeView.Nodes.Clear();
                PackageTreeView.Visible = false;

                // The add, refresh and folder buttons stay disabled until OpenUnitProject turns
                // them on again after its loads finish.
                AddInfoToolButton.Enabled = false;
                AddPackageToolButton.Enabled = false;
                RefreshToolButton.Enabled = false;
                AddFolderToolButton.Enabled = false;
            });

            // The state is nulled only after the UI is cleared. _infoPackages and _unitProjects
            // are left as they are, and the next open replaces _infoPackages.
            _infos = null;
            _folders = null;
            _unitProject = null;
            _unitProjectLinkContents = null;

            //发布单位工程关闭事件
            _eventPublisher.Publish(new CloseUnitProjectEvent()
            {
                DateTime = DateTime.Now,
            });
        }

        // Used both for request/result calls through SendAndGetResult and for plain Send calls
        // whose result is not read.
        private ICommandSender _commandSender;
        private IEventPublisher _eventPublisher;
        private ILogFactory _logFactory;
        private ILog _log;

        /// <summary>
        /// 初始的单位工程，发布事件会被修改
        /// </summary>
        private UnitProjectModel _initUnitProject;
        /// <summary>
        /// 初始的单位工程环节链接，发布事件会被修改
        /// </summary>
        private Dictionary<string, string> _initUnitProjectLinkContents;

        private long _projectId;
        private string _projectInformationType;

        // Null while no project is open; OpenUnitProject always sets them to non-null lists, using
        // empty lists when a load returns null.
        private List<InfoModel> _infos;
        private List<FolderModel> _folders;

        private List<InfoPackageModel> _infoPackages;
        // Projects known to the form; OpenUnitProject adds the opened project here when no entry
        // has the same Id.
        private List<UnitProjectModel> _unitProjects;
        // The currently open project, or null; it is set only after all three loads in
        // OpenUnitProject succeed.
        private UnitProjectModel _unitProject;

        bool _onTrail = false;
        string _buyPageUrl;

        int _trialTimes;

        bool _gongLuEnabled;

        // Replaced as a whole when a project opens and set to null when it closes.
        private Dictionary<string, string> _unitProjectLinkContents;//单位工程的环节链接

        UniteMbNodeModel _currentMbNode2;

        TablePackageModel _currentTablePackage;

        UniteMbNodeModel _currentTablePackageMbNode;

        // Non-null while an info node's content is shown in the central area; CloseUnitProjectIf
        // tests it to decide whether to send CloseInfoCommand.
        private TreeNode _centerFormOpenNode;//中央区域
        XAction<AxCell, bool> _cellFillProjectDefaultSettingAction;


        //四川省
        private const int ShiChuanProvinceId = 25;
        /// <summary>
        /// 反坚 专业
        /// </summary>
        private const int FanJianProfessionId = 1;

        private MyTreeView InfoTreeView;
        private ContextMenuStrip InfoMenu;
        private ToolStripMenuItem CreateTableMenu;
        private ToolStripMenuItem CopyTableMenu;
        private ToolStripMenuItem RenameMenu;
        private ToolStripMenuItem DeleteMenu;
        private ImageList InfoTreeViewImageList;
        private Panel TopPanel;
        private ToolStripMenuItem CollectionMenu;
        private ToolStripMenuItem BaoYanMenu;
        private ToolStripMenuItem InfoMenuBaoSelectedNodes;
        private ToolStripMenuItem InfoMenuBaoSameLevelNodes;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem InfoDeleteBaoMenuItem;
        private ToolStripMenuItem InfoDeleteSameLevelBaoMenuItem;
        private ToolStripMenuItem YuanShiMenu;
        private ToolStripMenuItem InfoMenuYuanSelectedNodes;
        private ToolStripMenuItem InfoMenuYuanSameLevelNodes;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem InfoDeleteYuanMenuItem;
        private ToolStripMenuItem InfoDeleteSameLevelYuanMenuItem;
        private MyTreeView PackageTreeView;
        private ContextMenuStrip PackageMenu;
        private ToolStripMenuItem PackageCopyMenuItem;
        private ImageList MBTreeViewNodeImageList;
        private ToolStripMenuItem PackageBaoMenuItem;
        private ToolStripMenuItem PackageBaoBuildMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem PackageDeleteBaoMenuItem;
        private ToolStripMenuItem PackageYuanMenuItem;
        private ToolStripMenuItem PackageYuanBuildMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem PackageDeleteYuanMenuItem;
        private ToolStripMenuItem PackageRenameMenuItem;
        private ToolStripMenuItem PackageDeleteMenuItem;
        private ToolStripMenuItem PackageCollectMenuItem;
        private ToolStrip TopTool;
        private ToolStripButton SwitchUnitProjectToolButton;
        private ToolStripButton AddInfoToolButton;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton AddPackageToolButton;
        private ToolStripButton RefreshToolButton;
        private ToolStripButton AddFolderToolButton;
        private ToolStripMenuItem MoveInfoToolMenu;
        private ToolStripMenuItem PackageRemoveItemToolMenu;
        private ToolStripMenuItem InfoNumberMenuItem;
        private ToolStripMenuItem AdjustSortMenuItem;
        private ToolStripMenuItem PackagePrintMenuItem;
        private ToolStripMenuItem CopyToUnitProjectMenuItem;
        private ToolStripMenuItem PackageReNumberMenuItem;
        private ToolStripMenuItem ReplaceTextMenuItem;
        private ToolStripMenuItem PackageReplaceTextMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem SetDateMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem PackageSetDateMenuItem;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem InfoSubmitSignatureMenuItem;
        private ToolStripMenuItem OutputPdfMenuItem;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem InfoSignatureSettingMenuItem;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem PackageSignatureSettingMenuItem;
        private ToolStripMenuItem PackageSubmitSignatureMenuItem;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem PackageSetPlannedCompletionDateMenuItem;
        private ToolStripMenuItem CheckPackageUpdateOrNotAndUpdateToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem GenerateSameLevelBydToolStripMenuItem;
        private ProgressBar AddingProgressBar;
        private ToolStripMenuItem UploadSpaceLiMenuItem;
        private ToolStripMenuItem ExpandNodeToolStripMenuItem;
        private ToolStripMenuItem CollapseNodeToolStripMenuItem;
        private ToolStripMenuItem ExpandNodeAllToolStripMenuItem;
        private ToolStripMenuItem CollapseNodeAllToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripMenuItem PackageUploadSpaceLiMenuItem;
        private ToolStripMenuItem PackageCopyToUnitProjectMenuItem;
        private ToolStripMenuItem OutputXmlMenuItem;
        private ToolStripMenuItem OutputExcelMenuItem;
        private ToolStripMenuItem OutputExcelSingleMenuItem;
        private ToolStripMenuItem OutputExcelSameLevelMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem PackageOutputPdfMenuItem;
        private ToolStripMenuItem PackageOutputXmlMenuItem;
        private ToolStripMenuItem PackageOutputExcelMenuItem;
        private ToolStripMenuItem PackageOutputExcelSingleMenuItem;
        private ToolStripMenuItem PackageOutputExcelSameLevelMenuItem;
        private ToolStripMenuItem PackageAdjustSortMenuItem;

        // Builds the cell key-down delegate. A part link can consume the key first. Delete and
        // Backspace then schedule a delayed recount, and other keys go to the Jian project amount
        // editor.
        private XAction<AxCell, KeyDownEventModel> CreateKeyDownAction()
        {
            return (AxCell cell, KeyDownEventModel key) =>
            {
                // The position is read when the key event fires, so the handlers act on the cell
                // that was current at that moment.
                CellPosition position = cell.GetCurrentPosition();
                LinkModel link = cell.GetCellLinkModel(position);
                if (link != null)
                {
                    // When the part-link handler returns true, nothing else runs, not even the
                    // delayed recount for Delete or Backspace.
                    if (HandlerCellEditForPart(cell, position, link)) return;
                }

                // Settings are fetched on every key press. PassRateDecimalDigits is captured here
                // so the background thread below uses the value read at press time.
                var appSetting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(
                    new GetSettingsCommand(),
                    m => m.ReturnSetting);

                // Only Delete and Backspace start the recount; the next block handles every other
                // key, so the two branches never both run.
                if (key.KeyCode == (int)Keys.Delete || key.KeyCode == (int)Keys.Back)
                {
                    // Each press starts its own thread that waits 500 ms before sending both
                    // update commands. Three quick Delete presses therefore queue three separate
                    // recounts.
                    new Thread(() =>
                    {
                        Thread.Sleep(500);
                        _commandSender.Send(new UpdateRandomStatInfoCommand(cell, appSetting.PassRateDecimalDigits));
                        _commandSender.Send(new UpdatePZHGLCommand(cell, appSetting.PassRateDecimalDigits));
                    }).Start();
                }

                //改变单元格
                if (key.KeyCode != (int)Keys.Delete && key.KeyCode != (int)Keys.Back)
                {
                    // 建875 工程量编辑
                    if (BraroRia.Jians.JianUnity.JianUtils.IsJian(cell) || JianTFUtils.IsJian(cell))
                    {
                        // Both lookups are made and both are passed to the handler, whichever of
                        // the two IsJian checks matched.
                        Jian jian = BraroRia.Jians.JianUnity.JianUtils.GetJian(cell);
                        JianTF jianTF = JianTFUtils.GetJian(cell);
                        // The link id passed on here is the cell's text at the position, not the
                        // Note of a link model.
                        string linkId = cell.GetCellString(position);
                        if (HandlerJianProjectAmountEdit(jian, jianTF, cell, position, linkId)) return;
                    }
                }
            };
        }

        // Builds the double-click delegate. The closure captures info, so the info-number and
        // Bao/Yuan name handlers always work on the info the delegate was created for.
        private XAction<AxCell, CellPosition> CreateDoubleClickCellAction(InfoModel info)
        {
            XAction<AxCell, CellPosition> action =
            (AxCell cell, CellPosition position) =>
            {
                // Cells with enumerated input return before any link or Jian handler is tried.
                if (cell.GetInputType(position.Sheet, position.Col, position.Row) == InputType.EnumInput) return;

                // Link handlers run in the order part, Bao/Yuan table name, Bao/Yuan work name,
                // auto-fill link, and the first to return true ends the click.
                LinkModel link = cell.GetCellLinkModel(position);
                if (link != null)
                {
                    if (HandlerCellEditForPart(cell, position, link)) return;

                    if (HandlerCellEditForBaoYuanTableName2(info, cell, position, link)) return;

                    if (HandlerCellEditForBaoYuanWorkName2(info, cell, position, link)) return;

                    if (HandlerCellEditForAutoFillLink(cell, position, link)) return;
                }

                // 建875 复核工作量
                if (BraroRia.Jians.JianUnity.JianUtils.IsJian(cell) || JianTFUtils.IsJian(cell))
                {
                    // Reached even when the cell has no link model, because the Jian check does
                    // not depend on link.
                    Jian jian = BraroRia.Jians.JianUnity.JianUtils.GetJian(cell);
                    JianTF jianTF = JianTFUtils.GetJian(cell);
                    // After a handled capacity edit, empty cells linked to "b101" receive the
                    // first line of that link's content before the click ends.
                    if (HandlerJianMutipleCapacity(jian, jianTF, cell, position))
                    {
                        SetCellDefaultContent(cell, "b101");
                        return;
                    }

                    // 建875 工程量编辑
                    string linkId = cell.GetCellString(position);
                    // Tried only when the capacity handler did not handle the click.
                    if (HandlerJianProjectAmountEdit(jian, jianTF, cell, position, linkId)) return;
                }

                // The link is read again at this point instead of reusing link. It may be null,
                // and HandlerCellEditForDate receives it as it is.
                var linkAgain = cell.GetCellLinkModel(position);
                if (HandlerCellEditForDate(cell, position, linkAgain)) return;

                // A null link or an empty Note ends the chain here, so the prefix checks below
                // never see a null Note.
                if (string.IsNullOrEmpty(linkAgain?.Note)) return;

                // Auto-fill tags and invalid codes are ignored here, and so are Note prefixes "e"
                // (except "e7") and "f".
                if (BraroRia.LinkCodes.AutoFillTagIds.Contains(linkAgain.Note)) return;

                //这里是一些无效的链接
                if (BraroRia.LinkCodes.InvalidCodes.Contains(linkAgain.Note)) return;

                //经办人 审核人 批准人
                if (linkAgain.Note.StartsWith("e") && !linkAgain.Note.StartsWith("e7")) return;
                //安全签字
                if (linkAgain.Note.StartsWith("f")) return;

                // Only Notes that pass every filter above reach the info-number handler and then
                // the link-content selector.
                if (HandlerCellForInfoNumber(info, cell, position, linkAgain)) return;

                // 处理菜单处理的链接
                if (HandlerCellForLinkContentSelect(cell, position, linkAgain)) return;
            };
            return action;
        }

        // Opens unitProject and makes unitProjectLinkContents its link contents once all loads
        // succeed.
        private void OpenUnitProject(UnitProjectModel unitProject, Dictionary<string, string> unitProjectLinkContents)
        {
            // The match is by Id, so a different instance of a project that is already listed is
            // not added again.
            var model = _unitProjects.XFind(m => m.Id == unitProject.Id);
            if (model == null)
            {
                // In enterprise mode only managers get a missing project added to the list;
                // outside enterprise mode it is always added.
                if (ClientLoginType.IsEnterpriseMode)
                {
                    if (ClientLoginType.IsManager)
                    {
                        _unitProjects.Add(unitProject);
                    }
                }
                else
                {
                    _unitProjects.Add(unitProject);
                }
            }

            // Closing first means the old project's close event is published before the new
            // project's open event.
            CloseUnitProjectIf();

            // The task's body loads infos, folders and packages in that order, checking for
            // cancellation between the loads.
            ProgressTaskForm.Start("打开单位工程", true,
                (progressReport, checkCancel, form) =>
                {
                    // Progress is reported only twice, -1 before loading and 100 at the end, with
                    // no values in between.
                    progressReport(-1, null);

                    var infos = _commandSender.SendAndGetResult<List<InfoModel>, GetInfosCommand>(new GetInfosCommand()
                    {
                        UnitProjectId = unitProject.Id,
                    }, m => m.ReturnInfos);

                    // Cancelling here returns before any field is assigned. Because
                    // CloseUnitProjectIf has already run, the form is left with no project open.
                    // There is no cancel check after the package load.
                    if (checkCancel()) return;

                    var folders = _commandSender.SendAndGetResult<List<FolderModel>, GetFoldersCommand>(new GetFoldersCommand()
                    {
                        UnitProjectId = unitProject.Id,
                    }, m => m.ReturnFolders);

                    if (checkCancel()) return;

                    var infoPackages =
                        _commandSender.SendAndGetResult<List<InfoPackageModel>, GetInfoPackagesCommand>(
                            new GetInfoPackagesCommand()
                            {
                                UnitProjectId = unitProject.Id,
                            }, m => m.ReturnList);

                    // Null load results become empty lists, so code that reads these fields while
                    // a project is open does not need a null check.
                    _infos = infos ?? new List<InfoModel>();
                    _folders = folders ?? new List<FolderModel>();
                    _infoPackages = infoPackages ?? new List<InfoPackageModel>();

                    // The project and its link contents are stored only after all three loads,
                    // just before the open event is published.
                    _unitProject = unitProject;
                    _unitProjectLinkContents = unitProjectLinkContents;

                    //发布单位工程打开事件
                    _eventPublisher.Publish(new OpenUnitProjectEvent()
                    {
                        DateTime = DateTime.Now,
                        UnitProjectId = unitProject.Id,
                        UnitProjectName = unitProject.Name,
                    });

                   

                    // The buttons are enabled on the form's thread after the open event has been
                    // published.
                    this.Invoke(() =>
                    {
                        AddInfoToolButton.Enabled = true;
                        AddPackageToolButton.Enabled = true;
                        RefreshToolButton.Enabled = true;
                        AddFolderToolButton.Enabled = true;

                        // In read-only login the add buttons are disabled again and only Refresh
                        // stays enabled.
                        if (ClientLoginType.ReadOnly)
                        {
                            AddInfoToolButton.Enabled = false;
                            AddPackageToolButton.Enabled = false;
                            AddFolderToolButton.Enabled = false;
                        }
                    });

                    // Reached only when no cancellation occurred, so a cancelled open never
                    // reports 100.
                    progressReport(100, null);
                }, null, null, null, _log, 500);
        }

        // Writes the first line of the link content for linkId into each cell linked to linkId
        // that is still empty. Cells that already hold text are left as they are.
        private void SetCellDefaultContent(AxCell cell, string linkId)
        {
            var linkContent = GetLinkContent(linkId);
            // The content is split on each newline character separately. For example "A\r\nB"
            // gives "A", "" and "B", so "A" is written. Content that starts with a newline gives
            // an empty first line, and nothing is written.
            var contentFirstLine = linkContent?.Split(Environment.NewLine.ToCharArray())?.FirstOrDefault();
            if (!string.IsNullOrEmpty(contentFirstLine))
            {
                foreach (var position in cell.GetLinkPositions(linkId))
                {
                    if (string.IsNullOrEmpty(cell.GetCellString(position)))
                    {
                        cell.SetCellString(position, contentFirstLine);
                    }
                }
            }
        }
    }
}
