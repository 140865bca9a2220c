/*
 * Builds a window that edits a tree of template nodes held on a server. Subclasses supply the node
 * fields and every server call through abstract members. Each toolbar action runs inside `Run`,
 * which logs any exception and shows its message. Every change first calls the subclass operation
 * and then `Reload`, which fetches the flat node list into `Nodes` and rebuilds the tree, keeping
 * the selection by id. `NextSortNo`, `Delete` and `SortByTitle` compute from `Nodes`, so they
 * depend on the last reload. Adding a table uploads its cell bytes first, then registers the node
 * with the uploaded path, then caches an encrypted copy under the returned cell file id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Master;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.WinForm.Dialogs;

namespace GarroRa.Forms
{
    /// <summary>
    /// 自建模板管理窗口的公共部分：一棵模板树和一排操作按钮。树的内容与每个操作都由子类经服务端命令完成；
    /// 新表格先上传表格文件再登记，并写入本地表格缓存，删除时一并删去缓存。<br />
    /// </summary>
    public abstract class MbManagerForm<TNode, TType> : Form where TNode : class
    {
        protected readonly ICommandSender _commandSender;
        protected readonly ILog _log;
        /// <summary>
        /// Every tree node's `Tag` holds its `TNode`. `SelectedNode`, `FindTreeNode` and
        /// `CollectChecked` depend on that.
        /// </summary>
        private readonly TreeView _treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        /// <summary>最近一次从服务端读到的节点。</summary>
        internal List<TNode> Nodes { get; private set; } = new List<TNode>();

        /// <summary>
        /// Each `tableTypes` entry becomes one item under "新建表格". The key is the menu text and the
        /// value is the type passed to `AddTable`. An empty sequence leaves the dropdown with no
        /// items.
        /// </summary>
        protected MbManagerForm(string title, ICommandSender commandSender, ILogFactory logFactory, IEnumerable<KeyValuePair<string, TType>> tableTypes)
        {
            _commandSender = commandSender;
            _log = logFactory.Create<MbManagerForm<TNode, TType>>();
            Text = title;
            ClientSize = new Size(720, 600);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.Add("新建目录", null, (s, e) => Run(() =>
            {
                var name = AskText("新建目录", "目录名称", "");
                // A null name means the user cancelled or left it blank, and nothing is added.
                if (name != null) AddFolder(ParentIdForNewNode(), name);
            }));
            var addTableButton = new ToolStripDropDownButton("新建表格");
            foreach (var tableType in tableTypes)
            {
                var type = tableType.Value;
                addTableButton.DropDownItems.Add(tableType.Key, null, (s, e) => Run(() =>
                {
                    var name = AskText("新建表格", "表格名称", "");
                    // The file dialog is shown only after a name is given. Cancelling it still
                    // creates the table, using a blank sheet.
                    if (name != null) AddTable(ParentIdForNewNode(), name, type, AskCellData());
                }));
            }
            toolStrip.Items.Add(addTableButton);
            toolStrip.Items.Add("重命名", null, (s, e) => RunOnSelected(node =>
            {
                var name = AskText("重命名", "名称", TitleOf(node));
                if (name != null) Rename(node, name);
            }));
            toolStrip.Items.Add("删除", null, (s, e) => RunOnSelected(node =>
            {
                // The node and its children are deleted only after the user confirms.
                if (MessageBox.Show(this, $"确定删除“{TitleOf(node)}”及其下级？", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK) Delete(node);
            }));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("上移", null, (s, e) => RunOnSelected(MoveUp));
            toolStrip.Items.Add("下移", null, (s, e) => RunOnSelected(MoveDown));
            toolStrip.Items.Add("升级", null, (s, e) => RunOnSelected(UpGrade));
            toolStrip.Items.Add("降级", null, (s, e) => RunOnSelected(DownGrade));
            // Sorts the selected node's siblings, or the top level when nothing is selected. No
            // selection is required.
            toolStrip.Items.Add("排序", null, (s, e) => Run(() => SortByTitle(SelectedNode == null ? null : ParentIdOf(SelectedNode))));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("从其他项目复制", null, (s, e) => Run(ShowCopyFromOtherProject));
            toolStrip.Items.Add("刷新", null, (s, e) => Run(Reload));
            Controls.Add(_treeView);
            Controls.Add(toolStrip);
            // The first fetch happens when the window loads, so `Nodes` is empty before that.
            Load += (s, e) => Run(Reload);
        }

        #region 子类：节点字段与服务端命令

        /// <summary>
        /// A null `ParentIdOf` marks a top-level node. A null `CellFileIdOf` means there is no
        /// cached cell to remove on delete.
        /// </summary>
        protected abstract long IdOf(TNode node);
        protected abstract long? ParentIdOf(TNode node);
        protected abstract string TitleOf(TNode node);
        protected abstract int SortNoOf(TNode node);
        protected abstract bool IsFolder(TNode node);
        protected abstract long? CellFileIdOf(TNode node);
        /// <summary>
        /// The type passed to `AddNode` when a folder is created.
        /// </summary>
        protected abstract TType FolderType { get; }

        /// <summary>
        /// `GetNodes` returns the whole tree as a flat list, and null is treated as empty.
        /// `AddNode` returns the new id and reports the stored cell file id. `cellFilePath` is null
        /// for folders.
        /// </summary>
        protected abstract List<TNode> GetNodes();
        protected abstract long AddNode(long? parentId, string title, TType type, int sortNo, string cellFilePath, out long? cellFileId);
        protected abstract void RenameNode(TNode node, string title);
        protected abstract void DeleteNode(TNode node);
        protected abstract void Up(long id);
        protected abstract void Down(long id);
        protected abstract void UpGradeNode(long id);
        protected abstract void DownGradeNode(long id);
        /// <summary>
        /// Maps node ids to sort numbers that start at 1.
        /// </summary>
        protected abstract void UpdateSortNos(Dictionary<long, int> idAndSortNos);
        protected abstract List<TNode> GetOtherProjectNodes(long projectId);
        protected abstract void CopyNodes(long projectId, List<TNode> nodes);
        protected abstract void SaveCellCache(long cellFileId, byte[] cellData);
        protected abstract void DeleteCellCache(long cellFileId);

        #endregion

        #region 操作（每个操作之后重新读取树）

        internal void Reload()
        {
            Nodes = GetNodes() ?? new List<TNode>();
            // The selected id is read before the tree is cleared, because clearing drops the
            // selection.
            var selectedId = SelectedNode == null ? (long?)null : IdOf(SelectedNode);
            // `BeginUpdate`/`EndUpdate` hold back redrawing while the whole tree is rebuilt.
            _treeView.BeginUpdate();
            _treeView.Nodes.Clear();
            FillTree(_treeView.Nodes, Nodes, null);
            _treeView.ExpandAll();
            _treeView.EndUpdate();
            if (selectedId != null)
            {
                // If the node no longer exists, `FindTreeNode` returns null and nothing stays
                // selected.
                _treeView.SelectedNode = FindTreeNode(_treeView.Nodes, selectedId.Value);
            }
        }

        internal long AddFolder(long? parentId, string title)
        {
            // Folders carry no cell file, so the path is null and the returned cell id is
            // discarded. A parent that already has 3 children gives sort number 4.
            var id = AddNode(parentId, title, FolderType, NextSortNo(parentId), null, out _);
            Reload();
            return id;
        }

        /// <summary>The cell file is uploaded first; the server records the uploaded path.</summary>
        internal long AddTable(long? parentId, string title, TType type, byte[] cellData)
        {
            // Asks the server where to put a file of this length. `cellData` must not be null.
            var uploadInfo = _commandSender.SendAndGetResult<GetTempFileUploadInfoCommand.ResultModel, GetTempFileUploadInfoCommand>(new GetTempFileUploadInfoCommand
            {
                FileName = "cell.data",
                FileLength = cellData.Length
            }, m => m.ReturnResult);
            // The bytes are put before `AddNode`. If the put throws, `Run` catches it and no node
            // is registered.
            QCloudUtils.Put(uploadInfo.PutUrl, uploadInfo.Authorization, cellData);
            var id = AddNode(parentId, title, type, NextSortNo(parentId), uploadInfo.FilePath, out var cellFileId);
            if (cellFileId != null)
            {
                // A cache entry is written only when the server returns a cell file id. It stores
                // the encrypted bytes.
                SaveCellCache(cellFileId.Value, SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.Cell50));
            }
            Reload();
            return id;
        }

        internal void Rename(TNode node, string title)
        {
            RenameNode(node, title);
            Reload();
        }

        /// <summary>Deletes the node with its subtree on the server and their cells from the local cache.</summary>
        internal void Delete(TNode node)
        {
            var removed = new List<TNode> { node };
            // `removed` grows while it is scanned, giving a breadth-first walk over `Nodes`. For a
            // folder A with children B and C, where B holds D, the list becomes [A,B,C,D].
            for (var i = 0; i < removed.Count; i++)
            {
                var parentId = IdOf(removed[i]);
                removed.AddRange(Nodes.FindAll(m => ParentIdOf(m) == parentId));
            }
            // Only the node itself is sent to the server. The cached cells are removed afterwards,
            // so a failing server call leaves them in place.
            DeleteNode(node);
            foreach (var item in removed)
            {
                if (CellFileIdOf(item) != null) DeleteCellCache(CellFileIdOf(item).Value);
            }
            Reload();
        }

        internal void MoveUp(TNode node) { Up(IdOf(node)); Reload(); }
        internal void MoveDown(TNode node) { Down(IdOf(node)); Reload(); }
        internal void UpGrade(TNode node) { UpGradeNode(IdOf(node)); Reload(); }
        internal void DownGrade(TNode node) { DownGradeNode(IdOf(node)); Reload(); }

        /// <summary>Renumbers the children of one parent (null: the top level) in title order.</summary>
        internal void SortByTitle(long? parentId)
        {
            // `==` on `long?` matches null to null, so a null parent selects the top-level nodes.
            var children = Nodes.FindAll(m => ParentIdOf(m) == parentId);
            // The ordinal comparison orders by character code, not culture. For example, "B" sorts
            // before "a".
            children.Sort((a, b) => string.CompareOrdinal(TitleOf(a), TitleOf(b)));
            var idAndSortNos = new Dictionary<long, int>();
            for (var i = 0; i < children.Count; i++)
            {
                // Titles "b", "a", "c" get a:1, b:2, c:3. Nodes under other parents keep their
                // numbers.
                idAndSortNos[IdOf(children[i])] = i + 1;
            }
            UpdateSortNos(idAndSortNos);
            Reload();
        }

        internal void CopyFrom(long projectId, List<TNode> nodes)
        {
            CopyNodes(projectId, nodes);
            Reload();
        }

        #endregion

        #region 界面

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        private TNode SelectedNode => _treeView.SelectedNode?.Tag as TNode;

        /// <summary>A new node goes into the selected folder, or beside the selected table.</summary>
        private long? ParentIdForNewNode()
        {
            var node = SelectedNode;
            if (node == null) return null;
            return IsFolder(node) ? IdOf(node) : ParentIdOf(node);
        }

        private int NextSortNo(long? parentId)
        {
            // The count comes from `Nodes`, so it is only as current as the last `Reload`.
            return Nodes.FindAll(m => ParentIdOf(m) == parentId).Count + 1;
        }

        private void FillTree(TreeNodeCollection treeNodes, List<TNode> nodes, long? parentId)
        {
            var children = nodes.FindAll(m => ParentIdOf(m) == parentId);
            // Orders by sort number, and equal numbers by id, so the order is stable across
            // reloads.
            children.Sort((a, b) => SortNoOf(a) != SortNoOf(b) ? SortNoOf(a).CompareTo(SortNoOf(b)) : IdOf(a).CompareTo(IdOf(b)));
            foreach (var child in children)
            {
                // Folders are marked by a " [目录]" suffix on their text.
                var treeNode = treeNodes.Add(IsFolder(child) ? TitleOf(child) + " [目录]" : TitleOf(child));
                treeNode.Tag = child;
                // The same recursion also fills the copy dialog's tree from another project's
                // nodes.
                FillTree(treeNode.Nodes, nodes, IdOf(child));
            }
        }

        private TreeNode FindTreeNode(TreeNodeCollection treeNodes, long id)
        {
            foreach (TreeNode treeNode in treeNodes)
            {
                // Searches depth-first and returns the first node whose `Tag` has this id.
                if (IdOf((TNode)treeNode.Tag) == id) return treeNode;
                var found = FindTreeNode(treeNode.Nodes, id);
                if (found != null) return found;
            }
            return null;
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The failed action stops here, so its `Reload` does not run and the tree shows
                // the previous fetch.
                _log.Error(ex);
                MessageBox.Show(this, ex.Message, "提示");
            }
        }

        private void RunOnSelected(Action<TNode> action)
        {
            var node = SelectedNode;
            if (node == null)
            {
                MessageBox.Show(this, "请先选择节点", "提示");
                return;
            }
            Run(() => action(node));
        }

        /// <summary>The text entered, or null when cancelled or left empty.</summary>
        private string AskText(string title, string label, string content)
        {
            using (var dialog = new EditTextDialog(title, label, content))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                // Text that is only whitespace counts as a cancel. Otherwise the text is returned
                // trimmed.
                if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.Content)) return null;
                return dialog.Content.Trim();
            }
        }

        /// <summary>A cell file chosen by the user; a blank sheet when none is chosen.</summary>
        private byte[] AskCellData()
        {
            using (var dialog = new OpenFileDialog { Title = "选择表格文件（取消则新建空白表格）", Filter = "表格文件|*.cll|所有文件|*.*" })
            {
                // Reads the whole chosen file into memory.
                return dialog.ShowDialog(this) == DialogResult.OK ? File.ReadAllBytes(dialog.FileName) : CellUtils.GetBlankCellContent();
            }
        }

        /// <summary>Picks another project of the user and copies the checked nodes of it here.</summary>
        private void ShowCopyFromOtherProject()
        {
            var projects = new List<ProjectModel>();
            // Which three project lists are combined depends on the login mode.
            if (ClientLoginType.IsEnterpriseMode)
            {
                var info = _commandSender.SendAndGetResult<GetProjectsWithEnterpriseCommand.ProjectsInfo, GetProjectsWithEnterpriseCommand>(new GetProjectsWithEnterpriseCommand(), m => m.ReturnProjects);
                projects.AddRange(info.MyProjects);
                projects.AddRange(info.EnterpriseProjects);
                projects.AddRange(info.JoinedProjects);
            }
            else
            {
                var info = _commandSender.SendAndGetResult<GetProjectsWithJoinedCommand.ProjectsInfo, GetProjectsWithJoinedCommand>(new GetProjectsWithJoinedCommand(), m => m.ReturnProjects);
                projects.AddRange(info.MyProjects);
                projects.AddRange(info.ManagedStations);
                projects.AddRange(info.JoinedProjects);
            }

            using (var dialog = new Form { Text = "从其他项目复制", ClientSize = new Size(420, 480), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var projectBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
                var tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
                var copyButton = new Button { Text = "复制勾选的模板", Dock = DockStyle.Bottom, Height = 32, DialogResult = DialogResult.OK };
                foreach (var project in projects)
                {
                    // `Find` returns the first project with this id, so a project listed in more
                    // than one group is added once.
                    if (projects.Find(m => m.Id == project.Id) == project) projectBox.Items.Add(project);
                }
                projectBox.SelectedIndexChanged += (s, e) => Run(() =>
                {
                    tree.Nodes.Clear();
                    // Rebuilds the tree each time a project is picked. Load errors go through
                    // `Run`.
                    FillTree(tree.Nodes, GetOtherProjectNodes(((ProjectModel)projectBox.SelectedItem).Id) ?? new List<TNode>(), null);
                    tree.ExpandAll();
                });
                // Checking a folder checks what is under it.
                tree.AfterCheck += (s, e) =>
                {
                    // Setting `child.Checked` raises `AfterCheck` again, so checking or unchecking
                    // spreads down every level. Parents are not updated when a child changes.
                    foreach (TreeNode child in e.Node.Nodes) child.Checked = e.Node.Checked;
                };
                dialog.Controls.Add(tree);
                dialog.Controls.Add(projectBox);
                dialog.Controls.Add(copyButton);
                dialog.AcceptButton = copyButton;
                // Returns without copying when the dialog is cancelled or no project was picked.
                if (dialog.ShowDialog(this) != DialogResult.OK || !(projectBox.SelectedItem is ProjectModel selectedProject)) return;
                var checkedNodes = new List<TNode>();
                CollectChecked(tree.Nodes, checkedNodes);
                // Nothing is sent when no node is checked.
                if (checkedNodes.Count > 0) CopyFrom(selectedProject.Id, checkedNodes);
            }
        }

        private static void CollectChecked(TreeNodeCollection treeNodes, List<TNode> checkedNodes)
        {
            foreach (TreeNode treeNode in treeNodes)
            {
                if (treeNode.Checked) checkedNodes.Add((TNode)treeNode.Tag);
                // Recurses under unchecked nodes too, so a checked node inside an unchecked folder
                // is still copied. A checked folder and its children are all collected as separate
                // items.
                CollectChecked(treeNode.Nodes, checkedNodes);
            }
        }

        #endregion
    }
}
