/*
 * Keeps the project's table-package tree and answers the bus commands and events about it.
 * ReloadPackages fetches every package, swaps _packages, and rebuilds the tree inside Invoke while
 * keeping the current node. A package's tables are added on first expand, in place of a
 * placeholder child. Selecting a node sets _currentPackage and _currentMbNode and publishes
 * ChangePackageNodeEvent. Editing actions ask the user in modal dialogs on the UI thread, then
 * send the command and reload through ThreadUtils.Execute.
 */
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 表格包树（MbForm 的对应窗体）：工程的表格包，子包在上级包下，包内的表格在包下。
    /// 选中节点时发出 ChangePackageNodeEvent，资料窗体据此显示该包的工序。
    /// </summary>
    public partial class TablePackageForm : Form,
        ICommandHandler<Commands.TablePackage.GetCurrentTablePackageCommand>,
        ICommandHandler<Commands.TablePackage.LoadDataIfNotCommand>,
        ICommandHandler<Commands.TablePackage.RefreshDataCommand>,
        ICommandHandler<Commands.TablePackage.ShowPackageNodeByIdCommand>,
        ICommandHandler<Commands.TablePackage.StartAddingPackageCommand>,
        ICommandHandler<GetCurrentPackageItemsCommand>,
        ICommandHandler<GetTablePackageHasTableCommand>,
        IEventHandler<ChangeTablePackageUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        IEventHandler<OpenSearchFormEvent>
    {
        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;
        private readonly ILogFactory _logFactory;
        private readonly ILog _log;

        // Replaced as a whole on every load, so handlers on other threads read one consistent list.
        private List<TablePackageModel> _packages = new List<TablePackageModel>();
        /// <summary>
        /// Set on the first load, so LoadDataIfNot fetches only once; explicit refreshes call
        /// ReloadPackages directly.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// The package of the current node, or the parent package when a table node is current. It
        /// is null when no node is current.
        /// </summary>
        private TablePackageModel _currentPackage;
        /// <summary>
        /// Non-null only while a table node under a package is current.
        /// </summary>
        private UniteMbNodeModel _currentMbNode;
        /// <summary>
        /// The last search text, offered as the default in the next search.
        /// </summary>
        private string _searchKeywords;

        public TablePackageForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            this.InitializeComponent();

            this._commandSender = commandSender;
            this._eventPublisher = eventPublisher;
            this._logFactory = logFactory;
            this._log = logFactory.Create<TablePackageForm>();

            // Read-only logins can neither change packages nor build records from them.
            if (ClientLoginType.ReadOnly)
            {
                // PackageMenu_Opening also cancels the menu for this login.
                this.PackageMenu.Enabled = false;
                this.AddToolButton.Enabled = false;
            }
        }

        #region 命令与事件处理

        void ICommandHandler<Commands.TablePackage.GetCurrentTablePackageCommand>.Handle(Commands.TablePackage.GetCurrentTablePackageCommand command)
        {
            // Returns the field as it stands, which is null before any node has been chosen.
            command.ReturnValue = _currentPackage;
        }

        void ICommandHandler<Commands.TablePackage.LoadDataIfNotCommand>.Handle(Commands.TablePackage.LoadDataIfNotCommand command)
        {
            LoadDataIfNot();
        }

        void ICommandHandler<Commands.TablePackage.RefreshDataCommand>.Handle(Commands.TablePackage.RefreshDataCommand command)
        {
            // A plain reload keeps the current package or table node when it still exists.
            ReloadPackages();
        }

        /// <summary>
        /// Packages and folders are both table-package nodes with ids from one sequence, so the id
        /// alone finds the node; it becomes the current node, which tells the listeners.
        /// </summary>
        void ICommandHandler<Commands.TablePackage.ShowPackageNodeByIdCommand>.Handle(Commands.TablePackage.ShowPackageNodeByIdCommand command)
        {
            this.Invoke(() =>
            {
                // An unknown id leaves the current node unchanged.
                var node = FindPackageNode(command.NodeId);
                if (node != null)
                {
                    PackageTreeView.SetCurrentNode(node, true);
                }
            });
        }

        /// <summary>
        /// Building records from a package is turned off while a package is being built and back on after it.
        /// </summary>
        void ICommandHandler<Commands.TablePackage.StartAddingPackageCommand>.Handle(Commands.TablePackage.StartAddingPackageCommand command)
        {
            this.Invoke(() =>
            {
                // Only the item that builds records from a package is switched.
                AddInfoPackageMenuItem.Enabled = command.Enabled;
            });
        }

        /// <summary>
        /// The current package's tables as template nodes; an empty list when no package is selected.
        /// </summary>
        void ICommandHandler<GetCurrentPackageItemsCommand>.Handle(GetCurrentPackageItemsCommand command)
        {
            // Each item is looked up again through GetMbNodeInfoCommand on every call.
            command.ReturnCurrentPackageItems = GetPackageItems(_currentPackage);
        }

        /// <summary>
        /// The packages that records of the open unit project were built from, with all their
        /// ancestors, so the caller can build the tree down to each used package.
        /// </summary>
        void ICommandHandler<GetTablePackageHasTableCommand>.Handle(GetTablePackageHasTableCommand command)
        {
            // Takes a local copy, so a reload that swaps _packages during the walk cannot mix two
            // lists.
            var packages = _packages;
            // A null id list leaves every package unused, which gives an empty result.
            var usedIds = _commandSender.SendAndGetResult<List<long>, GetInfoTablePackageIdsCommand>(new GetInfoTablePackageIdsCommand(), m => m.ReturnTablePackageIds);
            var result = new List<TablePackageModel>();
            foreach (var package in packages.Where(m => usedIds?.Contains(m.Id) ?? false))
            {
                // Walks from each used package up to its root and stops early at a package already
                // collected. For example, used C under B under root A adds C, B, A; a second used
                // package D under B then adds only D.
                for (var p = package; p != null && !result.Contains(p); p = packages.FirstOrDefault(m => m.Id == p.ParentId))
                {
                    result.Add(p);
                }
            }
            // Filters _packages instead of returning result, so the loaded order is kept rather
            // than the child-before-parent order of the walk.
            command.ReturnTablePackages = packages.Where(result.Contains).ToList();
        }

        void IEventHandler<ChangeTablePackageUsedCountEvent>.Handle(ChangeTablePackageUsedCountEvent @event)
        {
            this.Invoke(() =>
            {
                var node = FindPackageNode(@event.Id);
                if (node != null)
                {
                    // The text is rebuilt, which asks the server again for the used count.
                    node.Text = GetPackageText((TablePackageModel)node.Tag);
                }
            });
        }

        void IEventHandler<RefreshDataEvent>.Handle(RefreshDataEvent @event)
        {
            // Events for any other view mode are ignored.
            if (@event.Mode == RefreshDataEvent.ViewMode.Package)
            {
                ReloadPackages();
            }
        }

        void IEventHandler<OpenSearchFormEvent>.Handle(OpenSearchFormEvent @event)
        {
            if (@event.Mode == OpenSearchFormEvent.ViewMode.Package)
            {
                this.Invoke(() =>
                {
                    OpenSearchForm();
                });
            }
        }

        #endregion

        #region 加载

        private void LoadDataIfNot()
        {
            if (!_loaded)
            {
                ReloadPackages();
            }
        }

        /// <summary>
        /// Loads all packages of the project and rebuilds the tree. The node of selectId, or else the
        /// node that was current, becomes current again (with the reloaded model); when it is gone,
        /// no node is current.
        /// </summary>
        private void ReloadPackages(long? selectId = null)
        {
            // The list is fetched before Invoke, so the request does not run on the UI thread. A
            // null reply becomes an empty list, and _loaded is set even then.
            _packages = _commandSender.SendAndGetResult(new GetAllTablePackageCommand(), m => m.ReturnList) ?? new List<TablePackageModel>();
            _loaded = true;
            this.Invoke(() =>
            {
                // selectId takes precedence over the earlier package. The earlier table node is
                // kept only when no selectId was given, so after an add, rename or move the
                // package node itself becomes current.
                var packageId = selectId ?? _currentPackage?.Id;
                var mbNode = selectId.HasValue ? null : _currentMbNode;
                PackageTreeView.BeginUpdate();
                // Clearing also drops every filled table node, so each package returns to a
                // placeholder until it is expanded again.
                PackageTreeView.Nodes.Clear();
                AddPackageNodes(PackageTreeView.Nodes, null);
                PackageTreeView.EndUpdate();
                if (!packageId.HasValue)
                {
                    // Nothing was current and nothing was asked for, so no node is made current.
                    return;
                }
                var node = FindPackageNode(packageId.Value);
                if (node != null && mbNode != null)
                {
                    // Expanding raises BeforeExpand, which fills the table nodes so the earlier
                    // table node can be found among them.
                    node.Expand();
                    // Both Id and OfficialMb must match. When the table is gone, the package node
                    // is used instead.
                    node = node.Nodes.Cast<TreeNode>().FirstOrDefault(m => m.Tag is UniteMbNodeModel item && item.Id == mbNode.Id && item.OfficialMb == mbNode.OfficialMb) ?? node;
                }
                // node is null here when the package no longer exists.
                PackageTreeView.SetCurrentNode(node, true);
            });
        }

        private void AddPackageNodes(TreeNodeCollection nodes, long? parentId)
        {
            // Children of parentId are ordered by SortNo, with ties broken by Id. Called with null
            // for the roots and then with each package's id, so a package whose ParentId matches
            // no loaded package never appears.
            foreach (var package in _packages.Where(m => m.ParentId == parentId).OrderBy(m => m.SortNo).ThenBy(m => m.Id))
            {
                // The key "tablepackage_{id}" lets FindPackageNode locate the node at any depth.
                var node = nodes.Add(GetPackageTreeNodeName(package.Id), GetPackageText(package));
                node.Tag = package;
                if (package.PlannedCompletionDate.HasValue)
                {
                    // The tooltip shows the date only.
                    node.ToolTipText = "计划完成日期：" + package.PlannedCompletionDate.Value.ToString("yyyy-MM-dd");
                }
                AddPackageNodes(node.Nodes, package.Id);
                // The tables are filled in on first expanding (FillItemNodes): by then the template
                // tree that names them has loaded.
                if (package.Items?.Count > 0)
                {
                    // The placeholder has no Tag, which is how FillItemNodes tells it apart. It
                    // also gives the node an expand sign before its tables load.
                    node.Nodes.Add(new TreeNode("..."));
                }
            }
        }

        private void FillItemNodes(TreeNode packageNode)
        {
            // Sub-package nodes carry a Tag, so they are never taken for the placeholder. Once it
            // is removed, later expansions return here without fetching again.
            var placeholder = packageNode.Nodes.Cast<TreeNode>().FirstOrDefault(m => m.Tag == null);
            if (placeholder == null)
            {
                return;
            }
            packageNode.Nodes.Remove(placeholder);
            // Tables are added after the sub-package nodes, so they sit below them.
            foreach (var item in GetPackageItems((TablePackageModel)packageNode.Tag))
            {
                packageNode.Nodes.Add(new TreeNode(item.Title) { Tag = item });
            }
        }

        /// <summary>
        /// The package's tables as template nodes; a table whose template node is not loaded is left out.
        /// </summary>
        private List<UniteMbNodeModel> GetPackageItems(TablePackageModel package)
        {
            var result = new List<UniteMbNodeModel>();
            // A null package (no selection) or a package with null Items gives an empty list.
            if (package?.Items == null)
            {
                return result;
            }
            foreach (var item in package.Items)
            {
                // One request is sent per item, and a null reply drops that table.
                var node = _commandSender.SendAndGetResult(new GetMbNodeInfoCommand { OfficialMb = item.OfficialMb, MbNodeId = item.MbNodeId }, m => m.ReturnInfo);
                if (node != null)
                {
                    result.Add(node);
                }
            }
            return result;
        }

        /// <summary>
        /// The name, and the number of record packages built from it when there are any: "基础(2)".
        /// </summary>
        private string GetPackageText(TablePackageModel package)
        {
            // One request is sent per package, so building the tree costs one count request for
            // each package node.
            var count = _commandSender.SendAndGetResult<int, GetTablePackageUsedCountCommand>(new GetTablePackageUsedCountCommand { TablePackeageId = package.Id }, m => m.ReturnCount);
            return count > 0 ? $"{package.Name}({count})" : package.Name;
        }

        private static string GetPackageTreeNodeName(long id)
        {
            // For example, id 42 gives "tablepackage_42".
            return $"tablepackage_{id}";
        }

        private TreeNode FindPackageNode(long id)
        {
            // Searches all levels and returns the first match, or null when none is found.
            return PackageTreeView.Nodes.Find(GetPackageTreeNodeName(id), true).FirstOrDefault();
        }

        #endregion

        #region 表格包操作

        internal long AddPackage(long? parentId, string name, List<AddTablePackageCommand.ItemModel> items)
        {
            // The new package goes last among its siblings: sort numbers 1, 3, 4 give 5, and no
            // siblings give 1.
            var siblings = _packages.Where(m => m.ParentId == parentId).ToList();
            var id = _commandSender.SendAndGetResult(new AddTablePackageCommand
            {
                ParentId = parentId,
                Name = name,
                SortNo = siblings.Count > 0 ? siblings.Max(m => m.SortNo) + 1 : 1,
                Items = items ?? new List<AddTablePackageCommand.ItemModel>()
            }, m => m.ReturnId);
            // Reloading with the new id makes the new package current.
            ReloadPackages(id);
            return id;
        }

        internal void RenamePackage(TablePackageModel package, string name)
        {
            _commandSender.Send(new UpdateTablePackageNameCommand { Id = package.Id, Name = name });
            ReloadPackages(package.Id);
        }

        /// <summary>
        /// The server deletes the package with its sub-packages.
        /// </summary>
        internal void DeletePackage(TablePackageModel package)
        {
            _commandSender.Send(new DeleteTablePackageCommand { Id = package.Id });
            // No id is passed, so the earlier current node is kept if it still exists.
            ReloadPackages();
        }

        // The moving commands name the table package's id InfoPackageId, as the API does.
        internal void UpPackage(TablePackageModel package)
        {
            _commandSender.Send(new UpTablePackageCommand { InfoPackageId = package.Id });
            ReloadPackages(package.Id);
        }

        internal void DownPackage(TablePackageModel package)
        {
            _commandSender.Send(new DownTablePackageCommand { InfoPackageId = package.Id });
            ReloadPackages(package.Id);
        }

        internal void UpGradePackage(TablePackageModel package)
        {
            _commandSender.Send(new UpGradeTablePackageCommand { InfoPackageId = package.Id });
            ReloadPackages(package.Id);
        }

        internal void DownGradePackage(TablePackageModel package)
        {
            _commandSender.Send(new DownGradeTablePackageCommand { InfoPackageId = package.Id });
            ReloadPackages(package.Id);
        }

        internal void SetPlannedCompletionDate(List<TablePackageModel> packages, DateTime? date)
        {
            // One command carries every id and the single date, and a null date is sent as it is.
            _commandSender.Send(new Commands.TablePackage.SetBatchPlannedCompletionDateCommand { Ids = packages.Select(m => m.Id).ToList(), PlannedCompletionDate = date });
            ReloadPackages();
        }

        #endregion

        #region 界面

        private void TablePackageForm_Shown(object sender, EventArgs e)
        {
            // The first load runs through ThreadUtils.Execute rather than inline in the Shown
            // handler.
            ThreadUtils.Execute(this, _log, _commandSender, LoadDataIfNot);
        }

        private void PackageTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            // Aligns CurrentNode with the node the tree reports when the two differ.
            if (node != null && PackageTreeView.CurrentNode != node)
            {
                PackageTreeView.SetCurrentNode(node, false);
            }
            _currentMbNode = node?.Tag as UniteMbNodeModel;
            // For a table node, the package is its parent's Tag; for a package node, it is its own
            // Tag. A null node gives null for both.
            _currentPackage = (_currentMbNode != null ? node.Parent : node)?.Tag as TablePackageModel;
            // Published on every change, including when the selection becomes null, stamped with
            // the time of the change.
            _eventPublisher.Publish(new ChangePackageNodeEvent { DateTime = DateTime.Now, Package = _currentPackage, MbNode = _currentMbNode });
        }

        private void PackageTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only package nodes can hold the placeholder.
            if (e.Node.Tag is TablePackageModel)
            {
                FillItemNodes(e.Node);
            }
        }

        /// <summary>
        /// Without a current node only a new root package can be made; a table node offers only building records.
        /// </summary>
        private void PackageMenu_Opening(object sender, CancelEventArgs e)
        {
            // A read-only login never sees the menu.
            if (ClientLoginType.ReadOnly)
            {
                e.Cancel = true;
                return;
            }
            // isPackage is false on a table node even though _currentPackage is set, so only the
            // item that builds records shows there.
            var isPackage = PackageTreeView.CurrentNode?.Tag is TablePackageModel;
            // The item for a new root package is never hidden, so with no current node it is the
            // only choice.
            AddInfoPackageMenuItem.Visible = toolStripSeparator1.Visible = _currentPackage != null;
            foreach (var item in new ToolStripItem[] { AddChildPackageMenuItem, RenameMenuItem, DeleteMenuItem, toolStripSeparator2, UpMenuItem, DownMenuItem, UpGradeMenuItem, DownGradeMenuItem, toolStripSeparator3, PlannedCompletionDateMenuItem })
            {
                item.Visible = isPackage;
            }
        }

        private void AddInfoPackageMenuItem_Click(object sender, EventArgs e)
        {
            if (_currentPackage != null)
            {
                // The whole package is passed, not the selected table.
                _commandSender.Send(new ShowAddPackageCommand { TablePackage = _currentPackage });
            }
        }

        private void AddPackageMenuItem_Click(object sender, EventArgs e)
        {
            ShowAddPackage(null);
        }

        private void AddChildPackageMenuItem_Click(object sender, EventArgs e)
        {
            // SelectedPackage is null on a table node, but the menu hides this item there.
            ShowAddPackage(SelectedPackage()?.Id);
        }

        /// <summary>
        /// Asks for the name, then for the package's tables among the loaded templates.
        /// </summary>
        private void ShowAddPackage(long? parentId)
        {
            // Both dialogs run on the UI thread, and only the add itself goes through
            // ThreadUtils.Execute.
            var name = AskName(parentId.HasValue ? "新建子表格包" : "新建表格包", "");
            if (name == null)
            {
                return;
            }
            List<AddTablePackageCommand.ItemModel> items;
            using (var dialog = new SelectTablesDialog(_commandSender))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                // Cancelling either dialog creates nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The items are read before the dialog is disposed.
                items = dialog.ReturnItems;
            }
            ThreadUtils.Execute(this, _log, _commandSender, () => AddPackage(parentId, name, items));
        }

        private void RenameMenuItem_Click(object sender, EventArgs e)
        {
            var package = SelectedPackage();
            // With no package selected, no dialog is shown.
            var name = package == null ? null : AskName("重命名", package.Name);
            if (name != null)
            {
                ThreadUtils.Execute(this, _log, _commandSender, () => RenamePackage(package, name));
            }
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            var package = SelectedPackage();
            if (package == null)
            {
                return;
            }
            // Only code "1" deletes; Escape or any other choice does nothing.
            var result = MessageDialog.ShowMessageAndGetResultCode(this, $"确定删除表格包“{package.Name}”及其下级？", new MessageDialog.ButtonItem[]
            {
                new MessageDialog.ButtonItem { Code = "1", Text = "删除" },
                new MessageDialog.ButtonItem { Code = "2", Text = "取消", Key = Keys.Escape }
            });
            if (result == "1")
            {
                ThreadUtils.Execute(this, _log, _commandSender, () => DeletePackage(package));
            }
        }

        private void UpMenuItem_Click(object sender, EventArgs e)
        {
            ExecuteOnSelected(UpPackage);
        }

        private void DownMenuItem_Click(object sender, EventArgs e)
        {
            ExecuteOnSelected(DownPackage);
        }

        private void UpGradeMenuItem_Click(object sender, EventArgs e)
        {
            ExecuteOnSelected(UpGradePackage);
        }

        private void DownGradeMenuItem_Click(object sender, EventArgs e)
        {
            ExecuteOnSelected(DownGradePackage);
        }

        /// <summary>
        /// Sets one date on every selected package; the dialog starts from the current package's date.
        /// </summary>
        private void PlannedCompletionDateMenuItem_Click(object sender, EventArgs e)
        {
            // Every selected package node is used and table nodes are skipped. The default date
            // comes from the current package when it is one, otherwise from the first selected
            // package.
            var packages = PackageTreeView.SelectedNodes.Select(m => m.Tag).OfType<TablePackageModel>().ToList();
            if (packages.Count == 0)
            {
                return;
            }
            using (var dialog = new PlannedCompletionDateDialog(SelectedPackage()?.PlannedCompletionDate ?? packages[0].PlannedCompletionDate))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    var date = dialog.ReturnDate;
                    // The date is captured before the dialog is disposed.
                    ThreadUtils.Execute(this, _log, _commandSender, () => SetPlannedCompletionDate(packages, date));
                }
            }
        }

        private void ExpandTreeNodeButton_Click(object sender, EventArgs e)
        {
            // Nothing happens without a current node.
            PackageTreeView?.CurrentNode?.ExpandAll();
        }

        private void CollapseTreeNodeButton_Click(object sender, EventArgs e)
        {
            PackageTreeView?.CurrentNode?.Collapse();
        }

        private void SearchToolButton_Click(object sender, EventArgs e)
        {
            OpenSearchForm();
        }

        private void ReloadToolButton_Click(object sender, EventArgs e)
        {
            ThreadUtils.Execute(this, _log, _commandSender, () => ReloadPackages());
        }

        /// <summary>
        /// Finds the next package after the current node whose name holds the keywords, from the top
        /// again after the last one.
        /// </summary>
        private void OpenSearchForm()
        {
            var keywords = AskName("查找表格包", _searchKeywords);
            if (string.IsNullOrWhiteSpace(keywords))
            {
                return;
            }
            _searchKeywords = keywords;
            // Only package nodes are searched; any loaded table nodes are left out.
            var nodes = TreeNodeUtils.GetAllNodes(PackageTreeView).FindAll(m => m.Tag is TablePackageModel);
            // When the current node is a table node or there is none, IndexOf gives -1, so start
            // is 0 and the search begins at the first package.
            var start = nodes.IndexOf(PackageTreeView.CurrentNode) + 1;
            // Rotates the list to begin after the current package and wrap around. For example,
            // with 5 packages and the current one at index 3, the order checked is 4, 0, 1, 2, 3,
            // with the current package last. Contains is ordinal and case-sensitive.
            var found = nodes.Skip(start).Concat(nodes.Take(start)).FirstOrDefault(m => ((TablePackageModel)m.Tag).Name?.Contains(keywords) == true);
            if (found == null)
            {
                MessageBox.Show(this, $"没有名称含“{keywords}”的表格包", "提示");
                return;
            }
            PackageTreeView.SetCurrentNode(found, true);
        }

        private TablePackageModel SelectedPackage()
        {
            return PackageTreeView.CurrentNode?.Tag as TablePackageModel;
        }

        private void ExecuteOnSelected(Action<TablePackageModel> action)
        {
            // Null on a table node or with no current node, and the action is then skipped.
            var package = SelectedPackage();
            if (package != null)
            {
                // The package is read on the UI thread before the action runs.
                ThreadUtils.Execute(this, _log, _commandSender, () => action(package));
            }
        }

        /// <summary>
        /// The text entered, or null when cancelled; an empty name is refused.
        /// </summary>
        private string AskName(string title, string content)
        {
            // The validator refuses text that is empty or only spaces, and the returned text is
            // trimmed.
            using (var dialog = new EditTextDialog(title, "名称", content, text => !string.IsNullOrWhiteSpace(text)))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.Content.Trim() : null;
            }
        }

        #endregion

        /// <summary>
        /// 选择表格包内的表格：已加载的官方模板（按模板分组）和自建模板，勾选目录时连同下级。
        /// </summary>
        private class SelectTablesDialog : NodeTreeFormBase
        {
            public SelectTablesDialog(ICommandSender commandSender) : base("选择表格包内的表格")
            {
                // Only templates already opened are offered, and each list falls back to empty
                // when the reply is null.
                var mbs = commandSender.SendAndGetResult<List<MbModel>, GetOpendMbsCommand>(new GetOpendMbsCommand(), m => m.ReturnMbs) ?? new List<MbModel>();
                var nodes = commandSender.SendAndGetResult<List<MbNodeModel>, GetOpenedMbNodesCommand>(new GetOpenedMbNodesCommand(), m => m.ReturnNodes) ?? new List<MbNodeModel>();
                var selfNodes = commandSender.SendAndGetResult<List<SelfMbNodeModel>, GetOpenedSelfMbNodesCommand>(new GetOpenedSelfMbNodesCommand(), m => m.ReturnNodes) ?? new List<SelfMbNodeModel>();
                foreach (var mb in mbs)
                {
                    // One root per official template. Its nodes are filtered by MbId and sorted by
                    // SortNo, and that order is kept when AddTemplateNodes picks children.
                    AddTemplateNodes(mb.Name, nodes.Where(m => m.MbId == mb.MbId).OrderBy(m => m.SortNo).Select(UniteMbNodeModel.FromOfficialMbNode).ToList());
                }
                // All self-built nodes go under a single root.
                AddTemplateNodes("自建模板", selfNodes.OrderBy(m => m.SortNo).Select(UniteMbNodeModel.FromSelfMbNode).ToList());
                AddButton("取消", () => DialogResult = DialogResult.Cancel);
                AddButton("确定", () =>
                {
                    // The untagged template roots and folder nodes are dropped, so only table
                    // nodes become items, each keeping whether it is official.
                    ReturnItems = GetCheckedNodes().Select(m => m.Tag).OfType<UniteMbNodeModel>().Where(m => m.NodeType != MbNodeType.Folder)
                        .Select(m => new AddTablePackageCommand.ItemModel { OfficialMb = m.OfficialMb, MbNodeId = m.Id }).ToList();
                    DialogResult = DialogResult.OK;
                });
            }

            public List<AddTablePackageCommand.ItemModel> ReturnItems { get; private set; }

            private void AddTemplateNodes(string title, List<UniteMbNodeModel> nodes)
            {
                var root = NodeTreeView.Nodes.Add(title);
                // Begins with the nodes that have no parent. Children are found with ParentNodeId
                // equal to the parent's Id, scanning the whole list for each node.
                AddNodes(root.Nodes, nodes.Where(m => m.ParentNodeId == null), m => m.Title, m => false, m => nodes.Where(c => c.ParentNodeId == m.Id));
            }
        }
    }
}
