/*
 * Resolves template nodes by id, builds display names from a node's parent chain, and drives the
 * template tree views and their menus. An official node is looked up first in `_nodes`, then in
 * `_tempNodes`, and at last in a package that is read from a local cache file or downloaded, then
 * decrypted and deserialized into `_tempNodes`. Self nodes come only from `_selfNodes`. On Shown
 * the form builds the root tree nodes and reloads; for a manager with no official templates it
 * opens the selection dialog and selects the first table. The command handlers at the end answer
 * node, cell-data and selection requests through these same lookups.
 */
using System.Windows.Forms;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.WinForm.Forms;
using GarroRa.Commands.Mains;
using GarroRa.Commands.Mbs;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Securitys;
using NY.Common.Utils;
using GarroRa.Commands.Apis.Mb;
using GarroRa.Commands.PageUrls;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using Newtonsoft.Json;
using NYAppCommon.Commands.CenterForms;
using NY.Common.WinForm.UserControls;
using GarroRa.Commands.Mbs;
using GarroRa.Models;
using GarroRa.Commands.UnitProjects;
using System.ComponentModel;

namespace GarroRa.Forms
{
    public partial class MbForm : Form,
        ICommandHandler<GetMbNodeCellDataCommand>,
        ICommandHandler<ShowMbSelectCommand>,
        ICommandHandler<ShowSelectMbManagerTypeFormCommand>,
        ICommandHandler<GetMbNodeInfoCommand>,
        ICommandHandler<GetOfficialMbNodeCommand>,
        ICommandHandler<GetFbfxNameCommand>,
        ICommandHandler<GetFbfxPathCommand>,
        ICommandHandler<GetChildMbsCommand>,
        ICommandHandler<GetMbCellDataCommand>,
        ICommandHandler<GetOpendMbsCommand>,
        ICommandHandler<GetOpenedMbNodesCommand>,
        ICommandHandler<GetOpenedSelfMbNodesCommand>,
        ICommandHandler<GetMbIdsCommand>,
        ICommandHandler<ClearMbNodeInfoBufferCommand>,
        ICommandHandler<Commands.Mbs.RefreshDataCommand>,
        ICommandHandler<ReloadSelfMbCommand>,
        ICommandHandler<GetMbHasTableCommand>,
        ICommandHandler<GetMbInfoCommand>,
        ICommandHandler<GetUserProvinceInfoForBYDCommand>,
        ICommandHandler<ShowMbNodeByIdCommand>,
        ICommandHandler<SearchMbCommand>,
        ICommandHandler<StartAddingMbCommand>,
        IEventHandler<ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>
    {
        /// <summary>
        /// Looks up the parent in `_nodes`. When the parent is a Bu node, the name has the form
        /// "parent(child)", for example "A(B)" for a parent TableName "A" and a child Title "B".
        /// Otherwise it is the child's own name. Each side uses TableName unless that is empty, and
        /// falls back to Title. Returns null when the parent is not found.
        /// </summary>
        private string GetFbfxNameByZhi(MbNodeModel zhiNode)
        {
            // When `_nodes` is null, the `?.` makes diNode null, so the method returns null rather
            // than throwing.
            var diNode = _nodes?.XFind(m => m.Id == zhiNode.ParentNodeId);
         
            if (diNode != null)
            {
                return diNode.NodeType == MbNodeType.Bu
                     ? $"{(diNode.TableName != "" ? diNode.TableName : diNode.Title)}({(zhiNode.TableName != "" ? zhiNode.TableName : zhiNode.Title)})"
                     : $"{(zhiNode.TableName != "" ? zhiNode.TableName : zhiNode.Title) ?? ""}";
            }

            return null;
        }

        /// <summary>
        /// Walks one level up from a Xiang node in `_selfNodes`. A Zhi parent hands off to
        /// `GetSelfMbFbfxNameByZhi`, which looks one more level up. A Bu parent gives that parent's
        /// own name. A missing parent, including a null `_selfNodes`, gives the Xiang node's own
        /// name. A parent of any other type gives null.
        /// </summary>
        private string GetSelfMbFbfxNameByXiang(SelfMbNodeModel xiangNode)
        {
            var anhao = _selfNodes?.XFind(m => m.Id == xiangNode.ParentNodeId);

            if (anhao != null)
            {
                if (anhao.NodeType == MbNodeType.Zhi)
                {
                    return GetSelfMbFbfxNameByZhi(anhao);
                }

                if (anhao.NodeType == MbNodeType.Bu)
                {
                    return $"{(anhao.TableName != "" ? anhao.TableName : anhao.Title) ?? ""}";
                }
            }
            else
            {
                return $"{(xiangNode.TableName != "" ? xiangNode.TableName : xiangNode.Title) ?? ""}";
            }

            return null;
        }

        /// <summary>
        /// Same naming rule as `GetFbfxNameByZhi`, but it resolves the parent against `_selfNodes`
        /// instead of the official list.
        /// </summary>
        private string GetSelfMbFbfxNameByZhi(SelfMbNodeModel zhiNode)
        {
            var diNode = _selfNodes?.XFind(m => m.Id == zhiNode.ParentNodeId);

            if (diNode != null)
            {
                return diNode.NodeType == MbNodeType.Bu
                    ? $"{(diNode.TableName != "" ? diNode.TableName : diNode.Title)}({(zhiNode.TableName != "" ? zhiNode.TableName : zhiNode.Title)})"
                    : $"{(zhiNode.TableName != "" ? zhiNode.TableName : zhiNode.Title) ?? ""}";
            }

            return null;
        }

        /// <summary>
        /// Resolves an official node in three tiers: the loaded `_nodes`, then `_tempNodes`, then
        /// the whole package that holds the id. A package is fetched only on a miss in both lists.
        /// Returns null when no package info comes back, or when the package does not hold the id.
        /// </summary>
        private MbNodeModel GetOfficialNodeById(long mbNodeId)
        {
            var node = _nodes?.XFind(m => m.Id == mbNodeId);
            if (node == null)
            {
                // `_tempNodes` is reached without a null check, so it must already exist whenever
                // `_nodes` lacks the id.
                node = _tempNodes.Find(m => m.Id == mbNodeId);
                if (node == null)
                {
                    // Asks the command bus which package holds this node id. The answer supplies
                    // the package id, its version and its download address.
                    var info = _commandSender.SendAndGetResult<GetMbPackageInfoCommand.MbPackageInfoModel,GetMbPackageInfoCommand>(
                        new GetMbPackageInfoCommand() { MbNodeId = mbNodeId }, m => m.ReturnMbPackageInfo);
                    if (info != null)
                    {
                        string nodeJson;
                        // The cache path depends on both the package id and its version, so a new
                        // version goes to a new file and is fetched again instead of reusing the
                        // old text.
                        var path = PathUtils.GetMbDataFilePath(info.MbId, info.MbVersion);
                        if (File.Exists(path))
                        {
                            // The cached file holds the text as downloaded, so both branches
                            // go through the same Decrypt call below.
                            nodeJson = File.ReadAllText(path, UTF8Encoding.UTF8);
                        }
                        else
                        {
                            // The download is synchronous and blocks the calling thread until the
                            // whole package has arrived.
                            using (var client = new System.Net.WebClient())
                            {
                                var data = client.DownloadData(info.MbDataUrl);
                                // The downloaded bytes are the package text already in the
                                // encrypted form, and the cache keeps them as they came, so the
                                // first download and a later cache read decrypt the same text.
                                nodeJson = UTF8Encoding.UTF8.GetString(data);


                                // The directory is created first so that `WriteAllText` does not
                                // fail on a first run, when the cache folder does not exist yet.
                                IOUtils.CreateDirectoryForFileIfNot(path);
                                File.WriteAllText(path, nodeJson, UTF8Encoding.UTF8);
                            }
                        }
                        
                
                        // The text is decrypted before JSON parsing. Only the `Nodes` list of the
                        // package is kept.
                        var nodes = JsonConvert.DeserializeObject<MbNodesModel>(SecurityHelper.Decrypt(nodeJson))?.Nodes;

                        // Every node in the package is appended, not just the one asked for, so
                        // later lookups for other nodes of the same package are answered from
                        // `_tempNodes` without touching the file.
                        _tempNodes.AddRange(nodes);
                        // Searched again after the append. If the package does not contain the id,
                        // node stays null.
                        node = _tempNodes.Find(m => m.Id == mbNodeId);

                    }
                    else
                    {
                        // With no package info there is nothing to load, so the id is written to
                        // the console and null is returned.
                        Console.WriteLine("MbNodeId:{0}", mbNodeId);
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Self nodes are looked up only in memory; there is no cache or download tier. A null
        /// `_selfNodes` gives null.
        /// </summary>
        private SelfMbNodeModel GetSelfNodeById(long nodeId)
        {
            return _selfNodes?.XFind(m => m.Id == nodeId);
        }

        /// <summary>
        /// The Show-All button starts hidden. The has-table tree gets its own root nodes because a
        /// WinForms TreeNode can belong to only one TreeView at a time.
        /// </summary>
        private void MbForm_Shown(object sender, EventArgs e)
        {
            ShowAllToolButton.Visible = false;

            _officeRootTreeNode = CreateOfficialNode();
            _selfRootTreeNode = CreateSelfRootNode();
            _baoYanDanMbRootTreeNode = CreateBaoYanDanMbRootNode();
            _originalRecordMbRootTreeNode = CreateOriginalRecordMbRootNode();
            
            _officeHasTableRootTreeNode = CreateOfficialNode();
            _selfHasTableRootTreeNode = CreateSelfRootNode();

            MbTreeView.Nodes.Add(_officeRootTreeNode);
            MbTreeView.Nodes.Add(_selfRootTreeNode);
            MbTreeView.Nodes.Add(_baoYanDanMbRootTreeNode);

            MBForHasTableTreeView.Nodes.Add(_officeHasTableRootTreeNode);
            MBForHasTableTreeView.Nodes.Add(_selfHasTableRootTreeNode);
            
            // The callback runs after the reload and checks whether the official root received any
            // children; a count of zero triggers the first-run flow.
            ReloadMbs(() =>
            {
                if (!(_officeRootTreeNode.Nodes?.Count > 0))
                {
                    ThreadUtils.Execute(this, _log, _commandSender, () =>
                    {
                        // Only managers are sent to the selection page. For other users the tree
                        // simply stays empty.
                        if (ClientLoginType.IsManager)
                        {
                            // This form's handler shows the selection page with `ShowDialog`, so
                            // the count below is checked again only after that dialog has closed.
                            _commandSender.Send(new ShowMbSelectCommand(){IsNullProject = true});

                            if (_officeRootTreeNode.Nodes?.Count > 0)
                            {
                                _commandSender.Send(new Commands.UnitProjects.ShowProjectSettingFormCommand(){IsNullProject = true});
                                // `Nodes[0]` is the official root, because it was the first root
                                // added to `MbTreeView`. The first non-folder node below it is
                                // expanded and made current.
                                var firstMBTable = GetFirstMbTable(this.MbTreeView.Nodes[0]);
                                firstMBTable.Expand();
                                this.MbTreeView.Nodes[0].EnsureVisible();
                                this.MbTreeView.SetCurrentNode(firstMBTable, false);
                            }
                           
                        }
                    });
                }
            });
        }
        /// <summary>
        /// The first official template table below the given node, depth first; null when there is
        /// none.
        /// </summary>
        private TreeNode GetFirstMbTable(TreeNode parentNode)
        {
            foreach (TreeNode node in parentNode.Nodes)
            {
                if (node.Tag is MbNodeModel model && model.NodeType != MbNodeType.Folder)
                {
                    return node;
                }
                var table = GetFirstMbTable(node);
                if (table != null)
                {
                    return table;
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps the tree's current node in step with the changed node, then loads its content.
        /// Focus is returned to the tree afterwards, so keyboard navigation continues there.
        /// </summary>
        private void MBTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            if (node == null)
            {
                return;
            }
            
            if (MbTreeView.CurrentNode != node)
            {
                MbTreeView.SetCurrentNode(node, false);
            }

            OpenNodeContent(node);

            if (!MbTreeView.Focused)
            {
                MbTreeView.Focus();
            }
        }
        private void MBTreeView_Enter(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The node type is read from whichever model the Tag holds; a node with any other Tag is
        /// ignored. Shi and Jian nodes open the add-table flow. Xiang, Bu and Zhi nodes ask for
        /// confirmation and then open the collection flow. Folder nodes do nothing, so the default
        /// expand or collapse still happens.
        /// </summary>
        private void MBTreeView_TreeNodeDoubleClick(TreeNode node, EventArgs args)
        {
            if (node == null)
            {
                return;
            }
            MbNodeType? nodeType;
            if (node.Tag is MbNodeModel)
            {
                nodeType = ((MbNodeModel)node.Tag).NodeType;
            }
            else if (node.Tag is SelfMbNodeModel)
            {
                nodeType = ((SelfMbNodeModel)node.Tag).NodeType;
            }
            else
            {
                return;
            }

            switch (nodeType)
            {
                case MbNodeType.Folder:
                    break;
                case MbNodeType.Shi:
                case MbNodeType.Jian:
                    if (!ClientLoginType.ReadOnly)
                    {
                        ThreadUtils.Execute(this, _log, _commandSender, () =>
                        {
                            _commandSender.Send(new ShowAddTableCommand());
                        });

                        // A double click also toggles the node. These flags let `BeforeCollapse`
                        // or `BeforeExpand` cancel that one toggle, so the node stays as it was.
                        _stopCurrentMBNodeCollapseOrExpandOnce = true;
                        _stopCurrentMBNodeCollapseOrExpandOnce2 = true;
                    }

                    break;
                case MbNodeType.Xiang:
                case MbNodeType.Bu:
                case MbNodeType.Zhi:
                    if (!ClientLoginType.ReadOnly)
                    {
                        // The collection flow starts only when the user presses OK. The flags
                        // below are set whatever the answer, because the double click toggles the
                        // node either way.
                        if (MessageBox.Show(this, "是否生成新的汇总表", "提示", MessageBoxButtons.OKCancel) ==
                            DialogResult.OK)
                        {
                            ThreadUtils.Execute(this, _log, _commandSender, () =>
                            {
                                _commandSender.Send(new ShowBuildCollectionCommand());
                            });
                        }

                        _stopCurrentMBNodeCollapseOrExpandOnce = true;
                        _stopCurrentMBNodeCollapseOrExpandOnce2 = true;
                    }

                    break;
            }
        }
        /// <summary>
        /// Opens the current node inside a progress form. Nothing happens when there is no current
        /// node, or when it is the node held in `_centerFormOpenNode`.
        /// </summary>
        private void MbTreeView_Click(object sender, EventArgs e)
        {
            var node = MbTreeView.CurrentNode;
            if (node == null)
            {
                return;
            }

            if (node == _centerFormOpenNode)
            {
                return;
            }

            ProgressTaskForm.Start("打开模板", false, (progress, token, form) =>
            {
                // A progress value of -1 is passed while the content loads, and 100 once it is
                // done.
                progress(-1, "");
                OpenNodeContent(node);

                // Focus is set through `Invoke` so that it runs on the form's thread, whatever
                // thread the task callback uses.
                this.Invoke(() =>
                {
                    if (!MbTreeView.Focused)
                    {
                        MbTreeView.Focus();
                    }
                });

                progress(100, "");
            }, null, null, null, _log, 500);
        }
        /// <summary>
        /// The flag is one-shot. It cancels exactly one collapse and is cleared at once, so the
        /// next collapse or expand behaves normally.
        /// </summary>
        private void MBTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (_stopCurrentMBNodeCollapseOrExpandOnce)
            {
                e.Cancel = true;
                _stopCurrentMBNodeCollapseOrExpandOnce = false;
            }
        }
        /// <summary>
        /// Uses the same one-shot flag as `BeforeCollapse`, so only the first of the two events to
        /// arrive is cancelled.
        /// </summary>
        private void MBTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (_stopCurrentMBNodeCollapseOrExpandOnce)
            {
                e.Cancel = true;
                _stopCurrentMBNodeCollapseOrExpandOnce = false;
            }
        }
        private void AddTableMenu_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowAddTableCommand());
        }
        private void CollectionMenu_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowBuildCollectionCommand());
        }
        /// <summary>
        /// Read-only users never see the menu. For everyone else, every item is hidden first and
        /// then only the items that fit the current node are shown. A Folder node, an unknown Tag
        /// or no current node cancels the menu. A root node for a non-manager falls through to the
        /// Tag checks.
        /// </summary>
        private void MBMenu_Opening(object sender, CancelEventArgs e)
        {
            if (ClientLoginType.ReadOnly)
            {
                if (e != null)
                {
                    e.Cancel = true;
                }
                return;
            }

            var node = MbTreeView.CurrentNode;
            if (node == null)
            {
                e.Cancel = true;
                return;
            }

            AddToTemplateToolStripMenuItem.Visible = false;
            AddTableMenu.Visible = false;
            CollectionMenu.Visible = false;
            AddOfficialMbMenuItem.Visible = false;
            ManageSelfMbMenuItem.Visible = false;
            ManageSelfBYDMbMenuItem.Visible = false;
            if (node == _officeRootTreeNode && ClientLoginType.IsManager)
            {
                AddOfficialMbMenuItem.Visible = true;
            }
            else if (node == _selfRootTreeNode && ClientLoginType.IsManager)
            {
                ManageSelfMbMenuItem.Visible = true;
            }
            else if (node == _baoYanDanMbRootTreeNode && ClientLoginType.IsManager)
            {
                ManageSelfBYDMbMenuItem.Visible = true;
            }
            else if (node.Tag is MbNodeModel)
            {
                var submodel = (MbNodeModel)node.Tag;

                if (submodel.NodeType == MbNodeType.Folder)
                {
                    e.Cancel = true;
                    return;
                }

                if (ClientLoginType.IsManager)
                {
                    AddToTemplateToolStripMenuItem.Visible = true;

                }
                // The two items are mutually exclusive. Static table types get Collection, and
                // every other type gets Add Table.
                AddTableMenu.Visible= !MbNodeUtils.IsStaticTable(submodel.NodeType);
                CollectionMenu.Visible= MbNodeUtils.IsStaticTable(submodel.NodeType);

            }
            else if (node.Tag is SelfMbNodeModel)
            {
                var submodel = (SelfMbNodeModel)node.Tag;

                if (submodel.NodeType == MbNodeType.Folder)
                {
                    e.Cancel = true;
                    return;
                }


                // Self template nodes follow the same split but never show `AddToTemplate`; that
                // item is offered only for official nodes and managers.
                AddTableMenu.Visible = !MbNodeUtils.IsStaticTable(submodel.NodeType);
               
                CollectionMenu.Visible = MbNodeUtils.IsStaticTable(submodel.NodeType);
               


            }
            else
            {
                e.Cancel = true;
            }
        }
        private void AddToolButton_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowMbSelectCommand());
        }
        private void ExpandTreeNodeButton_Click(object sender, EventArgs e)
        {
            MbTreeView?.CurrentNode?.ExpandAll();
        }
        private void CollapseTreeNodeButton_Click(object sender, EventArgs e)
        {
            MbTreeView?.CurrentNode?.Collapse();
        }
        private void SearchToolButton_Click(object sender, EventArgs e)
        {
            OpenSearchForm();
        }
        /// <summary>
        /// The button's own text holds the panel state. The first caption opens the has-table
        /// panel, switches `_fillType` to HadTable and reloads that tree. The other caption
        /// notifies the view and collapses the panel again, leaving `_fillType` unchanged.
        /// </summary>
        private void HadTableToolButton_Click(object sender, EventArgs e)
        {
            if (HadTableToolButton.Text == "已做")
            {
                _commandSender.Send(new ShowHasTableCommand());

                MBSplitContainer.Panel2Collapsed = false;
                HadTableToolButton.Text = "关闭已做";
                _fillType = FillType.HadTable;
                ReloadHasTableMbs(() => false);

            }
            else
            {
                _commandSender.Send(new ShowHasTableCommand() { HasTable = false });
                MBSplitContainer.Panel2Collapsed = true;

                HadTableToolButton.Text = "已做";
            }
            
        }
        /// <summary>
        /// Closes the info view, refills the tree with every template, expands both roots and
        /// scrolls to the top. It then swaps the toolbar back to the Search and HadTable buttons.
        /// </summary>
        private void ShowAllToolButton_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new CloseInfoCommand());

            FillMb(FillType.All);

            _officeRootTreeNode.Expand();
            _selfRootTreeNode.Expand();

            _officeRootTreeNode.EnsureVisible();
            MbTreeView.AutoScrollOffset = new Point(0, 0);

            ShowAllToolButton.Visible = false;
            SearchToolButton.Visible = true;
            HadTableToolButton.Visible = true;
        }
        /// <summary>
        /// After reloading, an open has-table panel is closed and the button caption reset.
        /// Otherwise the panel would show results that no longer match the reloaded tree.
        /// </summary>
        private void ReloadToolButton_Click(object sender, EventArgs e)
        {
            ReloadMbs();
            if (!MBSplitContainer.Panel2Collapsed)
            {
                _commandSender.Send(new ShowHasTableCommand() { HasTable = false,IsMbMode = true });
                MBSplitContainer.Panel2Collapsed = true;

                HadTableToolButton.Text = "已做";
            }
         

        }
        private void AddOfficialMbMenuItem_Click(object sender, EventArgs e)
        {
            _commandSender.Send(new ShowMbSelectCommand());
        }
        private void ManageSelfMbMenuItem_Click(object sender, EventArgs e)
        {
            ShowUserTableManager(Manager.UserTableMbManager);
        }
        private void ManageSelfBYDMbMenuItem_Click(object sender, EventArgs e)
        {
            ShowUserTableManager(Manager.BaoYanDanMbManager);
        }
        private void ManageSelfOriginalRecordMbMenuItem_Click(object sender, EventArgs e)
        {
            ShowUserTableManager(Manager.OriginalRecordMbManager);
        }
        /// <summary>
        /// Mirrors a selection in the has-table tree onto the same node in `MbTreeView`. A node
        /// without a Tag is matched by its text. Any other node is matched by type and id. Only the
        /// first match is used.
        /// </summary>
        private void MBForHasTableTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            if (node == null)
            {
                return;
            }

            if (node.Tag == null)
            {
                foreach (var nodeItem in TreeNodeUtils.GetAllNodes(MbTreeView))
                {
                    // Text matching takes the first untagged node with equal text, so two untagged
                    // nodes with the same text cannot be told apart here.
                    if (nodeItem.Tag == null && nodeItem.Text == node.Text)
                    {
                        MbTreeView.SetCurrentNode(nodeItem, true);
                        nodeItem.EnsureVisible();

                        break;
                    }
                }

                return;
            }

            // The ids of MbModel, MbNodeModel and SelfMbNodeModel are compared only against a node
            // of the same Tag type. If the Tag is none of these, no node matches.
            var filterId = 0L;

            if (node.Tag is MbModel)
            {
                filterId = ((MbModel)node.Tag).MbId;
            }
            else if (node.Tag is MbNodeModel)
            {
                filterId = ((MbNodeModel)node.Tag).Id;
            }
            else if (node.Tag is SelfMbNodeModel)
            {
                filterId = ((SelfMbNodeModel)node.Tag).Id;
            }

            foreach (var nodeItem in TreeNodeUtils.GetAllNodes(MbTreeView))
            {
                if (node.Tag is MbModel && nodeItem.Tag is MbModel && ((MbModel)nodeItem.Tag).MbId == filterId)
                {
                    MbTreeView.SetCurrentNode(nodeItem, true);
                    nodeItem.EnsureVisible();

                    break;
                }
                else if (node.Tag is MbNodeModel && nodeItem.Tag is MbNodeModel && ((MbNodeModel)nodeItem.Tag).Id == filterId)
                {
                    MbTreeView.SetCurrentNode(nodeItem, true);
                    nodeItem.EnsureVisible();

                    break;
                }
                else if (node.Tag is SelfMbNodeModel && nodeItem.Tag is SelfMbNodeModel && ((SelfMbNodeModel)nodeItem.Tag).Id == filterId)
                {
                    MbTreeView.SetCurrentNode(nodeItem, true);
                    nodeItem.EnsureVisible();

                    break;
                }
            }
        }
        /// <summary>
        /// Official nodes take their cell data through `CellInfoId`, and self nodes through
        /// `CellFileId`. When the node or its id is missing, `ReturnCellData` is left as it was.
        /// </summary>
        void ICommandHandler<GetMbNodeCellDataCommand>.Handle(GetMbNodeCellDataCommand command)
        {
            if (command.OfficialMb)
            {
                // Can trigger a package download when the node is in neither in-memory list.
                var node = GetOfficialNodeById(command.MbNodeId);
                if (node?.CellInfoId != null)
                {
                    command.ReturnCellData = GetCellData(node.CellInfoId.Value);
                }
            }
            else
            {
                var node = GetSelfNodeById(command.MbNodeId);
                if (node?.CellFileId != null)
                {
                    command.ReturnCellData = GetSelfCellData(node.CellFileId.Value);
                }
            }
        }
        /// <summary>
        /// Builds the selection page address from the URL returned by the bus. A null-project
        /// request appends `?IsNullProject=True`, since a bool formats as "True". The page runs in
        /// a modal browser that is disposed when it closes.
        /// </summary>
        void ICommandHandler<ShowMbSelectCommand>.Handle(ShowMbSelectCommand command)
        {
            var url = _commandSender.SendAndGetResult<string, GetMbsPageCommand>(new GetMbsPageCommand(),
                m => m.ReturnUrl);

            var isNullProject = command.IsNullProject;
            if (isNullProject )
            {
                url += $"?IsNullProject={isNullProject}";
            }
       
            using (var browser = new WebBrowserForm(url))
            {
                // The callback given to the script executer reloads the tree and closes an open
                // has-table panel. These are the same steps as the reload button, so a template
                // picked on the page appears at once.
                var scripter = new MbSelectPageBrowserScriptExecuter(browser, () =>
                {
                    ReloadMbs();

                    if (!MBSplitContainer.Panel2Collapsed)
                    {
                        _commandSender.Send(new ShowHasTableCommand() { HasTable = false, IsMbMode = true });
                        MBSplitContainer.Panel2Collapsed = true;

                        HadTableToolButton.Text = "已做";
                    }
                });
                browser.SetObjectForScripting(scripter);
                browser.CloseFormWhenEsc = true;
                browser.Text = "选择模板";
                // A null-project request gets a shorter window, 1000 by 395, instead of 1000 by
                // 600.
                if (isNullProject)
                {
                    browser.Size = new Size(1000, 395);
                }
                else
                {
                    browser.Size = new Size(1000, 600);
                }
                
                browser.StartPosition = FormStartPosition.CenterScreen;
                browser.ShowDialog(this);
            }
        }
       
        void ICommandHandler<GetOfficialMbNodeCommand>.Handle(GetOfficialMbNodeCommand command)
        {
           // Goes through the full three-tier lookup, so answering this command may read the cache
           // file or download a package.
           command.ReturnNode=GetOfficialNodeById(command.MbNodeId);
        }

        /// <summary>
        /// Wraps the found node in a `UniteMbNodeModel`, so callers get one shape for both official
        /// and self nodes. `ReturnInfo` stays unset when the id is not found.
        /// </summary>
        void ICommandHandler<GetMbNodeInfoCommand>.Handle(GetMbNodeInfoCommand command)
        {
            if (command.OfficialMb)
            {
                var node = GetOfficialNodeById(command.MbNodeId);
                if (node != null)
                {
                    command.ReturnInfo = UniteMbNodeModel.FromOfficialMbNode(node);
                }
            }
            else
            {
                var node = GetSelfNodeById(command.MbNodeId);
                if (node != null)
                {
                    command.ReturnInfo = UniteMbNodeModel.FromSelfMbNode(node);
                }
            }
        }
    }
}
