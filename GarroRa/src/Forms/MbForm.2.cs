/*
 * Builds the template tree views: it picks the official and self-built nodes that are in use,
 * together with their ancestors, and fills the has-table tree, or reloads every root under a
 * progress dialog. It also turns template, node and inspection-request models into TreeNodes that
 * carry kind-prefixed names, image keys and the model as Tag. The children of each node are bound
 * depth-first, and a shared counter throttles the progress callbacks, whose false result stops the
 * binding. The field _fillType is shared state that must be set before any node is mapped, because
 * it decides whether titles show usage counts. Cell data is read from a local store or downloaded
 * and cached when missing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Utils;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.WinForm.Forms;
using GarroRa.Commands.Mbs;
using GarroRa.Events.Mbs;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using GarroRa.Commands.Apis.Mb;
using GarroRa.Commands.UnitProjects;
using GarroRa.Commands.MbCells;
using System.Net;
using GarroRa.Events.Mains;

namespace GarroRa.Forms
{
    public partial class MbForm : Form, ICommandHandler<GetMbNodeCellDataCommand>, ICommandHandler<ShowMbSelectCommand>, ICommandHandler<ShowSelectMbManagerTypeFormCommand>
        , ICommandHandler<GetMbNodeInfoCommand>, ICommandHandler<GetOfficialMbNodeCommand>, ICommandHandler<GetFbfxNameCommand>, ICommandHandler<GetFbfxPathCommand>, ICommandHandler<GetChildMbsCommand>, ICommandHandler<GetMbCellDataCommand>
        , ICommandHandler<GetOpendMbsCommand>, ICommandHandler<GetOpenedMbNodesCommand>, ICommandHandler<GetOpenedSelfMbNodesCommand>, ICommandHandler<GetMbIdsCommand>
        , ICommandHandler<ClearMbNodeInfoBufferCommand>, ICommandHandler<Commands.Mbs.RefreshDataCommand>, ICommandHandler<ReloadSelfMbCommand>, ICommandHandler<GetMbHasTableCommand>, ICommandHandler<GetMbInfoCommand>, ICommandHandler<GetUserProvinceInfoForBYDCommand> 
        , ICommandHandler<ShowMbNodeByIdCommand>, ICommandHandler<SearchMbCommand>, ICommandHandler<StartAddingMbCommand>
        , IEventHandler<ChangeMbUsedCountEvent>, IEventHandler<RefreshDataEvent>, IEventHandler<OpenUnitProjectEvent>, IEventHandler<OpenSearchFormEvent>
    {
        #region 打开所有模板
        /// <summary>
        /// Builds a tree holding only templates that are in use, plus every ancestor of each one,
        /// so each used node can still be reached from a root. May run off the UI thread, so every
        /// change to MBForHasTableTreeView goes through Invoke.
        /// </summary>
        private void ReloadHasTableMbs(XFunc<bool> checkCancel, XAction<int, int, string> progressReport = null)
        {
            // Ids of the template nodes currently in use. Every later filter in this method is
            // keyed on this list.
            List<long> useMbNodeIds = _commandSender.SendAndGetResult<List<long>, GetInfoMbNodeIdsCommand>(new GetInfoMbNodeIdsCommand(), m => m.ReturnMbNodeIds);
            List<MbNodeModel> nodes = new List<MbNodeModel>();
            // Only official nodes whose own id is in use are taken here. Their ancestors are added
            // next, because BindMbTreeView only reaches nodes through a chain of parents present
            // in the list.
            var officialHasTableNodes = _nodes.FindAll(m => useMbNodeIds.Contains(m.Id));
            foreach (var officialHasTableNode in officialHasTableNodes)
            {
                // The Contains checks keep each node in the list once, even when several used
                // nodes share an ancestor.
                if (!nodes.Contains(officialHasTableNode))
                {
                    nodes.Add(officialHasTableNode);
                }
                // Ancestors from GetParentNodes go into the same list, so every used node stays
                // reachable from a template root. A null or empty result adds nothing.
                var parentNodes = GetParentNodes(officialHasTableNode);
                if (parentNodes?.Count > 0)
                {
                    foreach (var parentNode in parentNodes)
                    {
                        if (!nodes.Contains(parentNode))
                        {
                            nodes.Add(parentNode);
                        }
                    }
                }
            }

            // Template ids owning any collected node. For example, nodes from templates 7, 7 and 9
            // give {7, 9}.
            var mbIds = nodes.Mapping(m => m.MbId).Distinct();
            List<MbModel> mbInfos = new List<MbModel>();
            // Keeps the templates from _mbs whose id is in that set, in _mbs order. Templates with
            // no used node are left out of this tree.
            foreach (var mb in _mbs)
            {
                if (mbIds.Contains(mb.MbId))
                {
                    mbInfos.Add(mb);
                }
            }
            List<SelfMbNodeModel> selfNodes = new List<SelfMbNodeModel>();
            // The same collection as for official nodes, repeated for self-built nodes with their
            // own ancestor lookup.
            var selfHasTableNodes = _selfNodes.FindAll(m => useMbNodeIds.Contains(m.Id));
            foreach (var selfNode in selfHasTableNodes)
            {
                if (!selfNodes.Contains(selfNode))
                {
                    selfNodes.Add(selfNode);
                }
                var parentNodes = GetSelfNodeParentNodes(selfNode);
                if (parentNodes?.Count > 0)
                {
                    foreach (var parentNode in parentNodes)
                    {
                        if (!selfNodes.Contains(parentNode))
                        {
                            selfNodes.Add(parentNode);
                        }
                    }
                }
            }

            //treeview赋值
            this.Invoke(() =>
            {
                // The three roots are added in this order, so the official root always sits above
                // the self-built and inspection-request roots. They are the has-table roots; the
                // main tree keeps its own.
                MBForHasTableTreeView.Nodes.Clear();
                _officeHasTableRootTreeNode = CreateOfficialNode();
                MBForHasTableTreeView.Nodes.Add(_officeHasTableRootTreeNode);

                _selfHasTableRootTreeNode = CreateSelfRootNode();
                MBForHasTableTreeView.Nodes.Add(_selfHasTableRootTreeNode);
                MBForHasTableTreeView.Nodes.Add(CreateBaoYanDanMbRootNode());

                // Set on the UI thread before any node is mapped, so the Mapping methods append
                // usage counts to titles in this tree.
                _fillType = FillType.HadTable;
            });

            // One type node per province and profession pair. Its display text joins the two
            // display names.
            foreach (var provinceGroup in mbInfos.Grouping(m => m.Province))
            {
                foreach (var professionGroup in provinceGroup.Value.Grouping(m => m.Profession))
                {
                    var mbTreeNode = this.Invoke(() => CreateMbTypeNode((Province)provinceGroup.Key, (Profession)professionGroup.Key));
                    // Templates under a type node are listed with the highest SortNo first.
                    var infos = professionGroup.Value.OrderByDesc(m => m.SortNo);
                    foreach (var item in infos)
                    {
                        // Copies the loop item into a local, which the Invoke lambda captures.
                        var mb = item;
                        this.Invoke(() =>
                        {
                            var node = MappingMbTreeNode(mb);
                            mbTreeNode.Nodes.Add(node);
                            // Each template receives only the nodes whose MbId matches it. The
                            // callback ignores the counts and returns false once cancellation is
                            // requested, which stops the binding.
                            BindMbTreeView(node, nodes.FindAll(m => m.MbId == mb.MbId), (current, total) => !checkCancel());
                        });
                    }
                    // The type node is attached to the official root only after all its templates
                    // have been filled.
                    this.Invoke(() =>
                    {
                        _officeHasTableRootTreeNode.Nodes.Add(mbTreeNode);
                    });
                }
            }

            //返回刷新数据
            this.Invoke(() => {
                // Self-built nodes are bound in one pass under the self root, with the same cancel
                // check. ExpandAll then opens the whole has-table tree.
                BindSelfMbTreeView(_selfHasTableRootTreeNode, selfNodes, (total, current) => !checkCancel());
                MBForHasTableTreeView.ExpandAll();
            });
            
        }
        #endregion

        /// <summary>
        /// Resets the toolbar to the full-list state, publishes ChangeMbNodeEvent, and reloads the
        /// official, self-built and inspection-request trees in that order inside a progress
        /// dialog. When the dialog's work finishes, the official and self roots are expanded on the
        /// UI thread and the optional completedAction runs.
        /// </summary>
        private void ReloadMbs(XAction completedAction = null)
        {
            SearchToolButton.Visible = true;
            HadTableToolButton.Visible = true;
            ShowAllToolButton.Visible = false;
            ShowCenterPage();
            _eventPublisher.Publish(new ChangeMbNodeEvent { DateTime = DateTime.Now });
            DoubleProgressTaskForm.Start("打开模板", false, (progressReport, checkCancel, f) =>
            {
                // Switches back to plain titles before any node is mapped, so this tree shows no
                // usage counts.
                _fillType = FillType.All;
                progressReport(-1, -1, "加载官方模板");

                ReloadOfficeMbs(checkCancel, progressReport);

                progressReport(100, -1, "加载自建模板");
                ReloadSelfMb(checkCancel, (current, total) =>
                {
                    // The second value is the share of self-built nodes bound so far. For example,
                    // 30 of 120 gives NumberUtils.GetPercentage(30, 120), together with the text
                    // "30/120".
                    progressReport(100, NumberUtils.GetPercentage(current, total), $"加载自建模板 {current}/{total}");
                });

                progressReport(100, -1, "加载报验单模板");
                ReloadBaoYanDanMb(checkCancel, (current, total) =>
                {
                    progressReport(100, NumberUtils.GetPercentage(current, total), $"加载报验单模板 {current}/{total}");
                });

                progressReport(100, 100, "");
            }, f =>
            {
                // The completion delegate may run off the UI thread, so the root expansion goes
                // through Invoke. completedAction itself is called outside Invoke.
                this.Invoke(() =>
                {
                    _officeRootTreeNode.Expand();
                    _selfRootTreeNode.Expand();
                });
                completedAction?.Invoke();
            }, null, null, _log, 500);
        }

        #region 公共方法
        /// <summary>
        /// The prefixes keep tree node names distinct per kind. Template 5 becomes "mb_5" while
        /// node 5 becomes "mbnode_5", so equal ids from different tables do not give the same name.
        /// </summary>
        private string GetMbTreeNodeName(long mbId)
        {
            return $"mb_{mbId}";
        }

        private string GetMbNodeTreeNodeName(long mbNodeId)
        {
            return $"mbnode_{mbNodeId}";
        }

        private string GetSelfMbNodeTreeNodeName(long nodeId)
        {
            return $"selfmbnode_{nodeId}";
        }

        private string GetBaoYanDanMbNodeTreeNodeName(long nodeId)
        {
            return $"baoyandanmbnode_{nodeId}";
        }

        private string GetOriginalRecordMbNodeTreeNodeName(long nodeId)
        {
            return $"originalrecord_{nodeId}";
        }

        /// <summary>
        /// In HadTable mode each mapped node sends one GetMbUsedCountCommand. A count of 3 turns
        /// the title "A" into "A(3)", and a count of 0 leaves it unchanged.
        /// </summary>
        private TreeNode MappingNodeTreeNode(MbNodeModel mbNode)
        {
            TreeNode item = new TreeNode();
            if (_fillType == FillType.HadTable)
            {
                int countOfMbUsed = _commandSender.SendAndGetResult<int, GetMbUsedCountCommand>(new GetMbUsedCountCommand { MbNodeId = mbNode.Id } , m => m.ReturnCount);
                if (countOfMbUsed > 0)
                {
                    item.Text = mbNode.Title + $"({countOfMbUsed})";
                }
                else
                {
                    item.Text = mbNode.Title;
                }
            }
            else
            {
                item.Text = mbNode.Title;
            }
            item.Name = GetMbNodeTreeNodeName(mbNode.Id);
            item.Tag = mbNode;
            // The image key is the NodeType enum name, so the tree's image list needs one key per
            // node type for the icon to show.
            item.ImageKey = mbNode.NodeType.ToString();
            item.SelectedImageKey = mbNode.NodeType.ToString();
            return item;
        }

        private TreeNode MappingMbTreeNode(MbModel mb)
        {
            TreeNode item = new TreeNode();
            item.Text = mb.Name;
            // The Tag holds the MbModel itself, so code reading the tree can cast it back to the
            // template.
            item.Name = GetMbTreeNodeName(mb.MbId);
            item.Tag = mb;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }

        /// <summary>
        /// Works like MappingNodeTreeNode for self-built nodes. The differences are the
        /// "selfmbnode_" name prefix and the image keys.
        /// </summary>
        private TreeNode MappingSelfNodeTreeNode(SelfMbNodeModel mbNode)
        {
            TreeNode item = new TreeNode();
            if (_fillType == FillType.HadTable)
            {
                int countOfMbUsed = _commandSender.SendAndGetResult<int, GetMbUsedCountCommand>(new GetMbUsedCountCommand { MbNodeId = mbNode.Id },  m => m.ReturnCount);
                if (countOfMbUsed > 0)
                {
                    item.Text = mbNode.Title + $"({countOfMbUsed})";
                }
                else
                {
                    item.Text = mbNode.Title;
                }
            }
            else
            {
                item.Text = mbNode.Title;
            }
            item.Name = GetSelfMbNodeTreeNodeName(mbNode.Id);
            item.Tag = mbNode;
            // Folders share FolderImageKey. Every other node type uses "Self" plus its enum name
            // as the image key.
            if (mbNode.NodeType == MbNodeType.Folder)
            {
                item.ImageKey = FolderImageKey;
                item.SelectedImageKey = FolderImageKey;
            }
            else
            {
                item.ImageKey = "Self" + mbNode.NodeType.ToString();
                item.SelectedImageKey = "Self" + mbNode.NodeType.ToString();
            }
            return item;
        }

        private TreeNode MappingBaoYanDanNodeTreeNode(BaoYanDanModel mbNode)
        {
            TreeNode item = new TreeNode();
            item.Name = GetBaoYanDanMbNodeTreeNodeName(mbNode.Id);
            item.Tag = mbNode;
            item.Text = mbNode.Title;
            // Only the BaoYanDan type gets the "Selfshi" icon. Every other type is shown with the
            // folder icon.
            if (mbNode.Type == BaoYanDanType.BaoYanDan)
            {
                item.ImageKey = "Selfshi";
                item.SelectedImageKey = "Selfshi";
            }
            else
            {
                item.ImageKey = FolderImageKey;
                item.SelectedImageKey = FolderImageKey;
            }
            return item;
        }

        private TreeNode CreateMbTypeNode(Province province, Profession profession)
        {
            TreeNode item = new TreeNode();
            item.Text = province.GetDisplay() + profession.GetDisplay();
            // A type node carries the same Name as the official root it is added under, so the
            // type node is not told apart by a name of its own.
            item.Name = OfficialTreeNodeId;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }

        private TreeNode CreateOfficialNode()
        {
            TreeNode item = new TreeNode();
            item.Text = "官方模板";
            item.Name = OfficialTreeNodeId;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }

        private TreeNode CreateSelfRootNode()
        {
            TreeNode item = new TreeNode();
            item.Text = "自建模板表格";
            item.Name = SelfRootTreeNodeId;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }


        private TreeNode CreateBaoYanDanMbRootNode()
        {
            TreeNode item = new TreeNode();
            item.Text = "自建模板报验单";
            item.Name = BaoYanDanMbRootTreeNodeId;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }

        private TreeNode CreateOriginalRecordMbRootNode()
        {
            TreeNode item = new TreeNode();
            item.Text = "自建模板原始记录";
            item.Name = OriginalRecordMbRootTreeNodeId;
            item.ImageKey = "Mb";
            item.SelectedImageKey = "Mb";
            return item;
        }

        /// <summary>添加节点到treeview中</summary>
        private bool BindMbChildTreeViewAndContinue(TreeNode parentNode, List<MbNodeModel> infos, XFunc<bool> addOneReportAndCheckContinume)
        {
            // The parent's Tag must be an MbNodeModel, otherwise the cast throws. Nodes built by
            // MappingNodeTreeNode meet this.
            var parentNodeTag = (MbNodeModel) parentNode.Tag;
            // Children are found by scanning the whole list at every node, so binding n nodes
            // costs about n² comparisons. They are sorted by SortNo, with Id breaking ties.
            var nextNodes = infos.FindAll(m => m.ParentNodeId == parentNodeTag.Id).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in nextNodes)
            {
                var node = MappingNodeTreeNode(item);
                this.Invoke(() =>
                {
                    parentNode.Nodes.Add(node);
                });
                // Each node is counted right after it is added and before its subtree is bound. A
                // false result is passed up through every level of recursion, which ends the whole
                // bind at once.
                if (!addOneReportAndCheckContinume())
                {
                    return false;
                }
                if (!BindMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinume))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>添加节点到treeview中</summary>
        private void BindMbTreeView(TreeNode mbTreeNode, List<MbNodeModel> infos, XFunc<bool, int, int> progressReportAndCheckContinue)
        {
            // The counter, total and last reported index are captured by the closure, so every
            // recursive call updates the same counts.
            int addAmount = 0;
            int total = infos.Count;
            // This sets the report interval. With 250 nodes it is 2, so the callback fires on
            // every second node and on the last one. With fewer than 100 nodes it is 0, so the
            // callback fires on every node.
            int percentOneAmount = total / 100;
            int lastReportIndex = 0;
            XFunc<bool> addOneReportAndCheckContinue = () =>
            {
                addAmount += 1;
                if (addAmount >= total || addAmount - lastReportIndex >= percentOneAmount)
                {
                    lastReportIndex = addAmount;
                    return progressReportAndCheckContinue(addAmount, total);
                }
                return true;
            };

            // Only nodes with no parent start the walk. A node whose parent is missing from infos
            // is never added, which is why callers pass in ancestors as well.
            var rootNodes = infos.FindAll(m => null == m.ParentNodeId).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in rootNodes)
            {
                var node = MappingNodeTreeNode(item);
                // Root nodes are added without Invoke, unlike the children, so this method expects
                // to run on the UI thread, as ReloadHasTableMbs does.
                mbTreeNode.Nodes.Add(node);
                if (!addOneReportAndCheckContinue())
                {
                    break;
                }
                if (!BindMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinue))
                {
                    break;
                }
            }
        }

        /// <summary>添加节点到treeview中</summary>
        private bool BindSelfMbChildTreeViewAndContinue(TreeNode parentNode, List<SelfMbNodeModel> infos, XFunc<bool> addOneReportAndCheckContinume)
        {
            // Same depth-first walk as BindMbChildTreeViewAndContinue. The Tag must be a
            // SelfMbNodeModel and each child is mapped with MappingSelfNodeTreeNode.
            var parentNodeTag = (SelfMbNodeModel)parentNode.Tag;
            var nextNodes = infos.FindAll(m => m.ParentNodeId == parentNodeTag.Id).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in nextNodes)
            {
                var node = MappingSelfNodeTreeNode(item);
                this.Invoke(() =>
                {
                    parentNode.Nodes.Add(node);
                });
                if (!addOneReportAndCheckContinume())
                {
                    return false;
                }
                if (!BindSelfMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinume))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first walk for inspection-request models, linking children to parents through
        /// ParentId instead of ParentNodeId.
        /// </summary>
        private bool BindBaoYanDanMbChildTreeViewAndContinue(TreeNode parentNode, List<BaoYanDanModel> infos, XFunc<bool> addOneReportAndCheckContinue)
        {
            var parentNodeTag = (BaoYanDanModel)parentNode.Tag;
            var nextNodes = infos.FindAll(m => m.ParentId == parentNodeTag.Id).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in nextNodes)
            {
                var node = MappingBaoYanDanNodeTreeNode(item);
                this.Invoke(() =>
                {
                    parentNode.Nodes.Add(node);
                });
                if (!addOneReportAndCheckContinue())
                {
                    return false;
                }
                if (!BindBaoYanDanMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinue))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>添加节点到treeview中</summary>
        private void BindSelfMbTreeView(TreeNode selfRootTreeNode, List<SelfMbNodeModel> infos, XFunc<bool, int, int> progressReportAndCheckContinue)
        {
            int addAmount = 0;
            int total = infos.Count;
            // Throttling works as in BindMbTreeView, but this callback receives (total,
            // addAmount), the reverse of the order BindMbTreeView uses. Callers that read the
            // arguments must match this order.
            int percentOneAmount = total / 100;
            int lastReportIndex = 0;
            XFunc<bool> addOneReportAndCheckContinue = () =>
            {
                addAmount += 1;
                if (addAmount >= total || addAmount - lastReportIndex >= percentOneAmount)
                {
                    lastReportIndex = addAmount;
                    return progressReportAndCheckContinue(total, addAmount);
                }
                return true;
            };

            var rootNodes = infos.FindAll(m => null == m.ParentNodeId).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in rootNodes)
            {
                var node = MappingSelfNodeTreeNode(item);
                selfRootTreeNode.Nodes.Add(node);
                if (!addOneReportAndCheckContinue())
                {
                    break;
                }
                if (!BindSelfMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinue))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Roots are attached to the _baoYanDanMbRootTreeNode field, which must already hold a tree
        /// node when this runs. Otherwise the first root node throws.
        /// </summary>
        private void BindBaoYanDanMbTreeView(List<BaoYanDanModel> infos, XFunc<bool, int, int> progressReportAndCheckContinue)
        {
            int addAmount = 0;
            int total = infos.Count;
            int percentOneAmount = total / 100;
            int lastReportIndex = 0;
            XFunc<bool> addOneReportAndCheckContinue = () =>
            {
                addAmount += 1;
                if (addAmount >= total || addAmount - lastReportIndex >= percentOneAmount)
                {
                    lastReportIndex = addAmount;
                    return progressReportAndCheckContinue(total, addAmount);
                }
                return true;
            };

            // Top-level inspection-request items are those with a null ParentId, ordered by SortNo
            // and then Id.
            var rootNodes = infos.FindAll(m => null == m.ParentId).OrderBy(m => m.SortNo, true, m => m.Id);
            foreach (var item in rootNodes)
            {
                var node = MappingBaoYanDanNodeTreeNode(item);
                _baoYanDanMbRootTreeNode.Nodes.Add(node);
                if (!addOneReportAndCheckContinue())
                {
                    break;
                }
                if (!BindBaoYanDanMbChildTreeViewAndContinue(node, infos, addOneReportAndCheckContinue))
                {
                    break;
                }
            }
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// The cell data is looked up in the local store first. If it is missing, the file URL is
        /// requested and the bytes are downloaded.
        /// </summary>
        private byte[] GetCellData(long cellInfoId)
        {
            var cellData = _commandSender.SendAndGetResult<byte[], GetCellCommand>(new GetCellCommand {CellInfoId = cellInfoId}, m => m.ReturnCellData);
            if (null == cellData)
            {
                var url = _commandSender.SendAndGetResult<string, GetMbCellFileUrlCommand>(new GetMbCellFileUrlCommand { CellInfoId = cellInfoId }, m => m.ReturnCellFileUrl);
                using (var webClient = new System.Net.WebClient())
                {
                    // WebClient.DownloadData throws on network or HTTP errors. A failed download
                    // therefore leaves as an exception, and nothing is saved.
                    cellData = webClient.DownloadData(url);
                }
                if (null == cellData)
                {
                    return null;
                }
                // The downloaded bytes are cached encrypted with EncryptCellVersion.二, so the next
                // call for this cellInfoId finds them in the store.
                _commandSender.Send(new SaveCellCommand
                {
                    CellInfoId = cellInfoId,
                    CellData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.二)
                });
            }
            // Whichever source supplied the bytes, they pass through DecryptCell before being
            // returned.
            return SecurityHelper.DecryptCell(cellData);
        }
        #endregion
    }
}
