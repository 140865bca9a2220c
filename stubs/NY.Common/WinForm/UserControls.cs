// Stand-in for the maker's NY.Common framework (NY.Common.WinForm.UserControls): a TreeView with a "current" node,
// Ctrl+click multi-selection and change / double-click events that hand over the node.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NY.Common.WinForm.UserControls
{
    public class MyTreeView : TreeView
    {
        public delegate void TreeNodeChangedHandle(TreeNode node, EventArgs args);
        public delegate void TreeNodeDoubleClickHandle(TreeNode node, EventArgs args);

        /// <summary>Raised when the current node changes (by the user, or by SetCurrentNode with raiseEvent), and when the user
        /// clicks a node that was made current without the event.</summary>
        public event TreeNodeChangedHandle TreeNodeChanged;
        public event TreeNodeDoubleClickHandle TreeNodeDoubleClick;

        private readonly List<TreeNode> _selectedNodes = new List<TreeNode>();
        private bool _settingNode;

        private TreeNode _currentNode;

        // the last node the change event handed over
        private TreeNode _raisedNode;

        // what is selecting: Mono selects on the mouse's release and on keys, and also the first node on focus and the next
        // node while it removes the selected one (Nodes.Clear), which are no choice of the user's; its events all say Unknown
        private TreeViewAction _userAction = TreeViewAction.Unknown;

        // the node a plain click made current: Mono's AfterSelect that may follow in the same mouse release hands it over
        // no second time
        private TreeNode _clickedNode;

        /// <summary>The current node; a node no longer in this tree is not current.</summary>
        public TreeNode CurrentNode { get => _currentNode?.TreeView == this ? _currentNode : null; private set => _currentNode = value; }

        /// <summary>The selected nodes: the current node, plus those added with Ctrl+click; none that is no longer in this tree.</summary>
        public List<TreeNode> SelectedNodes => _selectedNodes.FindAll(m => m.TreeView == this);

        public Color CurrentNodeBackColor { get; set; } = SystemColors.Highlight;

        public FontStyle CurrentNodeFontStyle { get; set; } = FontStyle.Regular;

        public void SetCurrentNode(TreeNode node, bool raiseEvent = true)
        {
            _settingNode = true;
            try
            {
                CurrentNode = node;
                _selectedNodes.Clear();
                if (node != null) _selectedNodes.Add(node);
                SelectedNode = node;
                node?.EnsureVisible();
            }
            finally
            {
                _settingNode = false;
            }
            Invalidate();
            if (raiseEvent) RaiseTreeNodeChanged(node);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (_settingNode || e.Node == null || _userAction == TreeViewAction.Unknown || e.Node == _clickedNode) return;
            if ((ModifierKeys & Keys.Control) == Keys.Control && _userAction == TreeViewAction.ByMouse)
            {
                if (_selectedNodes.Contains(e.Node))
                {
                    if (_selectedNodes.Count > 1) _selectedNodes.Remove(e.Node);
                }
                else _selectedNodes.Add(e.Node);
            }
            else
            {
                _selectedNodes.Clear();
                _selectedNodes.Add(e.Node);
            }
            CurrentNode = e.Node;
            Invalidate();
            RaiseTreeNodeChanged(e.Node);
        }

        protected override void OnMouseUp(MouseEventArgs e) => AsUser(TreeViewAction.ByMouse, () => base.OnMouseUp(e));

        protected override void OnKeyDown(KeyEventArgs e) => AsUser(TreeViewAction.ByKeyboard, () => base.OnKeyDown(e));

        private void AsUser(TreeViewAction action, Action select)
        {
            _userAction = action;
            try { select(); }
            finally { _userAction = TreeViewAction.Unknown; _clickedNode = null; }
        }

        private void RaiseTreeNodeChanged(TreeNode node)
        {
            _raisedNode = node;
            TreeNodeChanged?.Invoke(node, EventArgs.Empty);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            // a plain click on a node (not on its plus/minus) makes it current and hands it over, whatever Mono's own selection
            // is (Mono raises no AfterSelect on a click on the node it selected itself: on focus, on removing the selected one,
            // or the node made current without the event, as the first record at load); the node that is current and handed
            // over already is not handed over again (the records view would reopen its open record without the edit just typed),
            // but it is left the only one selected
            if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != Keys.Control && e.X >= e.Node.Bounds.Left - (ImageList?.ImageSize.Width ?? 0))
            {
                _clickedNode = e.Node;
                if (e.Node != CurrentNode || e.Node != _raisedNode) SetCurrentNode(e.Node);
                else if (_selectedNodes.RemoveAll(m => m != e.Node) > 0) Invalidate();
                return;
            }
            // Ctrl+click on the node that is already selected raises no AfterSelect: toggle it here.
            if (e.Button == MouseButtons.Left && e.Node == SelectedNode && (ModifierKeys & Keys.Control) == Keys.Control
                && _selectedNodes.Count > 1 && _selectedNodes.Contains(e.Node))
            {
                _selectedNodes.Remove(e.Node);
                Invalidate();
            }
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            TreeNodeDoubleClick?.Invoke(e.Node, e);
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            Invalidate();
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            if (DrawMode == TreeViewDrawMode.Normal || e.Node == null || e.Bounds.IsEmpty)
            {
                e.DrawDefault = true;
                base.OnDrawNode(e);
                return;
            }
            bool selected = _selectedNodes.Contains(e.Node);
            var font = e.Node.NodeFont ?? Font;
            Color back = e.Node.BackColor.IsEmpty ? BackColor : e.Node.BackColor;
            Color fore = e.Node.ForeColor.IsEmpty ? ForeColor : e.Node.ForeColor;
            if (selected)
            {
                back = CurrentNodeBackColor;
                fore = SystemColors.HighlightText;
                if (e.Node == CurrentNode && CurrentNodeFontStyle != font.Style) font = new Font(font, CurrentNodeFontStyle);
            }
            var size = TextRenderer.MeasureText(e.Graphics, e.Node.Text, font);
            var bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(e.Bounds.Width, size.Width), e.Bounds.Height);
            using (var brush = new SolidBrush(back)) e.Graphics.FillRectangle(brush, bounds);
            TextRenderer.DrawText(e.Graphics, e.Node.Text, font, bounds, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
            if (!ReferenceEquals(font, e.Node.NodeFont ?? Font)) font.Dispose();
            base.OnDrawNode(e);
            // the node is drawn above: a handler's DrawDefault would draw its text a second time over it
            e.DrawDefault = false;
        }
    }
}
