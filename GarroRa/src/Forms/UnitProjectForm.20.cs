/*
 * Turns bus commands into actions on the open unit project for this form, choosing between the
 * info tree and the package tree by the current view mode. Several handlers marshal onto the UI
 * thread with Invoke before they touch controls or show modal dialogs. Print, import and export
 * first send SaveCellIfOpenCommand so edits in an open cell are saved before anything reads cell
 * data. Cell contents are wrapped in lazy delegates around RefreshBeforeOpenNode, so data is only
 * fetched when a dialog asks for it. Query handlers answer by writing Return* properties on the
 * command from the cached _infos and _infoPackages lists.
 */
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm;
using NY.Common.WinForm.UserControls;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Master;
using GarroRa.Commands.Links;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Forms.Common.ExportDialog;
using GarroRa.Forms.Common.PrintForm;
using GarroRa.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using NodeModel = GarroRa.Forms.Common.PrintForm.NodeModel;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm 
        : Form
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
        , ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>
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
        void ICommandHandler<ShowBuildCollectionCommand>.Handle(ShowBuildCollectionCommand command)
        {
            // While any adding task is still queued, this refuses to start another build and only
            // shows a notice, so two builds never overlap from this entry point.
            if (_addingTasks.Count > 0)
            {
                MessageBox.Show("有创建任务正在执行，请稍候再操作。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            TreeNode selecttedNode;
            UniteMbNodeModel mbNode = null;
            MyTreeView treeView;
            // In mb view the target comes from the selected info's mb node, or from
            // _currentMbNode2 when no info is selected. In that case selecttedNode is cleared so
            // Collection gets no node.
            if (_isMbViewMode)
            {
                selecttedNode = InfoTreeView.CurrentNode;
                treeView = InfoTreeView;
                if (selecttedNode != null && selecttedNode.Tag is InfoModel)
                {
                    var selectedInfo = (InfoModel)selecttedNode.Tag;
                    mbNode = _commandSender.SendAndGetResult((GetMbNodeInfoCommand m) => m.ReturnInfo,
                        new GetMbNodeInfoCommand
                        {
                            MbNodeId = selectedInfo.MbNodeId,
                            OfficialMb = selectedInfo.OfficialMb
                        });
                }
                else
                {
                    mbNode = _currentMbNode2;
                    selecttedNode = null;
                }
            }
            else
            {
                selecttedNode = PackageTreeView.CurrentNode;
                treeView = PackageTreeView;
                // In package view a selected info resolves its mb node as in mb view. With no info
                // selected, FastAddPackage runs and mbNode stays null, so the early return below
                // skips Collection.
                if (selecttedNode != null && selecttedNode.Tag is InfoModel)
                {
                    var selectedInfo = (InfoModel)selecttedNode.Tag;
                    mbNode = _commandSender.SendAndGetResult((GetMbNodeInfoCommand m) => m.ReturnInfo,
                        new GetMbNodeInfoCommand
                        {
                            MbNodeId = selectedInfo.MbNodeId,
                            OfficialMb = selectedInfo.OfficialMb
                        });
                }
                else
                {
                    FastAddPackage();
                }
            }
            // Stops here when the mb node lookup returned null or the package branch took the
            // fast-add path.
            if (mbNode == null) return;
            // The callback gets the node Collection produced. Tree and focus changes go through
            // Invoke because the callback may run off the UI thread. The used-count event is
            // published outside Invoke.
            Collection(selecttedNode, mbNode, (node2) =>
            {
                this.Invoke(() =>
                {
                    SetCurrentFormActive();
                    // When node2 is already current, the current node is cleared first, so the
                    // next SetCurrentNode call is not a same-node assignment.
                    if (treeView.CurrentNode == node2)
                    {
                        treeView.SetCurrentNode(null);
                    }
                    treeView.SetCurrentNode(node2);
                    if (!treeView.Focused)
                    {
                        treeView.Focus();
                    }
                });
                // The used-count event is only published in mb view, and it is keyed on
                // _currentMbNode2 rather than on the node just built.
                if (_isMbViewMode)
                {
                    _eventPublisher.Publish(new ChangeMbUsedCountEvent { Id = _currentMbNode2.Id, });
                }
            });
        }

        void ICommandHandler<ShowUnitProjectInfoEditCommand>.Handle(ShowUnitProjectInfoEditCommand command)
        {
            // Links are fetched inside Invoke, so the lookup and the modal dialog both run on the
            // UI thread. The dialog reads and writes link contents through the GetLinkContent and
            // SaveLinkContent callbacks.
            this.Invoke(() =>
            {
                var links = _commandSender.SendAndGetResult((GetLinksCommand m) => m.ReturnLinks, new GetLinksCommand());
                using (var frm = new Common.UnitProjectLinksSettingDialog(links, GetLinkContent, SaveLinkContent))
                {
                    frm.StartPosition = FormStartPosition.CenterParent;
                    frm.ShowDialog(this);
                }
            });
        }

        void ICommandHandler<TurnViewModeCommand>.Handle(TurnViewModeCommand command)
        {
            // Each flag is true only for its own mode, so a known mode sets exactly one of the
            // four. The flags are set before Invoke, so other handlers see the new mode even while
            // the UI update is pending.
            _isMbViewMode = command.Mode == TurnViewModeCommand.ViewMode.Mb;
            _isPackageMode = command.Mode == TurnViewModeCommand.ViewMode.Package;
            _isProjectMode = command.Mode == TurnViewModeCommand.ViewMode.CustomProject;
            _isWbsMode = command.Mode == TurnViewModeCommand.ViewMode.Wbs;

            this.Invoke(() =>
            {
                // Mb, custom project and wbs modes all show the info tree with its add-info and
                // add-folder buttons and reload info nodes. Only package mode switches to the
                // package tree. The final else also catches any mode value that matches none of
                // the flags.
                if (_isMbViewMode)
                {
                    InfoTreeView.Visible = true;
                    AddInfoToolButton.Visible = true;
                    AddFolderToolButton.Visible = true;

                    PackageTreeView.Visible = false;
                    AddPackageToolButton.Visible = false;

                    LoadInfoTreeNodes();
                }
                else if (_isPackageMode)
                {
                    InfoTreeView.Visible = false;
                    AddInfoToolButton.Visible = false;
                    AddFolderToolButton.Visible = false;

                    PackageTreeView.Visible = true;
                    AddPackageToolButton.Visible = true;

                    LoadPackageTreeNodes();
                }
                else if (_isProjectMode)
                {
                    InfoTreeView.Visible = true;
                    AddInfoToolButton.Visible = true;
                    AddFolderToolButton.Visible = true;
                    PackageTreeView.Visible = false;
                    AddPackageToolButton.Visible = false;

                    LoadInfoTreeNodes();
                }
                else
                {
                    InfoTreeView.Visible = true;
                    AddInfoToolButton.Visible = true;
                    AddFolderToolButton.Visible = true;
                    PackageTreeView.Visible = false;
                    AddPackageToolButton.Visible = false;

                    LoadInfoTreeNodes();
                }
            });

            // Runs after the tree reload, outside the Invoke block.
            ShowAddingProgressBar();
        }

        void ICommandHandler<GetInfoMbNodeIdsCommand>.Handle(GetInfoMbNodeIdsCommand command)
        {
            // Returns each distinct MbNodeId used by the loaded infos, or null when no infos are
            // loaded.
            command.ReturnMbNodeIds = _infos?.Mapping(m => m.MbNodeId).Distinct();
        }

        void ICommandHandler<GetInfoTablePackageIdsCommand>.Handle(GetInfoTablePackageIdsCommand command)
        {
            // Same pattern for the package list: distinct TablePackageIds, or null when
            // _infoPackages is null.
            command.ReturnTablePackageIds = _infoPackages?.Mapping(m => m.TablePackageId).Distinct();
        }

        void ICommandHandler<OpenUnitProjectCommand>.Handle(OpenUnitProjectCommand command)
        {
            OpenUnitProject(command.UnitProject, command.UnitProjectLinkContents);
        }

        void ICommandHandler<PrintCommand>.Handle(PrintCommand command)
        {
            // With no open project nothing happens. Project and wbs modes throw a BizException
            // instead of printing.
            if (_unitProject == null) return;
            if (_isProjectMode||_isWbsMode)
            {
                throw new BizException("工程模式暂不支持打印表格");
            }
            _commandSender.Send(new SaveCellIfOpenCommand()
            {
            });
            // Builds the tree handed to PrintTabForm. In mb view it covers top-level nodes plus
            // their direct children only, and deeper levels are not collected. Checked mirrors the
            // tree's multi-selection.
            var nodes = new List<NodeModel>();
            if (_isMbViewMode)
            {
                var selectedNodes = InfoTreeView.SelectedNodes;
                foreach (TreeNode node in InfoTreeView.Nodes)
                {
                    NodeModel nodeModel;
                    if (node.Tag is InfoModel)
                    {
                        var info = (InfoModel)node.Tag;
                        var mbNode = _commandSender.SendAndGetResult((GetMbNodeInfoCommand m) => m.ReturnInfo,
                            new GetMbNodeInfoCommand
                            {
                                MbNodeId = info.MbNodeId,
                                OfficialMb = info.OfficialMb
                            });
                        // An info whose mb node can't be resolved is left out together with its
                        // children, because continue skips the rest of this iteration.
                        if (mbNode == null) continue;
                        nodeModel = new NodeModel
                        {
                            Id = info.Id,
                            Title = info.Title,
                            Checked = selectedNodes.Contains(node),
                            NodeType = mbNode.NodeType,
                            Printed = info.Printed,
                            GetPrimaryCellDataFunc = () =>
                            {
                                return RefreshBeforeOpenNode(info, InfoCellFileType.Table);
                            },
                            GetBaoYanCellDataFunc = () =>
                            {
                                if (!info.BaoYanCellFileId.HasValue) return null;
                                return RefreshBeforeOpenNode(info, InfoCellFileType.BaoYan);
                            },
                            GetYuanShiCellDataFunc = () =>
                            {
                                if (!info.YuanShiCellFileId.HasValue) return null;
                                return RefreshBeforeOpenNode(info, InfoCellFileType.YuanShi);
                            }
                        };
                    }
                    else if (node.Tag is FolderModel)
                    {
                        nodeModel = new NodeModel
                        {
                            Title = node.Text,
                            Checked = selectedNodes.Contains(node),
                            NodeType = MbNodeType.Folder,
                        };
                    }
                    else
                    {
                        // Top-level tags other than InfoModel or FolderModel throw, so every node
                        // in the info tree must carry one of those two types.
                        throw new ArgumentOutOfRangeException("node.Tag type");
                    }
                    if (node.Nodes.Count > 0)
                    {
                        nodeModel.ChildNodes = new List<NodeModel>();
                        foreach (TreeNode childNode in node.Nodes)
                        {
                            // Child nodes whose tag isn't an InfoModel are silently skipped here,
                            // unlike the top level, which throws.
                            if (childNode.Tag is InfoModel)
                            {
                                var info = (InfoModel)childNode.Tag;
                                var mbNode = _commandSender.SendAndGetResult((GetMbNodeInfoCommand m) => m.ReturnInfo,
                                    new GetMbNodeInfoCommand
                                    {
                                        MbNodeId = info.MbNodeId,
                                        OfficialMb = info.OfficialMb
                                    });
                                if (mbNode == null) continue;
                                nodeModel.ChildNodes.Add(new NodeModel
                                {
                                    Id = info.Id,
                                    Title = info.Title,
                                    Checked = selectedNodes.Contains(childNode),
                                    NodeType = mbNode.NodeType,
                                    Printed = info.Printed,
                                    GetPrimaryCellDataFunc = () =>
                                    {
                                        return RefreshBeforeOpenNode(info, InfoCellFileType.Table);
                                    },
                                    GetBaoYanCellDataFunc = () =>
                                    {
                                        if (!info.BaoYanCellFileId.HasValue) return null;
                                        return RefreshBeforeOpenNode(info, InfoCellFileType.BaoYan);
                                    },
                                    GetYuanShiCellDataFunc = () =>
                                    {
                                        if (!info.YuanShiCellFileId.HasValue) return null;
                                        return RefreshBeforeOpenNode(info, InfoCellFileType.YuanShi);
                                    }
                                });
                            }
                        }
                    }
                    nodes.Add(nodeModel);
                }
            }
            else
            {
                // In package view each top-level node must carry an InfoPackageModel and becomes a
                // folder entry. Its children are cast straight to InfoModel. The folder entry's
                // Checked is never set, so only the children carry the selection.
                var selectedNodes = PackageTreeView.SelectedNodes;
                foreach (TreeNode nodePackage in PackageTreeView.Nodes)
                {
                    if (!(nodePackage.Tag is InfoPackageModel))
                    {
                        throw new ArgumentOutOfRangeException("nodePackage.Tag Type");
                    }
                    var nodeModel = new NodeModel
                    {
                        Title = nodePackage.Text,
                        NodeType = MbNodeType.Folder,
                        ChildNodes = new List<NodeModel>()
                    };
                    if (nodePackage.Nodes != null && nodePackage.Nodes.Count > 0)
                    {
                        foreach (TreeNode node in nodePackage.Nodes)
                        {
                            var info = (InfoModel)node.Tag;
                            var mbNode = _commandSender.SendAndGetResult((GetMbNodeInfoCommand m) => m.ReturnInfo,
                                new GetMbNodeInfoCommand
                                {
                                    MbNodeId = info.MbNodeId,
                                    OfficialMb = info.OfficialMb
                                });
                            // Children are titled as mb node title plus the info title in
                            // brackets, for example "Footing" and "A-1" give "Footing(A-1)".
                            if (mbNode == null) continue;
                            nodeModel.ChildNodes.Add(new NodeModel
                            {
                                Id = info.Id,
                                Title = mbNode?.Title + "(" + info.Title + ")",
                                NodeType = mbNode.NodeType,
                                Checked = selectedNodes.Contains(node),
                                Printed = info.Printed,
                                GetPrimaryCellDataFunc = () =>
                                {
                                    return RefreshBeforeOpenNode(info, InfoCellFileType.Table);
                                },
                                GetBaoYanCellDataFunc = () =>
                                {
                                    if (info.BaoYanCellFileId.HasValue)
                                    {
                                        return RefreshBeforeOpenNode(info, InfoCellFileType.BaoYan);
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                },
                                GetYuanShiCellDataFunc = () =>
                                {
                                    if (info.YuanShiCellFileId.HasValue)
                                    {
                                        return RefreshBeforeOpenNode(info, InfoCellFileType.YuanShi);
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                            });
                        }
                    }
                    nodes.Add(nodeModel);
                }
            }


            // The modal print form opens on the UI thread after the whole node list is built and
            // receives the current view mode.
            this.Invoke(() =>
            {
                using (var frm = new PrintTabForm(_commandSender, _eventPublisher, _isMbViewMode, nodes))
                {
                    frm.StartPosition = FormStartPosition.CenterParent;
                    frm.ShowDialog(this);
                }
            });
        }

        void ICommandHandler<ImportCommand>.Handle(ImportCommand command)
        {
            // Both import handlers do nothing without an open project. They save any open cell
            // before showing their modal dialog, passing the import id from the command.
            if (_unitProject == null) return;

            _commandSender.Send(new SaveCellIfOpenCommand());
            this.Invoke(() =>
            {
                using (var frm = new ImportTabForm(_commandSender, command.ImportID))
                {
                    frm.StartPosition = FormStartPosition.CenterParent;
                    frm.ShowDialog(this);
                }
            });
        }

        void ICommandHandler<ImportWbsCommand>.Handle(ImportWbsCommand command)
        {
            if (_unitProject == null) return;

            _commandSender.Send(new SaveCellIfOpenCommand());
            this.Invoke(() =>
            {
                using (var frm = new ImportWbsForm(_commandSender, command.ImportId))
                {
                    frm.StartPosition = FormStartPosition.CenterParent;
                    frm.ShowDialog(this);
                }
            });
        }

        void ICommandHandler<GetMbUsedCountCommand>.Handle(GetMbUsedCountCommand command)
        {
            // Counts infos whose MbNodeId equals the requested one. With no infos loaded,
            // ReturnCount is left unchanged.
            if (_infos != null)
            {
                command.ReturnCount = _infos.XFindAll(m => m.MbNodeId == command.MbNodeId).Count;
            }
        }

        void ICommandHandler<GetTablePackageUsedCountCommand>.Handle(GetTablePackageUsedCountCommand command)
        {
            if (_infoPackages != null)
            {
                // ReturnCount first becomes the number of info packages built from the requested
                // table package.
                var findeds = _infoPackages.XFindAll(m => m.TablePackageId == command.TablePackeageId);
                if (findeds != null)
                {
                    command.ReturnCount = findeds.Count;
                }
                // When an mb node id is also given, that count is replaced by the number of
                // package items whose info uses that mb node. For example, two matching packages
                // with items mapping to the node 2 and 1 times give 3.
                if (command.MbNodeId != null)
                {
                    command.ReturnCount = CollectionUtils.Sum(findeds, package =>
                    {
                        int count = 0;
                        foreach (var infoPackageItem in package.Items)
                        {
                            // An item whose InfoId matches no loaded info gives a null MbNodeId,
                            // so it isn't counted.
                            if (_infos.Find(m => m.Id == infoPackageItem.InfoId)?.MbNodeId == command.MbNodeId)
                            {
                                count += 1;
                            }
                        }
                        return count;
                    });

                }
            }
        }

        void ICommandHandler<ShowProjectSettingFormCommand>.Handle(ShowProjectSettingFormCommand command)
        {
            // The dialog is built and shown inside Invoke so it is created on the UI thread.
            this.Invoke(() => DoShowProjectSettingForm(command));
        }

        private void DoShowProjectSettingForm(ShowProjectSettingFormCommand command)
        {
            string tag;

            // The dialog takes two callbacks: one to read a link's display text and one to
            // validate and save the edited tag values. The last argument pair passes the current
            // information type and the caption used for switching it.
            var dialog = new ProjectSettingDialog(
            this._commandSender, this._eventPublisher, this._logFactory,
            "修改工程概况",
            linkId =>
            {
                var content = GetLinkContent(linkId);
                // 只取工程名称标签中第一行信息，双击标签弹出窗口主题定义为“修改工程概况”。
                // 如果标签内进行分行处理，数据带入后，所有行显示为双击标签弹出窗口主题。
                return content?.Split(Environment.NewLine.ToCharArray())?.FirstOrDefault();
            },
            (settingDialog, projectTagValues) =>
            {
                // 保存工程概况
                var projectName = projectTagValues.GetDictionaryValue("a100");
                // Saving stops with a message, leaving the dialog open, when the value under
                // "a100", read as the project name, is empty. The next check does the same for
                // "a101", read as the unit project name.
                if (string.IsNullOrEmpty(projectName))
                {
                    MessageBox.Show(settingDialog, "请填写工程名称！");
                    return;
                }
                var unitProjectName = projectTagValues.GetDictionaryValue("a101");
                if (string.IsNullOrEmpty(unitProjectName))
                {
                    MessageBox.Show(settingDialog, "请填写单位工程名称！");
                    return;
                }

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
                            // Only keys whose value differs, or which are new, are written into
                            // _unitProjectLinkContents. Equal values are left alone.
                            this._unitProjectLinkContents[item] = projectTagValues[item];
                        }
                    }
                    else
                    {
                        this._unitProjectLinkContents.Add(item, projectTagValues[item]);
                    }
                }
                // The save command runs on a thread pool thread, so the dialog isn't blocked while
                // it is sent. The close and refresh steps below don't wait for it to finish.
                ThreadPool.QueueUserWorkItem(m =>
                {
                    this.DoSaveProjectLinkContents();
                });

                // For a real project the user is offered a refresh. Confirming sends
                // RefreshAllTableCommand with the dialog's ReBuildRandom choice, and cancelling
                // skips it.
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


                // Setting DialogResult to OK is what makes the outer ShowDialog check below save
                // the information type.
                settingDialog.DialogResult = DialogResult.OK;
                settingDialog.Close();
            }, this._projectInformationType, "切换工程概况");
            dialog.StartPosition = FormStartPosition.CenterScreen;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // dialog.Tag is read as the chosen information type. It is persisted for
                // _projectId and cached in _projectInformationType, which the next opening passes
                // back to the dialog.
                tag = dialog.Tag.ToString();
                this._commandSender.Send(new SaveProjectInformationTypeCommand()
                {
                    ProjectId = this._projectId,
                    Type = tag
                });
                _projectInformationType = tag;
            }
        }

        /// <summary>
        /// 保存单位工程的工程概况（环节链接内容）
        /// </summary>
        private void DoSaveProjectLinkContents()
        {
            // Exceptions are logged and not rethrown because this runs on a thread pool thread,
            // where an unhandled exception would end the process.
            try
            {
                _commandSender.Send(new SaveLinkSettingsCommand()
                {
                    UnitProjectId = _unitProject.Id,
                    LinkAndSettings = _unitProjectLinkContents
                });
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        void ICommandHandler<CloseUnitProjectCommand>.Handle(CloseUnitProjectCommand command)
        {
            CloseUnitProjectIf();
        }

        void ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>.Handle(GarroRa.Commands.UnitProjects.RefreshDataCommand command)
        {
            // Reopens the project already held in _unitProject with the cached link contents,
            // reloading the form's data through the same path as opening.
            OpenUnitProject(_unitProject, _unitProjectLinkContents);
        }

        void ICommandHandler<ExportCommand>.Handle(ExportCommand command)
        {
            // Like printing, export is refused in project and wbs modes with a BizException.
            if (_isProjectMode||_isWbsMode)
            {
                throw new BizException("工程模式暂不支持导出组卷");
            }
            // The callback the export dialog uses to load cell bytes. It looks up the info by id
            // in _infos and fetches the requested cell type through RefreshBeforeOpenNode.
            XFunc<byte[], long, InfoCellFileType, long> func = (infoId, cellFileType, fileId) =>
            {
                var info = _infos.XFind(m => m.Id == infoId);
                return RefreshBeforeOpenNode(info, cellFileType);
            };
            var nodes = GetExportNodes();
            using (var frm = new ExportDialog(_commandSender, _eventPublisher, _logFactory, nodes, func))
            {
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.ShowDialog(this);
            }
        }
    }
}
