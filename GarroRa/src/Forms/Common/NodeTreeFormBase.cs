/*
 * Base dialog for the print, export and import forms, with a checkable TreeView on the left, an
 * options column on the right and a row of buttons at the bottom right. Subclasses fill the tree
 * with AddNodes, which stores each model as the node's Tag. They then read the checked nodes back
 * with GetCheckedNodes. A check made by the user cascades to all descendants, while checks made in
 * code do not. ShowOnPage lets a tab host borrow all controls, after which HostForm points dialogs
 * and Close at that host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 打印、导出、导入窗口的共同部分：左边是可勾选的节点树（勾选目录时连同下级），右边放各窗口的选项，右下角是按钮。
    /// </summary>
    public class NodeTreeFormBase : Form
    {
        /// <summary>
        /// Next free right edge for AddButton; it decreases by the button width plus a 6-pixel gap
        /// on each call.
        /// </summary>
        private int _buttonRight = 608;
        private Form _host;

        protected readonly TreeView NodeTreeView = new TreeView { Left = 12, Top = 12, Width = 360, Height = 400, CheckBoxes = true, HideSelection = false };

        public NodeTreeFormBase(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(620, 462);
            Controls.Add(NodeTreeView);
            NodeTreeView.AfterCheck += (s, e) =>
            {
                // Checks set in code arrive with Action Unknown and are ignored. This stops
                // SetChecked from re-entering itself for every child and lets AddNodes set each
                // node's state without cascading.
                if (e.Action == TreeViewAction.Unknown) return;
                SetChecked(e.Node.Nodes, e.Node.Checked);
            };
        }

        /// <summary>
        /// 显示这些控件的窗口：自己，或放入的多页窗口
        /// </summary>
        protected Form HostForm => _host ?? this;

        /// <summary>
        /// 把控件放到另一个窗口的一页中显示（窗口里再套窗口，在模式对话框中会被禁用）
        /// </summary>
        internal void ShowOnPage(TabPage page, Form host)
        {
            _host = host;
            while (Controls.Count > 0) page.Controls.Add(Controls[0]);
            // Disposing the host also disposes this form, whose controls now belong to the host.
            host.Disposed += (s, e) => Dispose();
        }

        /// <summary>
        /// 右边选项区的一行：从上往下依次排列
        /// </summary>
        protected T AddOption<T>(T control, int top) where T : Control
        {
            control.Left = 384;
            control.Top = top;
            // Options start at x=384 and are at most 224 wide, so the right edge stays at 608;
            // text boxes and combo boxes are always stretched to that width.
            if (control.Width > 224 || control is TextBox || control is ComboBox) control.Width = 224;
            Controls.Add(control);
            return control;
        }

        /// <summary>
        /// 右下角的按钮，从右往左依次排列
        /// </summary>
        protected Button AddButton(string text, Action onClick)
        {
            var button = new Button { Text = text, Width = 86, Top = 424 };
            // Example: the first button gets Left 608-86=522 and the next edge becomes 516; the
            // second gets Left 430, and the third gets 338.
            _buttonRight -= button.Width;
            button.Left = _buttonRight;
            _buttonRight -= 6;
            button.Click += (s, e) => onClick();
            Controls.Add(button);
            return button;
        }

        protected void AddNodes<T>(TreeNodeCollection nodes, IEnumerable<T> models, Func<T, string> getTitle, Func<T, bool> getChecked, Func<T, IEnumerable<T>> getChildren)
        {
            // A null list ends the recursion, so getChildren may return null for leaves.
            if (models == null) return;
            foreach (var model in models)
            {
                var node = nodes.Add(getTitle(model));
                node.Tag = model;
                node.Checked = getChecked(model);
                AddNodes(node.Nodes, getChildren(model), getTitle, getChecked, getChildren);
                // Runs after the children are added and expands the ancestors so that every
                // pre-checked node is on screen.
                if (node.Checked) node.EnsureVisible();
            }
        }

        /// <summary>
        /// 勾选的节点（先父后子）
        /// </summary>
        protected List<TreeNode> GetCheckedNodes()
        {
            var result = new List<TreeNode>();
            // Depth-first pre-order, so each parent comes before its descendants, and siblings
            // keep their tree order.
            CollectChecked(NodeTreeView.Nodes, result);
            return result;
        }

        /// <summary>
        /// 节点所在的目录：上级节点的名称依次作为下级文件夹
        /// </summary>
        protected static string GetFolderPath(string rootFolder, TreeNode node)
        {
            var names = new List<string>();
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                // Names are inserted at the front while walking up, so the topmost ancestor ends
                // up first. For example, parents "A" above "B" with rootFolder "root" give
                // root\A\B; the node's own text is not part of the path.
                names.Insert(0, GetFileName(parent.Text));
            }
            names.Insert(0, rootFolder);
            return Path.Combine(names.ToArray());
        }

        protected static string GetFileName(string text)
        {
            var name = text ?? string.Empty;
            // Each character invalid in a file name becomes '_', and the result is trimmed. An
            // empty, null or all-space text gives "_", so a path segment is never empty.
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Trim().Length == 0 ? "_" : name.Trim();
        }

        /// <summary>
        /// 选择保存的文件夹，取消时为 null
        /// </summary>
        protected string SelectFolder()
        {
            using (var dialog = new FolderBrowserDialog { Description = "请选择保存的文件夹" })
            {
                // The dialog is owned by HostForm, so it stays modal to the tab window when this
                // form is hosted there.
                return dialog.ShowDialog(HostForm) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Called only from AfterCheck for user checks; its own checks have Action Unknown and do
        /// not trigger it again.
        /// </summary>
        private static void SetChecked(TreeNodeCollection nodes, bool isChecked)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = isChecked;
                SetChecked(node.Nodes, isChecked);
            }
        }

        private static void CollectChecked(TreeNodeCollection nodes, List<TreeNode> result)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked) result.Add(node);
                CollectChecked(node.Nodes, result);
            }
        }
    }
}
