/*
 * Handles the context-menu commands of the unit project form's info tree and package tree:
 * deleting nodes, renaming, re-collecting data, creating and clearing Bao and Yuan entries, and
 * renumbering. Most handlers follow one path. They gather the TreeNodes whose Tag is an InfoModel,
 * either from the multi-selection or from the current node's siblings. They order them with
 * SortInfoTreeNode or SortPackageTreeNode and pass them to CreateBao, ClearBao, CreateYuan or
 * ClearYuan with a callback. That callback uses Invoke to return to the form's UI thread and
 * re-selects the node it receives if a node with that name is still in the tree. Deletion runs
 * inside ProgressTaskForm, and the handlers reach other parts of the form through _commandSender
 * commands and _eventPublisher events.
 */
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.UserControls;
using NY.Common.Extensions;
using NY.Common.Utils;
using GarroRa.Commands;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NY.Common.Exceptions;
using Newtonsoft.Json;
using NY.Common.WinForm.Forms;
using NY.Common.Logging;
using GarroRa.Commands.Mbs;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.Infos;
using GarroRa.Events.UnitProjects;
using GarroRa.Commands.UnitProjects;
using System.Data.SqlClient;
using NYAppCommon.Commands.CenterForms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 单位工程窗体菜单
    /// </summary>
    public partial class UnitProjectForm
    {
        #region 节点菜单
        /// <summary>
        /// 删除节点
        /// </summary>
        private void InfoMenuDelete_Click(object sender, EventArgs e)
        {
            // Holds every node to delete, including the direct children of selected folders, and
            // also serves as the duplicate check in the loop below.
            var deleteNodes = new List<TreeNode>();

            var nodes = InfoTreeView.SelectedNodes;
            // A null selection and an empty selection both fail this test, because a null Count
            // makes the comparison false; either way a BizException asks the user to select nodes.
            if (!(nodes?.Count > 0))
            {
                throw new BizException("请选择节点");
            }

            // If the user cancels, nothing is collected, closed or deleted.
            if (MessageBox.Show(this, "确定要删除选中的节点?", "提示", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }
            
            foreach (var node in nodes)
            {
                // Skips a node that was already added as a child of a folder processed earlier in
                // the selection, so it is not deleted twice.
                if (deleteNodes.Contains(node))
                {
                    continue;
                }
                
                if (node.Tag is InfoModel)
                {
                    deleteNodes.Add(node);
                }

                // A folder adds its direct children first and then itself, so the children are
                // deleted before their folder; only one level of children is added, and children
                // of any Tag type are included.
                if (node.Tag is FolderModel)
                {
                    foreach (TreeNode node1 in node.Nodes)
                    {
                        deleteNodes.Add(node1);
                    }
                    deleteNodes.Add(node);
                } 
            }
            // Sent before the progress task starts, so the info display is closed before any of
            // its nodes are removed.
            _commandSender.Send(new CloseInfoCommand());

            ProgressTaskForm.Start("删除", true,
                ((progressReport, checkCancel, form2) =>
                {
                    progressReport(-1, "");

                    // total is fixed before the loop and drives the progress text; focusNode stays
                    // null until the last node is reached.
                    int total = deleteNodes.Count;
                    int count = 0;
                    TreeNode deleteNode = null;
                    TreeNode focusNode = null;
                    foreach (TreeNode node in deleteNodes)
                    {
                        deleteNode = node;
                        count++;
                        if (node.Tag is InfoModel)
                        {
                            // The focus target is computed only for the last node in the list, and
                            // before DeleteInfoNode runs, so GetFocusNodeForMb still receives a
                            // node that is in the tree.
                            if (count >= deleteNodes.Count)
                            {
                                focusNode = GetFocusNodeForMb(deleteNode);
                            }
                            DeleteInfoNode(node);
                        }
                        else if (node.Tag is FolderModel)
                        {
                            // Same rule for folders: GetFolderFocusNode is asked only for the last
                            // node and before DeleteFolderNode removes it.
                            if (count >= deleteNodes.Count)
                            {
                                focusNode = GetFolderFocusNode(deleteNode);
                            }
                            DeleteFolderNode(node);
                        }
                        else
                        {
                            // Reached by a folder child whose Tag is neither model type; the
                            // exception ends the loop, so the nodes after it in the list are not
                            // deleted.
                            throw new Exception("节点数据类型超出范围");
                        }

                        // Because focusNode is set only on the last pass, the selection changes
                        // once, after the final delete, and Invoke runs that change on the form's
                        // UI thread.
                        if (focusNode != null)
                        {
                            this.Invoke(() =>
                            {
                                InfoTreeView.SetCurrentNode(focusNode);
                            });
                        }
                        // With 4 nodes, the third pass reports the text "3/4" together with the
                        // percentage NumberUtils.GetPercentage gives for 3 of 4.
                        progressReport(NumberUtils.GetPercentage(count, total), $"{count}/{total}");
                    }
                }),
                new ProgressTaskForm.WithoutResultCompleteHandler((form) =>
                {
                    // Runs in the completion handler, after the loop, and publishes
                    // ChangeMbUsedCountEvent for the Id of _currentMbNode2 so subscribers learn
                    // that node's usage may have changed.
                    _eventPublisher.Publish(new ChangeMbUsedCountEvent { Id = _currentMbNode2.Id });
                }), log: _log);

        }

        /// <summary>
        /// 重命名节点
        /// </summary>
        private void InfoMenuRename_Click(object sender, EventArgs e)
        {
            // Renaming goes through the property editor opened for the current node, not through
            // in-place label editing on the tree.
            _commandSender.Send(new ShowCurrentNodePropertyEditCommand());
        }

        /// <summary>
        /// 重新采集数据
        /// </summary>
        private void InfoMenuReCollection_Click(object sender, EventArgs e)
        {
            var infoNode = InfoTreeView.CurrentNode;
            // Nodes without an InfoModel tag, such as folders, are ignored; the pattern also binds
            // infoModel for the query below.
            if (!(infoNode.Tag is InfoModel infoModel))
            {
                return;
            }

            //获取最新采集模型
            var mbNodeModel = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand
            {
                MbNodeId = infoModel.MbNodeId,
                OfficialMb = infoModel.OfficialMb
            }, m => m.ReturnInfo);

            //采集数据
            if (mbNodeModel != null)
            {
                // The query asks for the latest model by MbNodeId and OfficialMb and takes
                // ReturnInfo from the reply; when that is null, nothing is collected and the tree
                // is left as it was.
                Collection(infoNode, mbNodeModel, buildedCallback: node2 =>
                {
                    // Collection hands back the rebuilt node, and Invoke moves the activation and
                    // selection work onto the form's UI thread.
                    this.Invoke(() =>
                    {
                        SetCurrentFormActive();

                        // When node2 is already current, clearing first makes the next
                        // SetCurrentNode a change from null to node2 rather than a repeat of the
                        // same node.
                        if (InfoTreeView.CurrentNode == node2)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node2);

                        // Focus is requested only when the tree does not already have it.
                        if (!InfoTreeView.Focused)
                        {
                            InfoTreeView.Focus();
                        }
                    });
                });
            }

        }
        #endregion
        #region 包菜单

        /// <summary>
        /// Only selected nodes tagged InfoModel are kept, so folders are dropped before the list is
        /// sorted and handed to CreateBao.
        /// </summary>
        private void InfoMenuBaoSelectedNodes_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>(); //选中的节点
            var nodes2 = InfoTreeView.SelectedNodes;
            foreach (var node in nodes2)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortInfoTreeNode(nodes);
            CreateBao(nodes, node =>
            {
                this.Invoke(() =>
                {
                    // Find searches all levels by node name; the node is re-selected only if a
                    // node with that name still exists, and the "?.Any() == true" form treats a
                    // null result as not found.
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        // Clearing first when the node is already current turns the following
                        // SetCurrentNode into an actual change of selection.
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }

        private void InfoMenuBaoSameLevelNodes_Click(object sender, EventArgs e)
        {
            // Does nothing while HasTask reports a running task.
            if (HasTask())
            {
                return;
            }
            // An empty tree ends the handler here.
            if (InfoTreeView.Nodes?.Count <= 0)
            {
                return;
            }

            var nodes = new List<TreeNode>(); //同级节点
            // Siblings come from the current node's parent, or from the root collection when the
            // current node is top-level; only InfoModel nodes are kept, in tree order until
            // sorted.
            if (InfoTreeView.CurrentNode.Parent != null)
            {
                foreach (TreeNode childNode in InfoTreeView.CurrentNode.Parent.Nodes)
                {
                    if (childNode.Tag is InfoModel)
                    {
                        nodes.Add(childNode);
                    }
                }
            }
            else
            {
                foreach (TreeNode node in InfoTreeView.Nodes)
                {
                    if (node.Tag is InfoModel)
                    {
                        nodes.Add(node);
                    }
                }
            }
            SortInfoTreeNode(nodes);

            // Same CreateBao call and re-selection callback as the selected-nodes version, but
            // over every InfoModel sibling of the current node.
            CreateBao(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }
        #endregion

        #region 用包表格菜单

        /// <summary>
        /// Same sibling gathering as the info tree handler, but over PackageTreeView, sorted with
        /// SortPackageTreeNode and without the HasTask check.
        /// </summary>
        private void GenerateSameLevelBydToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (PackageTreeView.Nodes?.Count <= 0)
            {
                return;
            }

            var nodes = new List<TreeNode>(); //同级节点
            if (PackageTreeView.CurrentNode.Parent != null)
            {
                foreach (TreeNode childNode in PackageTreeView.CurrentNode.Parent.Nodes)
                {
                    if (childNode.Tag is InfoModel)
                    {
                        nodes.Add(childNode);
                    }
                }
            }
            else
            {
                foreach (TreeNode node in PackageTreeView.Nodes)
                {
                    if (node.Tag is InfoModel)
                    {
                        nodes.Add(node);
                    }
                }
            }
            SortPackageTreeNode(nodes);

            CreateBao(nodes, node =>
            {
                this.Invoke(() =>
                {
                    // The callback searches and selects in PackageTreeView, since the nodes passed
                    // to CreateBao came from that tree.
                    if (PackageTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (PackageTreeView.CurrentNode == node)
                        {
                            PackageTreeView.SetCurrentNode(null);
                        }
                        PackageTreeView.SetCurrentNode(node);
                    }
                });
            });
        }
        #endregion

        #region 包菜单
        /// <summary>
        /// Same selection filter and sort as the Bao selected-nodes handler, but the nodes go to
        /// ClearBao.
        /// </summary>
        private void InfoDeleteBaoMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>(); //选中的节点
            var nodes2 = InfoTreeView.SelectedNodes;
            foreach (var node in nodes2)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortInfoTreeNode(nodes);
            ClearBao(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }

        /// <summary>
        /// Same guards and sibling gathering as the same-level Bao handler, with the list passed to
        /// ClearBao.
        /// </summary>
        private void InfoDeleteSameLevelBaoMenuItem_Click(object sender, EventArgs e)
        {
            if (HasTask())
            {
                return;
            }
            if (InfoTreeView.Nodes?.Count <= 0)
            {
                return;
            }

            var nodes = new List<TreeNode>(); //同级节点
            if (InfoTreeView.CurrentNode.Parent != null)
            {
                foreach (TreeNode childNode in InfoTreeView.CurrentNode.Parent.Nodes)
                {
                    if (childNode.Tag is InfoModel)
                    {
                        nodes.Add(childNode);
                    }
                }
            }
            else
            {
                foreach (TreeNode node in InfoTreeView.Nodes)
                {
                    if (node.Tag is InfoModel)
                    {
                        nodes.Add(node);
                    }
                }
            }
            SortInfoTreeNode(nodes);

            ClearBao(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }
        #endregion

        #region 原菜单
        /// <summary>
        /// Same selection filter and sort as the Bao handler, with the nodes passed to CreateYuan.
        /// </summary>
        private void InfoMenuYuanSelectedNodes_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>(); //选中的节点
            var nodes2 = InfoTreeView.SelectedNodes;
            foreach (var node in nodes2)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortInfoTreeNode(nodes);
            CreateYuan(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }

        /// <summary>
        /// Same guards and sibling gathering as the same-level Bao handler, with the list passed to
        /// CreateYuan.
        /// </summary>
        private void InfoMenuYuanSameLevelNodes_Click(object sender, EventArgs e)
        {
            if (HasTask())
            {
                return;
            }
            if (InfoTreeView.Nodes?.Count <= 0)
            {
                return;
            }

            var nodes = new List<TreeNode>(); //同级节点
            if (InfoTreeView.CurrentNode.Parent != null)
            {
                foreach (TreeNode childNode in InfoTreeView.CurrentNode.Parent.Nodes)
                {
                    if (childNode.Tag is InfoModel)
                    {
                        nodes.Add(childNode);
                    }
                }
            }
            else
            {
                foreach (TreeNode node in InfoTreeView.Nodes)
                {
                    if (node.Tag is InfoModel)
                    {
                        nodes.Add(node);
                    }
                }
            }
            SortInfoTreeNode(nodes);

            CreateYuan(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }
        #endregion
        #region 原菜单
        /// <summary>
        /// Selected InfoModel nodes, sorted, are passed to ClearYuan with the usual re-selection
        /// callback.
        /// </summary>
        private void InfoDeleteYuanMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = new List<TreeNode>(); //选中的节点
            var nodes2 = InfoTreeView.SelectedNodes;
            foreach (var node in nodes2)
            {
                if (node.Tag is InfoModel)
                {
                    nodes.Add(node);
                }
            }
            SortInfoTreeNode(nodes);

            ClearYuan(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }

        /// <summary>
        /// Same guards and sibling gathering as the other same-level handlers, with the list passed
        /// to ClearYuan.
        /// </summary>
        private void InfoDeleteSameLevelYuanMenuItem_Click(object sender, EventArgs e)
        {
            if (HasTask())
            {
                return;
            }
            if (InfoTreeView.Nodes?.Count <= 0)
            {
                return;
            }

            var nodes = new List<TreeNode>(); //同级节点
            if (InfoTreeView.CurrentNode.Parent != null)
            {
                foreach (TreeNode childNode in InfoTreeView.CurrentNode.Parent.Nodes)
                {
                    if (childNode.Tag is InfoModel)
                    {
                        nodes.Add(childNode);
                    }
                }
            }
            else
            {
                foreach (TreeNode node in InfoTreeView.Nodes)
                {
                    if (node.Tag is InfoModel)
                    {
                        nodes.Add(node);
                    }
                }
            }
            SortInfoTreeNode(nodes);
            ClearYuan(nodes, node =>
            {
                this.Invoke(() =>
                {
                    if (InfoTreeView.Nodes.Find(node.Name, true)?.Any() == true)
                    {
                        if (InfoTreeView.CurrentNode == node)
                        {
                            InfoTreeView.SetCurrentNode(null);
                        }
                        InfoTreeView.SetCurrentNode(node);
                    }
                });
            });
        }
        #endregion

        /// <summary>
        /// 重新编号
        /// </summary>
        private void InfoNumberMenuItem_Click(object sender, EventArgs e)
        {
            // Renumbering starts at the current node, and it must carry an InfoModel; otherwise
            // the handler returns without opening the dialog.
            var firstNode = InfoTreeView.CurrentNode;
            if (firstNode == null || !(firstNode.Tag is InfoModel))
            {
                return;
            }

            var nodes = new List<TreeNode>();
            nodes.Add(firstNode);
            // Walks NextNode to collect the current node and every later sibling; earlier siblings
            // are left out, and later siblings are added whatever their Tag. With siblings A, B,
            // C, D and B current, the list is [B, C, D].
            var nextNode = firstNode.NextNode;
            while (nextNode != null)
            {
                nodes.Add(nextNode);
                nextNode = nextNode.NextNode;
            }
            int beginNumber;
            // The dialog starts with "1"; its validator rejects "abc" as not an integer and "0" or
            // "-3" as not greater than zero.
            using (var dlg = new EditTextDialog("重新编号", "起始编号", "1", value =>
            {
                if (!int.TryParse(value, out var num))
                {
                    throw new BizException("请输入整数");
                }
                if (num <= 0)
                {
                    throw new BizException("编号不能小于等于0");
                }
            }))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                // Cancel returns before beginNumber is used, so RenumberNodes runs only after OK.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    beginNumber = Convert.ToInt32(dlg.Content);
                }
                else
                {
                    return;
                }
            }

            // The collected nodes and the start number, for example [B, C, D] and 5, are passed to
            // RenumberNodes.
            RenumberNodes(nodes, beginNumber);
        }
    }
}
