/*
 * Finds template-tree nodes whose items have records, guards against overlapping creation tasks,
 * shows creation progress, exports records to Excel, and builds the tree for the record selector.
 * Tree lookups go through _commandSender with GetChildMbsCommand, and an item counts as having a
 * table only when the in-memory _infos list holds a record with its MbNodeId. _addingTasks is
 * keyed by template-node or package Id; HasTask, HasSameTask and ShowAddingProgressBar all read
 * it. OutputExcel and ShowAddingProgressBar touch controls only through Invoke, so their callbacks
 * can run off the UI thread.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Diagnostics;
using AxCELL50LibU;
using Newtonsoft.Json;
using NY.Common;
using NY.Common.Logging;
using NY.Common.Extensions;
using NY.Cell;
using System;
using NY.Common.WinForm.UserControls;
using NY.Common.WinForm.Forms;
using NY.Common.Utils;
using System.Linq;
using GarroRa.Events;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Commands;
using GarroRa.Commands.Mbs;
using NY.Common.Bus;
using GarroRa.Models;
using GarroRa.Models.UnitProjects;
using Newtonsoft.Json.Linq;
using GarroRa.Commands.UnitProjects;
using NYAppCommon.Commands.CenterForms;
using System.Net.NetworkInformation;
using NYAppCommon.Events;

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
        /// <summary>
        /// 判断下一级是否有相关的件，有则返回真，无则返回假
        /// </summary>
        private bool IsExistJian(UniteMbNodeModel xiang, UniteMbNodeModel mbNode, List<long> mbs)
        {
            // Child nodes are requested by xiang.Id but with mbNode.OfficialMb, so the official
            // flag comes from the second argument. The loop stops at the first MbNodeType.Jian
            // child whose Id is in mbs. For example, children 5 and 7 (both Jian) with mbs {7}
            // give true on the second child. A null or empty child list gives false.
            bool isExist = false;
            var child = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(
                            new GetChildMbsCommand { MbNodeId = xiang.Id, OfficialMb = mbNode.OfficialMb },
                            m => m.ReturnChildNodes);
            if (child?.Count > 0)
            {
                foreach (var jian in child)
                {
                    if (jian.NodeType == MbNodeType.Jian && mbs.XAny(m => m == jian.Id))
                    {
                        isExist = true;
                        break;
                    }
                }
            }
            return isExist;
        }

        /// <summary>
        /// 获取包括表格的相，节点类型为部、纸
        /// </summary>
        private List<UniteMbNodeModel> GetWithTableXiangByBu(UniteMbNodeModel buNode)
        {
            List<UniteMbNodeModel> nodes = new List<UniteMbNodeModel>();
            // The first lookup is used only to decide whether buNode has MbNodeType.Zhi children.
            var childs = _commandSender.SendAndGetResult< List<UniteMbNodeModel>, GetChildMbsCommand>(
                            new GetChildMbsCommand { MbNodeId = buNode.Id, OfficialMb = buNode.OfficialMb },
                            m => m.ReturnChildNodes);
            var chilsZhi = childs?.XFindAll(m => m.NodeType == MbNodeType.Zhi);
            List<UniteMbNodeModel> list;
            // When at least one Zhi child exists, only the Xiang nodes under those Zhi nodes are
            // collected; Xiang nodes sitting directly under buNode are not checked in that case.
            if (chilsZhi?.Count > 0)
            {
                foreach (var node in chilsZhi)
                {
                    // A Zhi child with no qualifying Xiang nodes returns an empty list, which adds
                    // nothing.
                    list = GetWithTableXiangByZhi(node);
                    if (list?.Count > 0)
                    {
                        nodes.AddRange(list);
                    }
                }
            }
            else
            {
                // Without Zhi children, the same children are requested again and filtered to
                // MbNodeType.Xiang, so the children of buNode are looked up twice.
                var childsXiang = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(
                                new GetChildMbsCommand { MbNodeId = buNode.Id, OfficialMb = buNode.OfficialMb },
                                m => m.ReturnChildNodes)?.XFindAll(m => m.NodeType == MbNodeType.Xiang);
                foreach (var xiang in childsXiang)
                {
                    var isHasTable = false;
                    // Unlike the buNode lookup, each Xiang's own OfficialMb is passed here; a null
                    // reply becomes an empty list, so that Xiang is simply skipped.
                    var child = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(
                                    new GetChildMbsCommand { MbNodeId = xiang.Id, OfficialMb = xiang.OfficialMb },
                                    m => m.ReturnChildNodes)?.XFindAll(m => m.NodeType == MbNodeType.Jian) ?? new List<UniteMbNodeModel>();
                    foreach (var jian in child)
                    {
                        // A Jian has a table when any record in _infos points at its Id; if _infos
                        // is null, Find is never called, the comparison sees null and the Jian
                        // counts as empty.
                        if (_infos?.Find(m => m.MbNodeId == jian.Id) != null)
                        {
                            isHasTable = true;
                            break;
                        }
                    }
                    // A Xiang is added at most once, however many of its Jian children have
                    // records, because the inner loop breaks at the first hit.
                    if (isHasTable)
                    {
                        nodes.Add(xiang);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// 获取包括表格的相，节点类型为纸
        /// </summary>
        private List<UniteMbNodeModel> GetWithTableXiangByZhi(UniteMbNodeModel ziNode)
        {
            List<UniteMbNodeModel> nodes = new List<UniteMbNodeModel>();
            // Applies the same rule as the buNode branch without Zhi children: a Xiang is kept
            // only when at least one of its MbNodeType.Jian children has a record in _infos.
            var childsXiang = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(
                            new GetChildMbsCommand { MbNodeId = ziNode.Id, OfficialMb = ziNode.OfficialMb },
                            m => m.ReturnChildNodes)?.XFindAll(m => m.NodeType == MbNodeType.Xiang);
            foreach (var xiang in childsXiang)
            {
                var isHasTable = false;
                // A null reply for a Xiang's children becomes an empty list, so that Xiang adds
                // nothing.
                var child = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(
                                new GetChildMbsCommand { MbNodeId = xiang.Id, OfficialMb = xiang.OfficialMb },
                                m => m.ReturnChildNodes)?.XFindAll(m => m.NodeType == MbNodeType.Jian) ?? new List<UniteMbNodeModel>();
                foreach (var jian in child)
                {
                    if (_infos?.Find(m => m.MbNodeId == jian.Id) != null)
                    {
                        isHasTable = true;
                        break;
                    }
                }
                // Nodes come back in the order the child command returned them.
                if (isHasTable)
                {
                    nodes.Add(xiang);
                }
            }
            return nodes;
        }

        /// <summary>
        /// 判断是否正在创建中
        /// </summary>
        private bool HasTask()
        {
            // Any running creation task blocks the caller, whatever Id it belongs to; the message
            // is shown here, so callers only need to stop when true comes back.
            if (_addingTasks.Count > 0)
            {
                MessageBox.Show("有创建任务正在执行，请稍候再操作。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否有相同任务创建中
        /// </summary>
        private bool HasSameTask(long id)
        {
            // Only a task registered under the same Id blocks here; tasks for other nodes or
            // packages may keep running.
            if (_addingTasks.ContainsKey(id))
            {
                MessageBox.Show("有一个相同的任务正在执行，请稍候再操作。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 显示创建进度条
        /// </summary>
        private void ShowAddingProgressBar()
        {
            // The view mode decides which selection and tree belong together: template view pairs
            // _currentMbNode2 with InfoTreeView, the other mode pairs _currentTablePackage with
            // PackageTreeView.
            if (_isMbViewMode)
            {
                this.Invoke(() =>
                {
                    // The bar is hidden first, so it stays visible only when the current selection
                    // has a running task; selecting another node hides it on the next call.
                    AddingProgressBar.Visible = false;
                    if (_currentMbNode2 != null)
                    {
                        if (_addingTasks.ContainsKey(_currentMbNode2.Id))
                        {
                            var timer = _addingTasks[_currentMbNode2.Id];
                            // A task's TreeNode is added back as a root of the tree if it is no
                            // longer among the tree's root nodes.
                            if (!InfoTreeView.Nodes.Contains(timer.TreeNode))
                            {
                                InfoTreeView.Nodes.Add(timer.TreeNode);
                            }
                            // The bar value is the task's Current/Total ratio as computed by
                            // NumberUtils.GetPercentage, e.g. 30 of 120 items.
                            AddingProgressBar.Value = NumberUtils.GetPercentage(timer.Current, timer.Total);
                            AddingProgressBar.Visible = true;
                        }
                    }
                });
            }
            else
            {
                this.Invoke(() =>
                {
                    AddingProgressBar.Visible = false;
                    if (_currentTablePackage != null)
                    {
                        if (_addingTasks.ContainsKey(_currentTablePackage.Id))
                        {
                            var timer = _addingTasks[_currentTablePackage.Id];
                            if (!PackageTreeView.Nodes.Contains(timer.TreeNode))
                            {
                                PackageTreeView.Nodes.Add(timer.TreeNode);
                            }
                            AddingProgressBar.Value = NumberUtils.GetPercentage(timer.Current, timer.Total);
                            AddingProgressBar.Visible = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 导出Excel文件
        /// </summary>
        private void OutputExcel(List<TreeNode> nodes, Action<TreeNode> eachNodeBuildedCallback)
        {
            // Open cell content is saved before export, so the exported files read the stored
            // data.
            _commandSender.Send(new SaveCellIfOpenCommand());
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // If the folder dialog is cancelled, nothing is exported and the callback is never
            // called.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string outputFolderPath = dlg.SelectedPath;
                ProgressTaskForm.Start("正在导出Excel ...", true, (progressReport, checkCancel, f) =>
                {
                    // The first report carries -1 and no text, before any file is built; later
                    // reports carry a count-based percentage.
                    progressReport(-1, null);
                    // One cell control is reused for every node and released only after the loop
                    // ends.
                    AxCell axCell = CellUtils.GetCell();
                    int count = nodes.Count;
                    int finished = 0;
                    foreach (var node in nodes)
                    {
                        // Cancelling stops before the next node; files already written stay on
                        // disk, and the cell release and callback below still run.
                        if (checkCancel())
                        {
                            break;
                        }
                        string folderPath = string.Empty;
                        // Nodes with a parent go into a subfolder named after the parent's text;
                        // root nodes go straight into the chosen folder.
                        if (node.Parent != null)
                        {
                            folderPath = outputFolderPath + "\\" + node.Parent.Text;
                        }
                        else
                        {
                            folderPath = outputFolderPath;
                        }
                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                        // Each exported node's Tag must hold an InfoModel, or the cast throws.
                        InfoModel info = (InfoModel)node.Tag;
                        // The "（已打印）" marker is removed from the file name. For example, "B（已打印）"
                        // under parent "A" becomes A\B.xls; if that file exists, the loop tries
                        // B(1).xls, then B(2).xls, until a free name is found.
                        string tableName = node.Text.Replace("（已打印）", "");
                        string outputPath = folderPath + "\\" + tableName + ".xls";
                        int i = 1;
                        while (File.Exists(outputPath))
                        {
                            outputPath = string.Format("{0}\\{1}({2}).xls", folderPath, tableName, i);
                            i++;
                        }
                        // The table file always comes first, followed by the BaoYan and YuanShi
                        // files when their ids are set; all of them are merged into one cell
                        // before export.
                        List<byte[]> cellFileDatas = new List<byte[]>();
                        cellFileDatas.Add(GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId));
                        if (info.BaoYanCellFileId.HasValue)
                        {
                            cellFileDatas.Add(GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                        }
                        if (info.YuanShiCellFileId.HasValue)
                        {
                            cellFileDatas.Add(GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                        }
                        byte[] endCellFileData = CellUtils.MergeCell(cellFileDatas);
                        CellUtils.SetContent(axCell, endCellFileData);
                        CellUtils.ExportExcel(axCell, outputPath);
                        // Scrolling the tree to the exported node goes through Invoke, so the tree
                        // is updated on the UI thread.
                        this.Invoke(() =>
                        {
                            node.EnsureVisible();
                        });
                        finished++;
                        // With 3 nodes, the second report is GetPercentage(2, 3) with the text
                        // "2/3".
                        progressReport(NumberUtils.GetPercentage(finished, count),
                            string.Format("{0}/{1}", finished, count));
                    }
                    CellUtils.Release(axCell);
                    // The callback receives the last node in the list, even when cancelling
                    // stopped the loop earlier.
                    eachNodeBuildedCallback?.Invoke(nodes[nodes.Count - 1]);
                }, taskForm =>
                {
                    this.Invoke(() =>
                    {
                        // The completion step opens the output folder through Process.Start.
                        Process.Start(outputFolderPath);
                    });
                },
                null, null, _log, 500);
            }
        }

        /// <summary>
        /// 为选择文件所创建的目录树
        /// </summary>
        private InfoSelectorNodeModel FillMbTreeForInfoSelector(MbNodeModel mbNode,
            List<MbNodeModel> mbNodes)
        {
            // Each template node gets an Id of the form office_mb_node_{Id}, so it cannot clash
            // with the folder_ and info_ Ids made below.
            InfoSelectorNodeModel node = new InfoSelectorNodeModel
            {
                NodeId = string.Format("office_mb_node_{0}", mbNode.Id),
                Title = mbNode.Title,
                Childs = new List<InfoSelectorNodeModel>(),
                MbNode=mbNode,
            };
            // Child template nodes are found by ParentNodeId and ordered by SortNo, then by Id;
            // each one is built recursively before this node's own folders and records.
            var childs = mbNodes.FindAll(m => m.ParentNodeId == mbNode.Id)
                .OrderBy(m => m.SortNo, true, m => m.Id, true);
            foreach (var item in childs)
            {
                InfoSelectorNodeModel childNode = FillMbTreeForInfoSelector(item, mbNodes);
                node.Childs.Add(childNode);
            }
            // Only records marked OfficialMb that belong directly to this template node are shown
            // here; records of child nodes are picked up by the recursive calls.
            List<InfoModel> childInfos = _infos.FindAll(m => m.MbNodeId == mbNode.Id
                && m.OfficialMb == true);
            List<FolderModel> folders = _folders?.FindAll(m => m.MbNodeId == mbNode.Id
                && m.OfficialMb == true);
            // If _folders is null, the folder step is skipped and only records without a folder
            // are listed.
            if (folders != null)
            {
                foreach (var folder in folders.OrderBy(m => m.SortNo, true))
                {
                    // Folder nodes carry no NodeType and no Info; only record nodes get the
                    // template node's NodeType.
                    InfoSelectorNodeModel folderNode = node.Childs.AddReturn(new InfoSelectorNodeModel
                    {
                        NodeId = string.Format("folder_{0}", folder.Id),
                        Title = folder.Name,
                        Childs = new List<InfoSelectorNodeModel>()
                    });
                    // A record is placed under a folder only when its FolderId matches one of this
                    // node's official folders; a record whose FolderId matches none of them is not
                    // shown at all.
                    foreach (var infos in childInfos.FindAll(m => m.FolderId == folder.Id)
                        .OrderBy(m => m.SortNo, true))
                    {
                        folderNode.Childs.Add(new InfoSelectorNodeModel
                        {
                            NodeId = string.Format("info_{0}", infos.Id),
                            Title = infos.Title,
                            Info = infos,
                            InfoFolder = folder,
                            NodeType=mbNode.NodeType,
                        });
                    }
                }
            }
            // Records with no folder are appended last, so each node lists child template nodes
            // first, then folders, then loose records, each group ordered by SortNo.
            foreach (var item in childInfos.FindAll(m => m.FolderId == null)
                .OrderBy(m => m.SortNo, true))
            {
                node.Childs.Add(new InfoSelectorNodeModel
                {
                    NodeId = string.Format("info_{0}", item.Id),
                    Title = item.Title,
                    Info = item,
                    NodeType = mbNode.NodeType,
                });
            }
            // The returned node holds the whole subtree below mbNode.
            return node;
        }
    }
}
