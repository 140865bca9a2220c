/*
 * Handles edits made on the project form's tree nodes: renaming info, folder and package nodes,
 * copying a table node, deleting or removing package items, and renumbering tables. Each edit
 * persists through a command sent on _commandSender, then updates the model held in the node's Tag
 * and redraws node text inside this.Invoke. The bulk operations run their work inside
 * ProgressTaskForm.Start: they report -1 (indeterminate) first and 100 at the end, and they make
 * tree changes through Invoke. Renaming an info node and all the bulk operations send
 * CloseInfoCommand before touching stored data.
 */
using AxCELL50LibU;
using Newtonsoft.Json;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Commands.Common;
using NYAppCommon;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Utils;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.TablePackages;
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
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace GarroRa.Forms
{
    /// <summary>
    /// 工程窗口
    /// </summary>
    public partial class UnitProjectForm :
        Form,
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
        private void RenameInfoNode(TreeNode node,string newTitle)
        {
            // The node's Tag must be an InfoModel; any other Tag throws InvalidCastException here.
            InfoModel info = (InfoModel)node.Tag;
            // An unchanged title does nothing, so no command is sent, the open table is not closed
            // and the selection is not refreshed.
            if(newTitle != info.Title)
            {
                // The new title is persisted first, and only then copied into the in-memory model
                // and the node text.
                _commandSender.Send(new UpdateTitleCommand()
                {
                    Id = info.Id,
                    Title = newTitle,
                });
                info.Title = newTitle;
                this.Invoke(() =>
                {
                    // The node text depends on two flags: when signed, the display name of the
                    // state goes in brackets in front; when printed, "（已打印）" goes after. For
                    // example, signed with state S, title "T" and printed gives "[S] T（已打印）",
                    // while unsigned and unprinted gives just "T".
                    if (isSigned)
                    {
                        if (info.Printed)
                        {
                            node.Text = $"[{EnumUtils.GetDisplay(info.State)}] {info.Title}（已打印）";
                        }
                        else
                        {
                            node.Text = $"[{EnumUtils.GetDisplay(info.State)}] {info.Title}";
                        }
                    }
                    else
                    {
                        if (info.Printed)
                        {
                            node.Text = $"{info.Title}（已打印）";
                        }
                        else
                        {
                            node.Text = $"{info.Title}";
                        }
                    }
                    // Runs after the text is set, so it works on the final text including any
                    // prefix and suffix.
                    AdjustNodeText(node);
                });
                
                // The open table is closed before RefreshCellPartName runs for the renamed info.
                _commandSender.Send(new CloseInfoCommand()); 
                RefreshCellPartName(info);
                this.Invoke(() =>
                {
                    // If the renamed node is already current, it is set to null first, so
                    // selecting it again is a change from no node rather than a repeat of the same
                    // node. Focus is then given back to the tree if it had lost it.
                    if (InfoTreeView.CurrentNode == node)
                    {
                        InfoTreeView.SetCurrentNode(null);
                    }
                    InfoTreeView.SetCurrentNode(node);
                    if (!InfoTreeView.Focused)
                    {
                        InfoTreeView.Focus();
                    }
                });
            }
           
        }

        private void RenameFolderNode(TreeNode node, string newTitle)
        {
            // The Tag must be a FolderModel. Folder text is just the name, with no state prefix or
            // printed suffix.
            FolderModel folder = (FolderModel)node.Tag;
            // Nothing is sent when the name is unchanged.
            if (newTitle != folder.Name)
            {
                _commandSender.Send(new UpdateFolderNameCommand()
                {
                    Id = folder.Id,
                    Name = newTitle,
                });
                folder.Name = newTitle;
                this.Invoke(() =>
                {
                    node.Text = newTitle;
                });
            }
        }

        private void CopyNode(TreeNode node)
        {
            // A null node is ignored, so there is nothing to copy.
            if (node == null)
                return;
            InfoModel info = (InfoModel)node.Tag;
            // Looks up the template node behind this info. Whether it is an official template is
            // passed along, so the lookup uses the same source the info was built from.
            UniteMbNodeModel uniteMb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand() { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }, m => m.ReturnInfo);
            // A template that cannot be found cancels the copy silently.
            if (uniteMb == null)
            {
                return;
            }
            // Static tables are never copied. The method returns without any message.
            if (MbNodeUtils.IsStaticTable(uniteMb.NodeType))
            {
                return;
            }
            // Sent before ShowAddTable, so content in an open cell is saved before the copy reads
            // the table file.
            _commandSender.Send<SaveCellIfOpenCommand>(new SaveCellIfOpenCommand());
            // The file data is passed as a delegate, so GetFileData reads the source table only
            // when ShowAddTable invokes it, not at this call.
            ShowAddTable(()=>
            { 
                return GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId);
            },true,info.FolderId,info);

        }

        // Picks the node to select after lastNode, a table inside a package, is deleted. If it is
        // the package's only child, the package node is chosen. Otherwise the previous sibling is
        // chosen, or the next one when lastNode is first. For example, with siblings [a, b, c],
        // deleting a gives b and deleting c gives b. lastNode must have a Parent, and every
        // sibling's Tag must be an InfoModel.
        private TreeNode GetFocusNodeForTablePackage(TreeNode lastNode)
        {
            TreeNode node = null;
            var count = lastNode.Parent.Nodes.Count;
            if (count == 1)
            {
                return lastNode.Parent;
            }
            else
            {
                for (var i = 0; i < count; i++)
                {
                    node = lastNode.Parent.Nodes[i];
                    // Siblings are matched by InfoModel Id rather than by node reference.
                    if (((InfoModel)node.Tag).Id == ((InfoModel)lastNode.Tag).Id)
                    {
                        if(i > 0)
                        {
                            return lastNode.Parent.Nodes[i - 1];
                        }
                        else
                        {
                            // Because a single child already returned above, count is at least 2
                            // here, so the next sibling exists.
                            if(count >= 2)
                            {
                                return lastNode.Parent.Nodes[i + 1];
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
                // Reached only when no sibling carries lastNode's Id.
                return null;
            }
        }

        // Does the same as GetFocusNodeForTablePackage, but among the top-level package nodes of
        // PackageTreeView. It returns null when the deleted package is the only one, since there
        // is no parent to fall back on. Every top-level Tag must be an InfoPackageModel.
        private TreeNode GetInfoPackageFocusNode(TreeNode lastNode)
        {
            TreeNode node = null;
            var count = PackageTreeView.Nodes.Count;
            for (var i = 0; i < count; i++)
            {
                node = PackageTreeView.Nodes[i];
                if (((InfoPackageModel)node.Tag).Id == ((InfoPackageModel)lastNode.Tag).Id)
                {
                    if (i > 0)
                    {
                        return PackageTreeView.Nodes[i - 1];
                    }
                    else
                    {
                        if (count >= 2)
                        {
                            return PackageTreeView.Nodes[i + 1];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        private void DeletePackageNodes(List<TreeNode> nodes)
        {
            // Nothing is deleted unless the user confirms with OK.
            if (MessageBox.Show(this, "确定要删除选中项？", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                _commandSender.Send(new CloseInfoCommand());
                ProgressTaskForm.Start("删除", true,
                   (progressReport, checkCancel, c) =>
                   {
                       // Starts the progress display as indeterminate (-1). 100 is reported only
                       // after all nodes are processed.
                       progressReport(-1, string.Empty);
                       TreeNode lastNode = null;
                       TreeNode focusNode = null;
                       var index = 0;
                       foreach (TreeNode node in nodes)
                       {
                           lastNode = node;
                           index++;
                           if (node.Tag is InfoModel)
                           {
                               // The focus target is computed only for the last node in the list.
                               // It is computed before that node is deleted, while its parent and
                               // siblings can still be read.
                               if (index >= nodes.Count)
                               {
                                   focusNode = GetFocusNodeForTablePackage(lastNode);
                               }
                               var parentNode = node.Parent;
                               // A table node's parent must be a package node, whose Tag is the
                               // InfoPackageModel that lists the table.
                               var package = (InfoPackageModel)parentNode.Tag;
                               var info = (InfoModel)node.Tag;
                               DeleteInfoNode(node);
                               package.Items.RemoveAll(m => m.InfoId == info.Id);
                               // This runs only when the current table package has a database id.
                               // The package's remaining template node ids are then sent for
                               // comparison against it. If the package becomes empty, an empty
                               // list is sent.
                               if (_currentTablePackage.DBTablePackageId.HasValue)
                               {
                                   var mbNodeIds = new List<long>();
                                   foreach (var item in package.Items)
                                   {
                                       mbNodeIds.Add(item.MbNodeId);
                                   }
                                   _commandSender.Send(new CompareTablePackageCommand()
                                   {
                                       TBTablePackageId = _currentTablePackage.DBTablePackageId.Value,
                                       InfoPackageId = package.Id,
                                       MbNodeIds = mbNodeIds,
                                   });
                               }
                           }
                           else if (node.Tag is InfoPackageModel)
                           {
                               if (index >= nodes.Count)
                               {
                                   focusNode = GetInfoPackageFocusNode(lastNode);
                               }
                               // The children are copied to a list first, so the loop runs over a
                               // fixed set while DeleteInfoNode deletes each table before the
                               // package itself is deleted.
                               var childNodes = node.Nodes.Mapping<TreeNode>(m => (TreeNode)m);
                               foreach (var childNode in childNodes)
                               {
                                   DeleteInfoNode(childNode);
                               }
                               DeletePackageNode(node);
                           }
                       }
                       // The focus is set once, after every deletion, and only if a target was
                       // found. A null target leaves the selection as the tree leaves it.
                       if (focusNode != null)
                       {
                           this.Invoke(() =>
                           {
                               PackageTreeView.SetCurrentNode(focusNode);
                           });
                       }
                       progressReport(100, string.Empty);
                   },
                   (form) =>
                   {
                       // The completion callback publishes the used-count change for the current
                       // table package, so listeners can recount after the deletions.
                       _eventPublisher.Publish(new ChangeTablePackageUsedCountEvent()
                       {
                           Id = _currentTablePackage.Id,
                       });
                   },
                   null, null, _log, 500);
            }
        }

        private void RemovePackageItemNodes(List<TreeNode> nodes)
        {
            // Unlike deletion, nothing asks the user to confirm, and no focus target or used-count
            // event follows.
            _commandSender.Send(new CloseInfoCommand());
           
            ProgressTaskForm.Start("表格移出工序", true,
                    (progressReport, checkCancel, c) =>
                    {
                        progressReport(-1, string.Empty);
                        foreach (var node in nodes)
                        {
                            // Only table nodes are handled. Package nodes in the list are skipped,
                            // so whole packages are never removed here.
                            if (node.Tag is InfoModel)
                            {
                                var parentNode = node.Parent;
                                var package = (InfoPackageModel)parentNode.Tag;
                                var info = (InfoModel)node.Tag;
                                // The link between the table and the package is removed in storage
                                // first. The tree node is then removed on the UI thread.
                                RemovePackageItem(package.Id, info.Id);
                                this.Invoke(() =>
                                {
                                    node.Remove();
                                });

                            }
                        }
                        progressReport(100, string.Empty);
                    },
                    null,
                    null, null, _log, 500);

        }

        // Gives the tables consecutive serial numbers from startNumber in list order. For example,
        // with startNumber 5 and three nodes, they get 5, 6 and 7. The stored number, the number
        // filled into each cell file and the model's SerialNumber all change together.
        private void RenumberNodes(List<TreeNode> nodes, int startNumber)
        {
            _commandSender.Send(new CloseInfoCommand());
            ProgressTaskForm.Start("重新编号", true,
                   (progressReport, checkCancel, c) =>
                   {
                       progressReport(-1, null);
                       // One scratch cell is reused for every file of every table and released
                       // once after the loop.
                       var cell = CellUtils.GetCell(null);
                       var serialNumber = startNumber;
                       foreach (var node in nodes)
                       {
                           var info = (InfoModel)node.Tag;
                           _commandSender.Send(new UpdateInfoSerialNumberCommand()
                           {
                               UnitProjectId = _unitProject.Id,
                               InfoId = info.Id,
                               SerialNumber = serialNumber,
                           });
                           // For each file the cell content is loaded, the serial number is filled
                           // in and the content is saved back. The table file is always rewritten.
                           // The BaoYan and YuanShi files are rewritten only when their file ids
                           // are present.
                           CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId));
                           _commandSender.Send(new FillSerialNumberCommand()
                           {
                               Cell = cell,
                               SerialNumber = serialNumber,
                           });
                           SaveTableCell(info, CellUtils.GetContent(cell));
                           if (info.BaoYanCellFileId.HasValue)
                           {
                               CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                               _commandSender.Send(new FillSerialNumberCommand()
                               {
                                   Cell = cell,
                                   SerialNumber = serialNumber,
                               });
                               SaveBaoYanCell(info, CellUtils.GetContent(cell));
                           }
                           if (info.YuanShiCellFileId.HasValue)
                           {
                               CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                               _commandSender.Send(new FillSerialNumberCommand()
                               {
                                   Cell = cell,
                                   SerialNumber = serialNumber,
                               });
                               SaveYuanShiCell(info, CellUtils.GetContent(cell));
                           }
                           // The model is updated after the files are saved, so the re-selection
                           // below shows the new number.
                           info.SerialNumber = serialNumber;
                           this.Invoke(() =>
                           {
                               // The node is set to null first if it is already current, so
                               // selecting it again is a change from no node. This is done for
                               // every renumbered node, so the last one ends up selected.
                               if (InfoTreeView.CurrentNode == node)
                               {
                                   InfoTreeView.SetCurrentNode(null);
                               }
                               InfoTreeView.SetCurrentNode(node);
                               if (!InfoTreeView.Focused)
                               {
                                   InfoTreeView.Focus();
                               }
                           });
                           // The number goes up once per table.
                           serialNumber++;
                       }
                       CellUtils.Release(cell);
                       progressReport(100, null);
                   },
                   null,
                   null, null, _log, 500);
        }

        // Numbers by package rather than by table. Every table in a package gets the same serial
        // number, and the number goes up once per non-empty package. For example, with start 1,
        // package A with two tables gets 1 for both, an empty package B is skipped without using a
        // number, and package C gets 2.
        private void RenumberPackageNodes(List<TreeNode> packageNodes, int startNumber)
        {
            _commandSender.Send(new CloseInfoCommand());
            ProgressTaskForm.Start("重新编号", true,
                   (progressReport, checkCancel, c) =>
                   {
                       progressReport(-1, null);
                       // As in RenumberNodes, one scratch cell is reused for all files and
                       // released after the loop.
                       var cell = CellUtils.GetCell(null);
                       var serialNumber = startNumber;
                       foreach (var packageNode in packageNodes)
                       {
                           // Skipping empty packages before the increment at the end means they do
                           // not use up a number.
                           if (packageNode.Nodes.Count <= 0)
                           {
                               continue;
                           }
                           foreach (TreeNode infoNode in packageNode.Nodes)
                           {
                               var info = (InfoModel)infoNode.Tag;
                               _commandSender.Send(new UpdateInfoSerialNumberCommand()
                               {
                                   UnitProjectId = _unitProject.Id,
                                   InfoId = info.Id,
                                   SerialNumber = serialNumber,
                               });
                               // For each table file: load it into the cell, fill in the package's
                               // shared number, and save it back. The BaoYan and YuanShi files are
                               // handled only when their ids are present.
                               CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId));
                               _commandSender.Send(new FillSerialNumberCommand()
                               {
                                   Cell = cell,
                                   SerialNumber = serialNumber,
                               });
                               SaveTableCell(info, CellUtils.GetContent(cell));
                               if (info.BaoYanCellFileId.HasValue)
                               {
                                   CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                                   _commandSender.Send(new FillSerialNumberCommand()
                                   {
                                       Cell = cell,
                                       SerialNumber = serialNumber,
                                   });
                                   SaveBaoYanCell(info, CellUtils.GetContent(cell));
                               }
                               if (info.YuanShiCellFileId.HasValue)
                               {
                                   CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                                   _commandSender.Send(new FillSerialNumberCommand()
                                   {
                                       Cell = cell,
                                       SerialNumber = serialNumber,
                                   });
                                   SaveYuanShiCell(info, CellUtils.GetContent(cell));
                               }
                               info.SerialNumber = serialNumber;
                               this.Invoke(() =>
                               {
                                   // The selection is refreshed in PackageTreeView, not
                                   // InfoTreeView, with the same reset to null when the node is
                                   // already current.
                                   if (PackageTreeView.CurrentNode == infoNode)
                                   {
                                       PackageTreeView.SetCurrentNode(null);
                                   }
                                   PackageTreeView.SetCurrentNode(infoNode);
                                   if (!PackageTreeView.Focused)
                                   {
                                       PackageTreeView.Focus();
                                   }
                               });
                           }
                           // The number goes up after all of this package's tables are done, not
                           // after each table.
                           serialNumber++;
                       }
                       CellUtils.Release(cell);
                       progressReport(100, null);
                   },
                   null,
                   null, null, _log, 500);
        }

        private void RenamePackageNode(TreeNode node, string newName)
        {
            InfoPackageModel package = (InfoPackageModel)node.Tag;
            // Nothing happens when the name is unchanged, so the child tables keep their titles.
            if (newName != package.Name)
            {
                _commandSender.Send(new UpdatePackageNameCommand()
                {
                    Id = package.Id,
                    Name = newName,
                });
                package.Name = newName;
                this.Invoke(() =>
                {
                    node.Text = newName;
                });
                // Every table in the package is retitled to the package name, both in storage and
                // in its model, so table titles follow their package.
                foreach (TreeNode infoNode in node.Nodes)
                {
                    InfoModel info = (InfoModel)infoNode.Tag;

                    _commandSender.Send(new UpdateTitleCommand()
                    {
                        Id = info.Id,
                        Title = newName,
                    });
                    info.Title = newName;
                    // The template lookup gives the title used for the table node's text. If the
                    // lookup returns null, null is passed on in its place.
                    var mb = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand() { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }, m => m.ReturnInfo);
                    this.Invoke(() =>
                    {
                        ChangePackageViewModelInfoNodeText(infoNode, info, mb?.Title);
                    });
                    // Runs for each retitled table. Unlike RenameInfoNode, no CloseInfoCommand is
                    // sent first.
                    RefreshCellPartName(info);
                }
            }
        }
    }
}
