/*
 * Answers bus commands that read the template state loaded into this form, and opens the modal
 * template manager windows. The official nodes (_nodes), self-built nodes (_selfNodes), BaoYanDan
 * nodes, open templates and _tempNodes buffer are shared with the form's other members. Query
 * handlers write into the command's Return properties instead of returning values. The manager and
 * type-selection paths clear the self-built or BaoYanDan lists and their tree roots, then rebuild
 * them in a progress task. Each progress task's complete callback goes back through Invoke to
 * expand a tree root.
 */
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.Exceptions;

namespace GarroRa.Forms
{
    public partial class MbForm : Form,
        ICommandHandler<GetMbNodeCellDataCommand>,
        ICommandHandler<ShowMbSelectCommand>,
        ICommandHandler<GetMbInfoCommand>,
        ICommandHandler<GetMbNodeInfoCommand>,
        ICommandHandler<GetOfficialMbNodeCommand>,
        ICommandHandler<GetFbfxNameCommand>,
        ICommandHandler<GetFbfxPathCommand>,
        ICommandHandler<GetChildMbsCommand>,
        ICommandHandler<GetMbCellDataCommand>,
        ICommandHandler<GetOpendMbsCommand>,
        ICommandHandler<GetOpenedMbNodesCommand>,
        ICommandHandler<GetOpenedSelfMbNodesCommand>,
        IEventHandler<ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        ICommandHandler<Commands.Mbs.RefreshDataCommand>,
        ICommandHandler<ReloadSelfMbCommand>,
        ICommandHandler<GetMbHasTableCommand>,
        ICommandHandler<ShowSelectMbManagerTypeFormCommand>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>,
        ICommandHandler<ShowMbNodeByIdCommand>,
        ICommandHandler<GetMbIdsCommand>,
        ICommandHandler<ClearMbNodeInfoBufferCommand>,
        ICommandHandler<SearchMbCommand>,
        ICommandHandler<GetUserProvinceInfoForBYDCommand>,
        ICommandHandler<StartAddingMbCommand>
    {
        /// <summary>
        /// Resolves a name from the official or self-built node list, chosen by OfficialMb. Jian
        /// and Xiang nodes both resolve through a Xiang node, and Zhi nodes use their own helper.
        /// ReturnName stays untouched if the id is not found, if a Jian node's parent is missing,
        /// or for any other node type.
        /// </summary>
        void ICommandHandler<GetFbfxNameCommand>.Handle(GetFbfxNameCommand command)
        {
            if (command.OfficialMb)
            {
                var mbNode = _nodes?.XFind(m => m.Id == command.MbNodeId);
                if (mbNode != null)
                {
                    // A Jian node is named through its parent, so with Jian 12 under Xiang 7 the
                    // result is the same as asking for node 7.
                    if (mbNode.NodeType == MbNodeType.Jian)
                    {
                        var parentNode = _nodes?.XFind(m => m.Id == mbNode.ParentNodeId);
                        if (parentNode != null)
                        {
                            command.ReturnName = GetFbfxNameByXiang(parentNode);
                        }
                    }
                    else if (mbNode.NodeType == MbNodeType.Xiang)
                    {
                        command.ReturnName = GetFbfxNameByXiang(mbNode);
                    }
                    else if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        command.ReturnName = GetFbfxNameByZhi(mbNode);
                    }
                }
            }
            else
            {
                // Same node-type dispatch as the official branch, but both lookups use _selfNodes
                // and the SelfMb helpers, so a self-built node's parent must also be self-built.
                var mbNode = _selfNodes?.XFind(m => m.Id == command.MbNodeId);
                if (mbNode != null)
                {
                    if (mbNode.NodeType == MbNodeType.Jian)
                    {
                        var parentNode = _selfNodes?.XFind(m => m.Id == mbNode.ParentNodeId);
                        if (parentNode != null)
                        {
                            command.ReturnName = GetSelfMbFbfxNameByXiang(parentNode);
                        }
                    }
                    else if (mbNode.NodeType == MbNodeType.Xiang)
                    {
                        command.ReturnName = GetSelfMbFbfxNameByXiang(mbNode);
                    }
                    else if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        command.ReturnName = GetSelfMbFbfxNameByZhi(mbNode);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the name handler step for step but calls the path helpers. The result also goes
        /// into ReturnName, so callers read the path from that property.
        /// </summary>
        void ICommandHandler<GetFbfxPathCommand>.Handle(GetFbfxPathCommand command)
        {
            if (command.OfficialMb)
            {
                var mbNode = _nodes?.XFind(m => m.Id == command.MbNodeId);
                if (mbNode != null)
                {
                    if (mbNode.NodeType == MbNodeType.Jian)
                    {
                        var parentNode = _nodes?.XFind(m => m.Id == mbNode.ParentNodeId);
                        if (parentNode != null)
                        {
                            command.ReturnName = GetFbfxPathByXiang(parentNode);
                        }
                    }
                    else if (mbNode.NodeType == MbNodeType.Xiang)
                    {
                        command.ReturnName = GetFbfxPathByXiang(mbNode);
                    }
                    else if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        command.ReturnName = GetFbfxPathByZhi(mbNode);
                    }
                }
            }
            else
            {
                var mbNode = _selfNodes?.XFind(m => m.Id == command.MbNodeId);
                if (mbNode != null)
                {
                    if (mbNode.NodeType == MbNodeType.Jian)
                    {
                        var parentNode = _selfNodes?.XFind(m => m.Id == mbNode.ParentNodeId);
                        if (parentNode != null)
                        {
                            command.ReturnName = GetSelfMbFbfxPathByXiang(parentNode);
                        }
                    }
                    else if (mbNode.NodeType == MbNodeType.Xiang)
                    {
                        command.ReturnName = GetSelfMbFbfxPathByXiang(mbNode);
                    }
                    else if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        command.ReturnName = GetSelfMbFbfxPathByZhi(mbNode);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the direct children (ParentNodeId equals MbNodeId) and converts them to
        /// UniteMbNodeModel, so official and self-built children come back in one shape.
        /// </summary>
        void ICommandHandler<GetChildMbsCommand>.Handle(GetChildMbsCommand command)
        {
            if (command.OfficialMb)
            {
                var mbNode = _nodes?.XFind(m => m.Id == command.MbNodeId);
                // Only the official branch demands that the parent node exists. An unknown
                // official id raises a BizException, whose message is meant for the user, instead
                // of returning an empty list.
                if (mbNode == null)
                {
                    throw new BizException("模板模式没有选择对应的官方模板，无法继续操作!");
                }
                command.ReturnChildNodes = _nodes?.XFindAll(m => m.ParentNodeId == command.MbNodeId)
                                                  ?.Mapping(m => UniteMbNodeModel.FromOfficialMbNode(m));
            }
            else
            {
                // The self-built branch does no existence check, so an unknown id gives an empty
                // list, and a null _selfNodes gives null.
                command.ReturnChildNodes = _selfNodes?.XFindAll(m => m.ParentNodeId == command.MbNodeId)
                                                      ?.Mapping(m => UniteMbNodeModel.FromSelfMbNode(m));
            }
        }

        void ICommandHandler<GetMbCellDataCommand>.Handle(GetMbCellDataCommand command)
        {
            // Delegates to GetCellData, passing the cell-info id through unchanged.
            command.ReturnCellData = GetCellData(command.CellInfoId);
        }

        /// <summary>
        /// These three handlers hand out the form's own list references, not copies, so callers see
        /// later changes and can change the form's state.
        /// </summary>
        void ICommandHandler<GetOpendMbsCommand>.Handle(GetOpendMbsCommand command)
        {
            command.ReturnMbs = _mbs;
        }

        void ICommandHandler<GetOpenedMbNodesCommand>.Handle(GetOpenedMbNodesCommand command)
        {
            command.ReturnNodes = _nodes;
        }

        void ICommandHandler<GetOpenedSelfMbNodesCommand>.Handle(GetOpenedSelfMbNodesCommand command)
        {
            command.ReturnNodes = _selfNodes;
        }

        /// <summary>
        /// Opens the manager window for the chosen type and then rebuilds the data that manager
        /// edits. An enum value not covered here does nothing.
        /// </summary>
        private void ShowUserTableManager(Manager managerType)
        {
            switch (managerType)
            {
                case Manager.UserTableMbManager:
                    // The manager window is sent first, so the clear and reload below follow it
                    // and pick up what the user changed there.
                    _commandSender.Send(new Commands.Mbs.UserTableMbs.ShowUserTableMbManagerFormCommand());
                    // The list and tree are emptied before the reload so that reloaded nodes are
                    // not added next to the old ones.
                    _selfNodes = new List<SelfMbNodeModel>();
                    _selfRootTreeNode.Nodes.Clear();
                    ProgressTaskForm.Start("重新加载自建模板表格", false,
                   handle: (progressReport, checkCancel, f) =>
                   {
                       // A -1 report is sent before ReloadSelfMb supplies any count. The per-item
                       // callback then shows a percentage and a text such as "3/12".
                       progressReport(-1, "");
                       ReloadSelfMb(checkCancel,
                           (current, total) =>
                           {
                               progressReport(current.GetPercentage(total), $"{current}/{total}");
                           });
                       // If the user cancelled, the closing 100 report is skipped, so a cancelled
                       // run does not look finished.
                       if (checkCancel()) { }
                       else progressReport(100, "");
                   },
                   complete: f => { this.Invoke(() => { if (!_officeRootTreeNode.IsExpanded) { _officeRootTreeNode.Expand(); } }); },
                   log: _log);
                    break;
                // Same sequence as the user-table case, applied to the BaoYanDan list, tree root
                // and reload routine.
                case Manager.BaoYanDanMbManager:
                    _commandSender.Send(new Commands.Mbs.BaoYanDanMbs.ShowBaoYanDanMbManagerFormCommand());
                    _baoYanDanNodes = new List<BaoYanDanModel>();
                    _baoYanDanMbRootTreeNode.Nodes.Clear();
                    ProgressTaskForm.Start("重新加载自建模板报验单", false,
                   handle: (progressReport, checkCancel, f) =>
                   {
                       progressReport(-1, "");
                       ReloadBaoYanDanMb(checkCancel,
                           (current, total) =>
                           {
                               progressReport(current.GetPercentage(total), $"{current}/{total}");
                           });
                       if (checkCancel()) { }
                       else progressReport(100, "");
                   },
                   complete: f => { this.Invoke(() => { if (!_officeRootTreeNode.IsExpanded) { _officeRootTreeNode.Expand(); } }); },
                   log: _log);
                    break;
                // The original-record manager is only shown. No tree here is cleared or reloaded
                // for it.
                case Manager.OriginalRecordMbManager:
                    _commandSender.Send(new Commands.Mbs.OriginalRecordMbs.ShowOriginalRecordMbManagerFormCommand());
                    break;
            }
        }

        /// <summary>
        /// The manager windows are modal over this form; the callers reload the trees they changed
        /// once the window is closed.
        /// </summary>
        private void ShowManagerForm(Func<Form> createManagerForm)
        {
            // Invoke runs the dialog on the form's thread whichever thread the bus handler runs
            // on. With this form as owner, CenterParent centres the dialog over it.
            this.Invoke(() =>
            {
                // ShowDialog blocks until the window closes, and the using block then disposes it,
                // so each request builds a new window from the factory.
                using (var managerForm = createManagerForm())
                {
                    managerForm.StartPosition = FormStartPosition.CenterParent;
                    managerForm.ShowDialog(this);
                }
            });
        }

        /// <summary>
        /// This handler and the user-table one below open the same SelfMbManagerForm.
        /// </summary>
        void ICommandHandler<ShowSelfMbManageFormCommand>.Handle(ShowSelfMbManageFormCommand command)
        {
            ShowManagerForm(() => new SelfMbManagerForm(_commandSender, _eventPublisher, _logFactory));
        }

        void ICommandHandler<Commands.Mbs.UserTableMbs.ShowUserTableMbManagerFormCommand>.Handle(Commands.Mbs.UserTableMbs.ShowUserTableMbManagerFormCommand command)
        {
            ShowManagerForm(() => new SelfMbManagerForm(_commandSender, _eventPublisher, _logFactory));
        }

        void ICommandHandler<Commands.Mbs.BaoYanDanMbs.ShowBaoYanDanMbManagerFormCommand>.Handle(Commands.Mbs.BaoYanDanMbs.ShowBaoYanDanMbManagerFormCommand command)
        {
            ShowManagerForm(() => new BaoYanDanMbManagerForm(_commandSender, _eventPublisher, _logFactory));
        }

        void ICommandHandler<Commands.Mbs.OriginalRecordMbs.ShowOriginalRecordMbManagerFormCommand>.Handle(Commands.Mbs.OriginalRecordMbs.ShowOriginalRecordMbManagerFormCommand command)
        {
            ShowManagerForm(() => new OriginalRecordMbManagerForm(_commandSender, _eventPublisher, _logFactory));
        }

        /// <summary>
        /// Shows the manager-type picker, then reloads both the self-built and the BaoYanDan
        /// templates whatever was chosen in the dialog.
        /// </summary>
        void ICommandHandler<ShowSelectMbManagerTypeFormCommand>.Handle(ShowSelectMbManagerTypeFormCommand command)
        {
            this.Invoke(() =>
            {
                using (var form = new SelectMbManagerTypeDialog(_commandSender, _eventPublisher, _logFactory))
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowDialog(this);
                    // The reset runs only after ShowDialog returns, so changes made through the
                    // picker are kept. Both lists and both tree roots are emptied before a single
                    // reload task fills them again.
                    _selfNodes = new List<SelfMbNodeModel>();
                    _selfRootTreeNode.Nodes.Clear();
                    _baoYanDanNodes = new List<BaoYanDanModel>();
                    _baoYanDanMbRootTreeNode.Nodes.Clear();
                    ProgressTaskForm.Start("重新加载模板",
                                                 false,
                                                 handle: (progressReport, checkCancel, f) =>
                                                 {
                                                     progressReport(-1, "");
                                                     ReloadSelfMb(checkCancel,
                                                         (current, total) =>
                                                         {
                                                             progressReport(current.GetPercentage(total), $"{current}/{total}");
                                                         });
                                                     // The second reload reports through the same bar, so
                                                     // the percentage starts again from the BaoYanDan
                                                     // counts after the self-built pass ends. It also
                                                     // runs after a cancel, because checkCancel is only
                                                     // tested at the end.
                                                     ReloadBaoYanDanMb(checkCancel,
                                                         (current, total) =>
                                                         {
                                                             progressReport(current.GetPercentage(total), $"{current}/{total}");
                                                         });
                                                     if (checkCancel()) { }
                                                     else progressReport(100, "");
                                                 },
                                                 complete: f => { this.Invoke(() => { if (!_officeRootTreeNode.IsExpanded) { _officeRootTreeNode.Expand(); } }); },
                                                 log: _log);
                }
            });
        }

        /// <summary>
        /// Builds the ids of nodes that appear in the unit data (from GetInfoMbNodeIdsCommand)
        /// together with all of their ancestors. The result has no duplicates.
        /// </summary>
        void ICommandHandler<GetMbIdsCommand>.Handle(GetMbIdsCommand command)
        {
            var nodeIds = new List<long>();
            // The used ids come from another handler on the bus. If it leaves the result null, the
            // Contains?. == true tests below fail and the result is empty.
            var useMbNodeIds = _commandSender.SendAndGetResult<List<long>, GetInfoMbNodeIdsCommand>(new GetInfoMbNodeIdsCommand(), m => m.ReturnMbNodeIds);
            // Official and self-built nodes are matched against the same id list, so a used id can
            // add nodes from both lists.
            var useMbNodeInfos = _nodes.FindAll(m => useMbNodeIds?.Contains(m.Id) == true);
            var selfMbNodeInfos = _selfNodes.FindAll(m => useMbNodeIds?.Contains(m.Id) == true);
            foreach (var node in useMbNodeInfos)
            {
                // The Contains check removes duplicates while keeping first-seen order. A node's
                // own id goes in before its parents' ids, and parents shared by several used nodes
                // are added once.
                if (!nodeIds.Contains(node.Id))
                {
                    nodeIds.Add(node.Id);
                }
                // The Count > 0 test skips a null parent list as well as an empty one.
                var parentNodes = GetParentNodes(node);
                if (parentNodes?.Count > 0)
                {
                    foreach (var pNode in parentNodes)
                    {
                        if (!nodeIds.Contains(pNode.Id))
                        {
                            nodeIds.Add(pNode.Id);
                        }
                    }
                }
            }
            // Self-built nodes get the same treatment, but their ancestors come from
            // GetSelfNodeParentNodes, and their ids are appended after all official ids.
            foreach (var node in selfMbNodeInfos)
            {
                if (!nodeIds.Contains(node.Id))
                {
                    nodeIds.Add(node.Id);
                }
                var parentNodes = GetSelfNodeParentNodes(node);
                if (parentNodes?.Count > 0)
                {
                    foreach (var pNode in parentNodes)
                    {
                        if (!nodeIds.Contains(pNode.Id))
                        {
                            nodeIds.Add(pNode.Id);
                        }
                    }
                }
            }
            command.ReturnNodes = nodeIds;
        }

        /// <summary>
        /// Empties the per-node info buffer so later lookups do not reuse stale entries.
        /// </summary>
        void ICommandHandler<ClearMbNodeInfoBufferCommand>.Handle(ClearMbNodeInfoBufferCommand command)
        {
            _tempNodes.Clear();
        }

        /// <summary>
        /// A data refresh empties the buffer, then reloads every template through ReloadMbs.
        /// </summary>
        void ICommandHandler<Commands.Mbs.RefreshDataCommand>.Handle(Commands.Mbs.RefreshDataCommand command)
        {
            // The clear goes through the bus rather than calling _tempNodes.Clear() directly, so
            // every registered handler of that command runs. It is sent before ReloadMbs so the
            // reload does not use buffered entries.
            _commandSender.Send(new ClearMbNodeInfoBufferCommand());
            ReloadMbs(null);
        }

        /// <summary>
        /// Reloads the self-built templates in the two-bar progress window. The first bar stays at
        /// 100 and the second shows the count.
        /// </summary>
        void ICommandHandler<ReloadSelfMbCommand>.Handle(ReloadSelfMbCommand command)
        {
            DoubleProgressTaskForm.Start("重新加载自建模板", false,
                                         handle: (progressReport, checkCancel, f) =>
                                         {
                                             // Unlike the other reload paths, this one does not
                                             // empty _selfNodes or the self-built tree root first,
                                             // and it sends the final 100 report even after a
                                             // cancel.
                                             progressReport(100, -1, "加载自建模板");
                                             ReloadSelfMb(checkCancel,
                                                          (current, total) =>
                                                          {
                                                              progressReport(100, current.GetPercentage(total), $"加载自建模板 {current}/{total}");
                                                          });
                                             progressReport(100, 100, "");
                                         },
                                         complete: f => { this.Invoke(() => { _selfRootTreeNode.Expand(); }); },
                                         log: _log);
        }
    }
}
