/*
 * Handles the summary-export, pass-rate statistics, info lookup, QR-content and node-list commands
 * of the unit project form. Most handlers take the tree returned by GetExportNodes or
 * GetImportNodes and copy it recursively into the node model of the form that asked. Along the way
 * they attach delegates that load cell data only when the receiving form calls them. The
 * summary-export and print paths keep the source ids, while the four import paths give each copy a
 * fresh random id and link children to it through ParentId. Apart from the summary export, which
 * opens a modal dialog, each handler replies by setting result properties on the command it
 * receives.
 */
using GarroRa.Commands.UnitProjects;
using GarroRa.Commands.AppSettings;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using ExportDialog = GarroRa.Forms.Common.ExportDialog;
using GarroRa.Models;
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;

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
        void ICommandHandler<ExportSummaryCommand>.Handle(ExportSummaryCommand command)
        {
            // The summary export only works in the plain unit-project view. In project or WBS mode
            // it stops at once with a BizException, before any nodes are gathered or a dialog is
            // shown.
            if (_isProjectMode || _isWbsMode)
            {
                throw new BizException("工程模式暂不支持导出台账");
            }

            // The delegate is declared as null first and assigned afterwards so that the lambda
            // body can call mappingFunc recursively. The result list type comes first in XFunc and
            // the source list type second.
            XFunc<List<ExportSummaryDialog.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<ExportSummaryDialog.NodeModel> result = new List<ExportSummaryDialog.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    // Each copy keeps the source node's id, check state, type, title and all three
                    // cell file ids, so the summary dialog can locate the stored files itself.
                    ExportSummaryDialog.NodeModel summaryNode = new ExportSummaryDialog.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id = exportNode.Id,
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title,
                        TableCellFileId = exportNode.TableCellFileId,
                        BaoYanCellFileId = exportNode.BaoYanCellFileId,
                        YuanShiCellFileId = exportNode.YuanShiCellFileId
                    };
                    // Recursion descends one level per call and stops at nodes whose ChildNodes
                    // list is empty. ChildNodes must therefore be a list, possibly empty, on every
                    // node.
                    summaryNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(summaryNode);
                }
                return result;
            };
            List<ExportDialog.NodeModel> exportNodes = GetExportNodes();
            // The dialog gets GetFileData and GetHStatisticsVStatistics as callbacks instead of
            // precomputed data, so files are read and statistics taken only for the nodes it
            // actually processes. The using block disposes the dialog once the modal ShowDialog
            // returns.
            using (ExportSummaryDialog dlg = new ExportSummaryDialog(_commandSender, _eventPublisher, _logFactory, mappingFunc(exportNodes), GetFileData, GetHStatisticsVStatistics))
            {
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// 台账统计：表格各检查项目的合格率（横向），以及平均合格率（纵向汇总）。
        /// 没有合格率位置的表格返回空列表和 null。
        /// </summary>
        private XTuple<List<string>, string> GetHStatisticsVStatistics(AxCell cell)
        {
            // Pass-rate cells are first looked up by the "合格率位置[0]" variable-name prefix. The
            // second prefix is tried whenever the first lookup yields null or an empty list, which
            // is what !(positions?.Count > 0) covers.
            var positions = CellUtils.GetCellPositionsByCellVarNamePrefix(cell, "合格率位置[0]");
            if (!(positions?.Count > 0))
            {
                positions = CellUtils.GetCellPositionsByCellVarNamePrefix(cell, "0&合格率[");
            }
            var passRates = new List<string>();
            if (positions != null)
            {
                foreach (var position in positions)
                {
                    // Texts are trimmed and blank cells are skipped, so the list can be shorter
                    // than the number of positions. For example, cells "95%", " " and "100%" give
                    // ["95%", "100%"].
                    var text = CellUtils.GetCellString(cell, position)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        passRates.Add(text);
                    }
                }
            }
            // The average cell is found by exact variable name rather than by prefix, with the
            // second name used only when the first lookup returns null.
            var averagePosition = CellUtils.GetCellPositionByCellVar(cell, "平均合格率位置[0]") ?? CellUtils.GetCellPositionByCellVar(cell, "平均合格率[]");
            var average = averagePosition == null ? null : CellUtils.GetCellString(cell, averagePosition)?.Trim();
            // A blank or missing average becomes null, not an empty string, so callers can test
            // the second item for null alone.
            return new XTuple<List<string>, string>(passRates, string.IsNullOrEmpty(average) ? null : average);
        }

        void ICommandHandler<GetInfoModelCommand>.Handle(GetInfoModelCommand command)
        {
            // The info is resolved by id from the form's _infos list, and the result is handed
            // back through ReturnInfo.
            command.ReturnInfo = _infos.XFind(m => m.Id == command.InfoId);
        }

        void ICommandHandler<GetQrCodeContentCommand>.Handle(GetQrCodeContentCommand command)
        {
            // The current settings are fetched through the command bus on every call, so the print
            // and PDF QR flags always reflect the latest saved values.
            GetSettingsCommand.Setting setting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting,
                GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);
            // Without an explicit InfoId, the current node of whichever tree matches the view mode
            // is used. In mb view that is InfoTreeView, otherwise PackageTreeView. If there is no
            // current node, or its Tag is not an InfoModel, ReturnContent is left unassigned.
            if (command.InfoId == null)
            {
                if (_isMbViewMode)
                {
                    TreeNode node = InfoTreeView.CurrentNode;
                    if (node != null)
                    {
                        if (node.Tag is InfoModel)
                        {
                            InfoModel info = node.Tag as InfoModel;
                            if (command.IsPrintModal)
                            {
                                // Content has the form projectId|unitProjectId|infoId, for example
                                // "12|34|56". Printing is governed by AutoAddQrCodeToPrint and PDF
                                // output by AutoAddQrCodeToPdf, and a disabled flag yields null.
                                command.ReturnContent = setting.AutoAddQrCodeToPrint ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                            }
                            else
                            {
                                command.ReturnContent = setting.AutoAddQrCodeToPdf ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                            }
                        }
                    }
                }
                else
                {
                    TreeNode node = PackageTreeView.CurrentNode;
                    if (node != null)
                    {
                        if (node.Tag is InfoModel)
                        {
                            InfoModel info = node.Tag as InfoModel;
                            if (command.IsPrintModal)
                            {
                                command.ReturnContent = setting.AutoAddQrCodeToPrint ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                            }
                            else
                            {
                                command.ReturnContent = setting.AutoAddQrCodeToPdf ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                            }
                        }
                    }
                }
            }
            else
            {
                // When InfoId is given, the info is looked up in _infos instead of being read from
                // the tree selection, and the same print/PDF flag choice then applies.
                InfoModel info = _infos.XFind(m => m.Id == command.InfoId.Value);
                if (command.IsPrintModal)
                {
                    command.ReturnContent = setting.AutoAddQrCodeToPrint ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                }
                else
                {
                    command.ReturnContent = setting.AutoAddQrCodeToPdf ? $"{_projectId}|{_unitProject.Id}|{info.Id}" : null;
                }
            }
        }

        void ICommandHandler<GetPrintNodesCommand>.Handle(GetPrintNodesCommand command)
        {
            // Print nodes keep the source ids. Only non-folder user nodes receive cell-data
            // delegates; folders and non-user nodes are copied without them.
            XFunc<List<PrintForm2.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<PrintForm2.NodeModel> result = new List<PrintForm2.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    PrintForm2.NodeModel printNode = new PrintForm2.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id = exportNode.Id,
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title
                    };
                    if (exportNode.NodeType != MbNodeType.Folder && exportNode.IsUser)
                    {
                        // The info is found once, at mapping time, and captured by the three
                        // closures below, so each later call reuses that lookup.
                        InfoModel info = _infos.XFind(m => m.Id == exportNode.Id);
                        // The delegates defer RefreshBeforeOpenNode until the print form asks for
                        // a node's cells. They return null when the info is not found. The BaoYan
                        // and YuanShi variants also return null when the node has no file of that
                        // kind, while the primary table is not checked for a file id.
                        printNode.GetPrimaryCellDataFunc = () =>
                        {
                            if (info == null)
                            {
                                return null;
                            }
                            return RefreshBeforeOpenNode(info,
                                InfoCellFileType.Table);
                        };
                        printNode.GetBaoYanCellDataFunc = () =>
                        {
                            if (info == null)
                            {
                                return null;
                            }

                            if (exportNode.BaoYanCellFileId == null)
                            {
                                return null;
                            }
                            return RefreshBeforeOpenNode(info,
                                InfoCellFileType.BaoYan);
                        };
                        printNode.GetYuanShiCellDataFunc = () =>
                        {
                            if (info == null)
                            {
                                return null;
                            }

                            if (exportNode.YuanShiCellFileId == null)
                            {
                                return null;
                            }
                            return RefreshBeforeOpenNode(info,
                                InfoCellFileType.YuanShi);
                        };
                    }
                    printNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(printNode);
                }
                return result;
            };
            List<ExportDialog.NodeModel> exportNodes = GetExportNodes();
            // The mapped tree is handed back through ReturnNodes, and no cell data has been loaded
            // at this point.
            command.ReturnNodes = mappingFunc(exportNodes);
        }

        void ICommandHandler<GetImportNodesCommand>.Handle(GetImportNodesCommand command)
        {
            // The import-process tree comes from GetImportNodes(false), while the template and
            // WBS-mb trees further down use GetImportNodes(true).
            XFunc<List<ImportProcessForm.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<ImportProcessForm.NodeModel> result = new List<ImportProcessForm.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    // Each copy gets a new id made from the first eight bytes of a new Guid read
                    // as a long, so ids differ on every call. The delegates still use
                    // exportNode.Id, which is the source info id.
                    ImportProcessForm.NodeModel printNode = new ImportProcessForm.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id =BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0),
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title,
                        TableCellFileId = exportNode.TableCellFileId,
                        BaoYanCellFileId = exportNode.BaoYanCellFileId,
                        YuanShiCellFileId = exportNode.YuanShiCellFileId,
                        ChildNodes = NY.Common.Utils.JsonUtils.DeserializeObject<List<ImportProcessForm.NodeModel>>(NY.Common.Utils.JsonUtils.SerializeObject(exportNode.ChildNodes)),
                    };
                    printNode.Checked = exportNode.Checked;
                    if (exportNode.NodeType != MbNodeType.Folder && exportNode.IsUser)
                    {
                        // Unlike the print path, these delegates read stored file data through
                        // GetFileData by info id, file type and cell file id, without calling
                        // RefreshBeforeOpenNode.
                        printNode.GetPrimaryCellDataFunc = () => GetFileData(exportNode.Id,
                           InfoCellFileType.Table, exportNode.TableCellFileId);
                        printNode.GetBaoYanCellDataFunc = () =>
                            exportNode.BaoYanCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.BaoYan,
                                    exportNode.BaoYanCellFileId.Value);
                        printNode.GetYuanShiCellDataFunc = () =>
                            exportNode.YuanShiCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.YuanShi,
                                    exportNode.YuanShiCellFileId.Value);
                    }
                    // The recursive call assigns ChildNodes after its own level has run the folder
                    // and ParentId pass below. By the time this returns, the whole subtree is
                    // linked.
                    printNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(printNode);
                }
                // Any node that has children is forced to the Folder type, and each direct child
                // gets ParentId set to the new random id. Top-level nodes get no ParentId from
                // this pass.
                foreach (ImportProcessForm.NodeModel printNode in result)
                {
                    if (printNode.ChildNodes.Count > 0)
                    {
                        printNode.NodeType = MbNodeType.Folder;
                        foreach (ImportProcessForm.NodeModel childNode in printNode.ChildNodes)
                        {
                            childNode.ParentId = printNode.Id;
                        }
                    }
                }
                return result;
            };
            List<ExportDialog.NodeModel> exportNodes = GetImportNodes(false);
            command.ReturnNodes = mappingFunc(exportNodes);
        }

        void ICommandHandler<GetImportTemplateNodesCommand>.Handle(GetImportTemplateNodesCommand command)
        {
            XFunc<List<ImportTemplateForm.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<ImportTemplateForm.NodeModel> result = new List<ImportTemplateForm.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    // Template nodes follow the same scheme as import-process nodes. Each copy
                    // gets a fresh random id, and the source id survives only inside the delegate
                    // closures.
                    ImportTemplateForm.NodeModel printNode = new ImportTemplateForm.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0),
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title,
                        TableCellFileId = exportNode.TableCellFileId,
                        BaoYanCellFileId = exportNode.BaoYanCellFileId,
                        YuanShiCellFileId = exportNode.YuanShiCellFileId,
                        ChildNodes = NY.Common.Utils.JsonUtils.DeserializeObject<List<ImportTemplateForm.NodeModel>>(NY.Common.Utils.JsonUtils.SerializeObject(exportNode.ChildNodes)),
                    };
                    if (exportNode.NodeType != MbNodeType.Folder && exportNode.IsUser)
                    {
                        // The delegates capture the source node, so GetFileData later receives the
                        // original info id and cell file ids, not the random id.
                        printNode.GetPrimaryCellDataFunc = () => GetFileData(exportNode.Id,
                           InfoCellFileType.Table, exportNode.TableCellFileId);
                        printNode.GetBaoYanCellDataFunc = () =>
                            exportNode.BaoYanCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.BaoYan,
                                    exportNode.BaoYanCellFileId.Value);
                        printNode.GetYuanShiCellDataFunc = () =>
                            exportNode.YuanShiCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.YuanShi,
                                    exportNode.YuanShiCellFileId.Value);
                    }
                    printNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(printNode);
                }
                // This folder pass again runs at every recursion level, so every parent-child pair
                // in the tree ends up linked by the generated ids.
                foreach (ImportTemplateForm.NodeModel printNode in result)
                {
                    if (printNode.ChildNodes.Count > 0)
                    {
                        printNode.NodeType = MbNodeType.Folder;
                        foreach (ImportTemplateForm.NodeModel childNode in printNode.ChildNodes)
                        {
                            childNode.ParentId = printNode.Id;
                        }
                    }
                }
                return result;
            };
            List<ExportDialog.NodeModel> exportNodes = GetImportNodes(true);
            command.ReturnNodes = mappingFunc(exportNodes);
        }

        void ICommandHandler<GetImportWbsMbNodesCommand>.Handle(GetImportWbsMbNodesCommand command)
        {
            XFunc<List<ImportWbsMbForm.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<ImportWbsMbForm.NodeModel> result = new List<ImportWbsMbForm.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    // WBS mb nodes carry the source info id in InfoId next to the random Id.
                    // Consumers can then still tie a copied node back to its info after the ids
                    // have been replaced.
                    ImportWbsMbForm.NodeModel printNode = new ImportWbsMbForm.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0),
                        InfoId = exportNode.Id,
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title,
                        TableCellFileId = exportNode.TableCellFileId,
                        BaoYanCellFileId = exportNode.BaoYanCellFileId,
                        YuanShiCellFileId = exportNode.YuanShiCellFileId,
                        ChildNodes = NY.Common.Utils.JsonUtils.DeserializeObject<List<ImportWbsMbForm.NodeModel>>(NY.Common.Utils.JsonUtils.SerializeObject(exportNode.ChildNodes)),
                    };
                    if (exportNode.NodeType != MbNodeType.Folder && exportNode.IsUser)
                    {
                        // As in the other import paths, a BaoYan or YuanShi delegate returns null
                        // without reading anything when the node has no file id of that kind.
                        printNode.GetPrimaryCellDataFunc = () => GetFileData(exportNode.Id,
                           InfoCellFileType.Table, exportNode.TableCellFileId);
                        printNode.GetBaoYanCellDataFunc = () =>
                            exportNode.BaoYanCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.BaoYan,
                                    exportNode.BaoYanCellFileId.Value);
                        printNode.GetYuanShiCellDataFunc = () =>
                            exportNode.YuanShiCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.YuanShi,
                                    exportNode.YuanShiCellFileId.Value);
                    }
                    printNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(printNode);
                }
                // Nodes with children become folders and their children point back to them by the
                // generated id, matching the other import trees.
                foreach (ImportWbsMbForm.NodeModel printNode in result)
                {
                    if (printNode.ChildNodes.Count > 0)
                    {
                        printNode.NodeType = MbNodeType.Folder;
                        foreach (ImportWbsMbForm.NodeModel childNode in printNode.ChildNodes)
                        {
                            childNode.ParentId = printNode.Id;
                        }
                    }
                }
                return result;
            };
            // This handler reads the same GetImportNodes(true) tree as the template handler.
            List<ExportDialog.NodeModel> exportNodes = GetImportNodes(true);
            command.ReturnNodes = mappingFunc(exportNodes); ;
        }

        void ICommandHandler<GetImportWbsPackageNodesCommand>.Handle(GetImportWbsPackageNodesCommand command)
        {
            XFunc<List<ImportWbsPackageForm.NodeModel>, List<ExportDialog.NodeModel>> mappingFunc = null;
            mappingFunc = source =>
            {
                List<ImportWbsPackageForm.NodeModel> result = new List<ImportWbsPackageForm.NodeModel>();
                foreach (ExportDialog.NodeModel exportNode in source)
                {
                    // WBS package nodes also keep the source info id in InfoId. They are built
                    // from GetImportNodes(false), the same source tree as the import-process
                    // nodes.
                    ImportWbsPackageForm.NodeModel printNode = new ImportWbsPackageForm.NodeModel
                    {
                        Checked = exportNode.Checked,
                        Id = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0),
                        InfoId = exportNode.Id,
                        IsUser = exportNode.IsUser,
                        NodeType = exportNode.NodeType,
                        Title = exportNode.Title,
                        TableCellFileId = exportNode.TableCellFileId,
                        BaoYanCellFileId = exportNode.BaoYanCellFileId,
                        YuanShiCellFileId = exportNode.YuanShiCellFileId,
                        ChildNodes = NY.Common.Utils.JsonUtils.DeserializeObject<List<ImportWbsPackageForm.NodeModel>>(NY.Common.Utils.JsonUtils.SerializeObject(exportNode.ChildNodes)),
                    };
                    printNode.Checked = exportNode.Checked;
                    if (exportNode.NodeType != MbNodeType.Folder && exportNode.IsUser)
                    {
                        // File data is read lazily by source info id, so a form that never calls
                        // these delegates never loads the cell files.
                        printNode.GetPrimaryCellDataFunc = () => GetFileData(exportNode.Id,
                           InfoCellFileType.Table, exportNode.TableCellFileId);
                        printNode.GetBaoYanCellDataFunc = () =>
                            exportNode.BaoYanCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.BaoYan,
                                    exportNode.BaoYanCellFileId.Value);
                        printNode.GetYuanShiCellDataFunc = () =>
                            exportNode.YuanShiCellFileId == null
                                ? null
                                : GetFileData(exportNode.Id, InfoCellFileType.YuanShi,
                                    exportNode.YuanShiCellFileId.Value);
                    }
                    printNode.ChildNodes = mappingFunc(exportNode.ChildNodes);
                    result.Add(printNode);
                }
                // The same folder marking and ParentId linking as in the other import paths is
                // applied at each level of the tree.
                foreach (ImportWbsPackageForm.NodeModel printNode in result)
                {
                    if (printNode.ChildNodes.Count > 0)
                    {
                        printNode.NodeType = MbNodeType.Folder;
                        foreach (ImportWbsPackageForm.NodeModel childNode in printNode.ChildNodes)
                        {
                            childNode.ParentId = printNode.Id;
                        }
                    }
                }
                return result;
            };
            List<ExportDialog.NodeModel> exportNodes = GetImportNodes(false);
            // The finished tree is returned through ReturnNodes, with random ids, InfoId links and
            // lazy cell-data delegates in place.
            command.ReturnNodes = mappingFunc(exportNodes); ;
        }
    }
}
