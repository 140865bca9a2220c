/*
 * Lets the user pick info records from two trees, one by template and one by package. Each tree is
 * filled by a caller-supplied function the first time its tab is shown. In single mode the trees
 * have no check boxes, and the selected or double-clicked node is submitted. Otherwise all checked
 * info nodes in the current tab are collected. Submit closes the form with OK before handing the
 * chosen node models to the callback.
 */
using GarroRa.Models.UnitProjects;
using NY.Common.Delegates;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.UnitProjects
{
    /// <summary>
    /// 选择表格：按模板树或工序树列出单位工程的表格，单选或勾选多张后提交给调用者。
    /// </summary>
    internal class InfoSelectorForm : Form
    {
        private readonly bool _singleMode;
        private readonly List<long> _checkedInfoIds;
        /// <summary>
        /// The info to select and scroll into view once its tree is loaded. Null selects nothing.
        /// </summary>
        private readonly long? _ensureVisibleInfoId;
        private readonly Action<List<InfoSelectorNodeModel>> _nodesSubmitAction;
        private readonly TabControl _tabControl = new TabControl { Left = 12, Top = 12, Width = 456, Height = 420 };

        /// <param name="singleMode">单选</param>
        /// <param name="formTitle">窗口标题</param>
        /// <param name="firstPackageMode">先显示工序树</param>
        /// <param name="checkedInfoIds">预先勾选的表格</param>
        /// <param name="ensureVisibleInfoId">定位的表格</param>
        /// <param name="getMbNodesFunc">模板树</param>
        /// <param name="getPackageNodesFunc">工序树</param>
        /// <param name="nodesSubmitAction">提交选中的表格节点</param>
        public InfoSelectorForm(bool singleMode, string formTitle, bool firstPackageMode, List<long> checkedInfoIds, long? ensureVisibleInfoId,
            XFunc<List<InfoSelectorNodeModel>> getMbNodesFunc, XFunc<List<InfoSelectorNodeModel>> getPackageNodesFunc,
            Action<List<InfoSelectorNodeModel>> nodesSubmitAction)
        {
            _singleMode = singleMode;
            _checkedInfoIds = checkedInfoIds ?? new List<long>();
            _ensureVisibleInfoId = ensureVisibleInfoId;
            _nodesSubmitAction = nodesSubmitAction;
            Text = string.IsNullOrEmpty(formTitle) ? "选择表格" : formTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 480);
            var okButton = new Button { Text = "确定", Left = 312, Top = 442, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 393, Top = 442, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _tabControl, okButton, cancelButton });
            CancelButton = cancelButton;

            var mbPage = AddTab("按模板", getMbNodesFunc);
            var packagePage = AddTab("按工序", getPackageNodesFunc);
            // Moving the package page to the front makes it both the first tab and the selected
            // one. Otherwise the template tab stays first.
            if (firstPackageMode)
            {
                _tabControl.TabPages.Remove(packagePage);
                _tabControl.TabPages.Insert(0, packagePage);
                _tabControl.SelectedTab = packagePage;
            }
            _tabControl.SelectedIndexChanged += (s, e) => LoadTab(_tabControl.SelectedTab);
            // Shown loads the tab visible at start. Other tabs load on SelectedIndexChanged.
            Shown += (s, e) => LoadTab(_tabControl.SelectedTab);
            okButton.Click += (s, e) => Submit();
        }

        private TabPage AddTab(string title, XFunc<List<InfoSelectorNodeModel>> getNodesFunc)
        {
            var page = new TabPage(title);
            // Tag holds the loader until LoadTab runs, which marks the tree as not yet filled.
            var treeView = new TreeView { Dock = DockStyle.Fill, CheckBoxes = !_singleMode, HideSelection = false, Tag = getNodesFunc };
            treeView.AfterCheck += (s, e) =>
            {
                // Unknown marks checks set from code, including SetChecked and the initial
                // AddNodes. Only a user's check cascades down to every descendant, and the cascade
                // does not trigger itself again. Parents are never updated from their children.
                if (e.Action == TreeViewAction.Unknown) return;
                foreach (TreeNode child in e.Node.Nodes) SetChecked(child, e.Node.Checked);
            };
            treeView.NodeMouseDoubleClick += (s, e) =>
            {
                // Only a node that carries Info is submitted on double-click.
                if (_singleMode && (e.Node.Tag as InfoSelectorNodeModel)?.Info != null) Submit();
            };
            page.Controls.Add(treeView);
            _tabControl.TabPages.Add(page);
            return page;
        }

        private void LoadTab(TabPage page)
        {
            var treeView = (TreeView)page.Controls[0];
            var getNodesFunc = treeView.Tag as XFunc<List<InfoSelectorNodeModel>>;
            if (getNodesFunc == null) return;
            // Clearing Tag before filling makes later visits to this tab skip reloading.
            treeView.Tag = null;
            treeView.BeginUpdate();
            TreeNode visibleNode = null;
            // A null result builds an empty tree.
            AddNodes(treeView.Nodes, getNodesFunc() ?? new List<InfoSelectorNodeModel>(), ref visibleNode);
            treeView.EndUpdate();
            if (visibleNode != null)
            {
                treeView.SelectedNode = visibleNode;
                visibleNode.EnsureVisible();
            }
        }

        private void AddNodes(TreeNodeCollection nodes, List<InfoSelectorNodeModel> models, ref TreeNode visibleNode)
        {
            foreach (var model in models)
            {
                var node = nodes.Add(model.Title);
                node.Tag = model;
                if (model.Info != null)
                {
                    node.Checked = _checkedInfoIds.Contains(model.Info.Id);
                    // If the same info appears under several nodes, the last one reached becomes
                    // the node to reveal. A null id never matches.
                    if (model.Info.Id == _ensureVisibleInfoId) visibleNode = node;
                }
                if (model.Childs != null) AddNodes(node.Nodes, model.Childs, ref visibleNode);
            }
        }

        private static void SetChecked(TreeNode node, bool isChecked)
        {
            node.Checked = isChecked;
            foreach (TreeNode child in node.Nodes) SetChecked(child, isChecked);
        }

        private static void CollectChecked(TreeNodeCollection nodes, List<InfoSelectorNodeModel> result)
        {
            foreach (TreeNode node in nodes)
            {
                var model = node.Tag as InfoSelectorNodeModel;
                // Nodes without Info are not returned, but their children are still searched. An
                // info already collected is skipped by Id, so a record shown twice is returned
                // once, in tree order.
                if (node.Checked && model?.Info != null && !result.Exists(m => m.Info.Id == model.Info.Id)) result.Add(model);
                CollectChecked(node.Nodes, result);
            }
        }

        private void Submit()
        {
            // Only the selected tab is read, so checks made in the other tab are ignored.
            var treeView = (TreeView)_tabControl.SelectedTab.Controls[0];
            var result = new List<InfoSelectorNodeModel>();
            if (_singleMode)
            {
                var model = treeView.SelectedNode?.Tag as InfoSelectorNodeModel;
                if (model?.Info != null) result.Add(model);
            }
            else
            {
                CollectChecked(treeView.Nodes, result);
            }
            // An empty result shows a prompt and keeps the form open.
            if (result.Count == 0)
            {
                MessageBox.Show(this, "请选择表格", Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
            _nodesSubmitAction?.Invoke(result);
        }
    }
}
