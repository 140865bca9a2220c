/*
 * Runs the export-summary flow of the unit project form and keeps per-link text that the export
 * dialog can read and change. Handle(ExportSummaryCommand) loads the division nodes and the
 * previously saved export nodes, gives the ExportSummaryDialog read and write access to the link
 * texts, and then loads it with both node sets. If the user confirms, it runs the Excel export
 * inside a progress dialog and opens the resulting file. Changes to link text go into the shared
 * _unitProjectLinkContents dictionary under _linkContentsLock and are saved in the background with
 * SaveLinkSettingsCommand.
 */
using log4net;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using BraroRiaV2.CellStyles;
using BraroRiaV2.Commons;
using BraroRiaV2.Components;
using BraroRiaV2.Constants;
using BraroRiaV2.Info;
using NYAppCommonV2.Commons;
using NYAppCommonV2.Components;
using NYAppCommonV2.ControlExtensions.Compontents;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Infos;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.Packages;
using GarroRa.Commands.Tables;
using GarroRa.Commands.UnitProjects;
using GarroRa.Controls.Common;
using GarroRa.Controls.Common.AddFormControl;
using GarroRa.Controls.Common.ProjectContentControl;
using GarroRa.Entities;
using GarroRa.Events;
using GarroRa.Events.ExportSettings;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Forms.UnitProjects.InfoSelectorDialog;
using GarroRa.Forms.UnitProjects.SelectDataDialog;
using GarroRa.Models;
using GarroRa.Queries.Commons;
using GarroRa.Queries.UnitProjects;
using GarroRa.Services.Common;
using GarroRa.Services.UnitProjects;
using MELTEZO.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Web.UI;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : System.Windows.Forms.Form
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
        // Guards _unitProjectLinkContents for both the UI-thread edits in SetLinkContent and the
        // background save, so a save never reads the dictionary while an entry is being added or
        // replaced.
        private readonly object _linkContentsLock = new object();

        // A null content removes the entry for linkId. Any other content is written only if it
        // differs from the current value, so setting "X" twice queues one save, not two.
        private void SetLinkContent(string linkId, string content)
        {
            if (content == null)
            {
                lock (_linkContentsLock)
                {
                    // Removal happens under the lock but queues no save itself; the removed key is
                    // simply absent from whatever the next queued save sends.
                    RemoveLinkContent(linkId);
                }

                return;
            }

            // Read outside the lock; the comparison below is plain string equality, so a change of
            // case or whitespace counts as different content and triggers a save.
            var currentContent = GetLinkContent(linkId);

            if (currentContent != content)
            {
                lock (_linkContentsLock)
                {
                    // Overwrites an existing key or adds a new one, so each linkId has at most one
                    // entry in the dictionary.
                    if (_unitProjectLinkContents.ContainsKey(linkId))
                    {
                        _unitProjectLinkContents[linkId] = content;
                    }
                    else
                    {
                        _unitProjectLinkContents.Add(linkId, content);
                    }
                }

                // The save runs on a thread-pool thread so the dialog stays responsive. The whole
                // dictionary is passed, not just the changed entry; saves and changes share a lock,
                // so each save reads the current contents and the last save stores the latest state.
                ThreadPool.QueueUserWorkItem(state
                    =>
                {
                    try
                    {
                        lock (_linkContentsLock)
                        {
                            _commandSender.Send(new SaveLinkSettingsCommand
                                                {
                                                    UnitProjectId = _unitProject.Id,
                                                    LinkAndSettings = _unitProjectLinkContents
                                                });
                        }
                    }
                    catch (Exception e)
                    {
                        // Save failures are only logged; the dialog and the in-memory dictionary
                        // keep the new value either way.
                        _log.Error(e);
                    }
                });
            }
        }

        #region 处理导出摘要 事件

        public void Handle(ExportSummaryCommand command)
        {
            // This list is handed to the dialog's constructor; the same query is sent again below
            // to build a separate list for mapping, so the two do not share list instances.
            var exportDivisionMbNodes = _commandSender.Send(new GetExportSummaryDivisionMbNodesCommand
                {
                    ProjectInfoId = _unitProject.Id
                })
                .ToList();

            // Declared as null first so the lambda body can call mappingFunc on ChildNodes
            // recursively. A root with two children and one grandchild yields four new nodes with
            // the same shape and the same field values.
            XFunc<List<ExportSummaryDialog.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;

            mappingFunc = source =>
            {
                var tmp = new List<ExportSummaryDialog.NodeModel>();

                foreach (var node in source)
                {
                    var newNode = new ExportSummaryDialog.NodeModel();
                    newNode.Checked = node.Checked;
                    newNode.Id = node.Id;
                    newNode.IsUser = node.IsUser;
                    newNode.NodeType = node.NodeType;
                    newNode.Title = node.Title;
                    newNode.BaoYanCellFileId = node.BaoYanCellFileId;
                    newNode.TableCellFileId = node.TableCellFileId;
                    newNode.YuanShiCellFileId = node.YuanShiCellFileId;
                    newNode.ChildNodes = mappingFunc(node.ChildNodes);

                    tmp.Add(newNode);
                }

                return tmp;
            };

            // Export nodes previously stored for this unit project, passed to LoadData alongside
            // the freshly built nodes.
            var oldExportNodes = _commandSender
                .Send(new GetExportSummaryNodesByUnitProjectCommand
                    {
                        UnitProjectId = _unitProject.Id
                    });

            var exportSummaryDialog = new ExportSummaryDialog(_commandSender, exportDivisionMbNodes);

            exportSummaryDialog.GetLinkContent = linkId =>
            {
                // Split on the individual characters of Environment.NewLine, so "A\r\nB" gives
                // "A", "", "B" and the dialog sees only "A". A missing link yields null through
                // the null-conditional calls.
                var tmp = GetLinkContent(linkId)?.Split(Environment.NewLine.ToCharArray())
                              ?.FirstOrDefault();
                return tmp;
            };

            // Edits made in the dialog flow back through SetLinkContent and are saved in the
            // background as they happen.
            exportSummaryDialog.SetLinkContent = SetLinkContent;

            // Converted to ExportDialog.NodeModel with ToNyList and then recursively copied into
            // ExportSummaryDialog.NodeModel trees before being loaded.
            var newExportNodes = mappingFunc(_commandSender
                    .Send(new GetExportSummaryDivisionMbNodesCommand
                        {
                            ProjectInfoId = _unitProject.Id
                        })
                    .ToList()
                    .ToNyList<ExportDialog.NodeModel>())
                .ToArray();

            // Both node sets must be loaded before ShowDialog, because the dialog's
            // NewExportNodes, OriginExportNodes and option flags read below come from the user's
            // choices in it.
            exportSummaryDialog.LoadData(oldExportNodes, newExportNodes);

            // Any result other than OK leaves without exporting anything.
            if (exportSummaryDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Wrapped in an action and invoked immediately below; the export work itself runs
            // inside the ProgressDialog's function.
            Action progressAction = () =>
            {
                var loading = new ProgressDialog(() =>
                {
                    // The command receives the current user, the tree's Hierarchies and every
                    // option flag chosen in the dialog, and returns the result entity the progress
                    // dialog exposes.
                    var resultEntity = _commandSender.Send(new ExportSummaryByExecelCommand
                    {
                        UnitProject = _unitProject,
                        CurrentUser = Globals.CurrentUser,
                        NewExportNodes = exportSummaryDialog.NewExportNodes,
                        OriginExportNodes = exportSummaryDialog.OriginExportNodes,
                        ProjectOutlinePathes = exportSummaryDialog.OutLinePathes,
                        Hierarchyes = _treeListView.Hierarchies,
                        IsExportNote = exportSummaryDialog.IsExportNote,
                        IsExportStandard = exportSummaryDialog.IsExportStandard,
                        IsCertificate = exportSummaryDialog.IsCertificate,
                        IsReportEstablishDate = exportSummaryDialog.IsReportEstablishDate
                    });

                    return resultEntity;
                });
                var r = loading.ShowDialog();
                // Any progress-dialog result other than Yes is reported as "nothing to export",
                // whatever the cause was.
                if (r != DialogResult.Yes)
                {
                    MessageBoxUtil.Show("导出摘要，没有数据需要导出！", MessageType.DialogType_Error);
                    return;
                }
                // On success, DataId is used as the path of the generated file. UseShellExecute
                // opens it with the application the OS associates with that file type.
                if (loading.Result.Type == ResultType.Success)
                {
                    var startInfo = new ProcessStartInfo();
                    startInfo.FileName = loading.ResultObject.DataId;
                    startInfo.UseShellExecute = true;
                    Process.Start(startInfo);
                }
                else
                {
                    // Reached only for non-success results, so the messages are shown as an error.
                    MessageBoxUtil.Show(loading.Result.Messages,
                        loading.Result.Type == ResultType.Success ? MessageType.DialogType_Info : MessageType.DialogType_Error);
                }
            };
            progressAction();
        }

        #endregion
    }
}
