/*
 * Manages a list of saved axis text entries, letting the user browse, create, edit, delete and
 * send entries back, while all storage goes through callbacks given by the caller. The fetch
 * callback fills a flat tree whose nodes hold their AxisesModel in Tag. Selecting a node loads its
 * content into the text box, and the box's Tag marks which model is being edited. Pending edits
 * are saved through the update callback before the box is overwritten, the tree is rebuilt or
 * content is sent back. Two helper windows add text into the box, and the optional return action
 * receives chosen content.
 */
using NY.Common.Delegates;
using NY.Common.Utils;
using NY.Common.WinForm.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NYAppCommon.Forms.Common
{
    public class AxisesManageForm : Form
    {
        /// <summary>
        /// Called with no null check by LoadAxises, first when the form is shown and again on
        /// ReloadList, so it must be set and must return a non-null list.
        /// </summary>
        private XFunc<List<AxisesModel>> _getAxisesFunc = null;
        /// <summary>
        /// Receives the entry Id, once for each selected node being deleted.
        /// </summary>
        private Action<string> _deleteAction = null;
        /// <summary>
        /// Receives a model with the chosen Name and empty Content.
        /// </summary>
        private Action<CreateAxisesModel> _createAction = null;
        /// <summary>
        /// Receives the full entry with its new Content.
        /// </summary>
        private Action<UpdateAxisesModel> _updateAction = null;
        /// <summary>
        /// Set only through ReturnAxisesContentAction; while null, the send-back menu item is
        /// hidden and AddInText does nothing.
        /// </summary>
        private Action<string> _returnContentAction = null;

        /// <summary>
        /// The callbacks are only stored here; none runs until the form is shown.
        /// </summary>
        public AxisesManageForm(XFunc<List<AxisesModel>> getAxisesFunc, Action<string> deleteAction,
            Action<CreateAxisesModel> createAction, Action<UpdateAxisesModel> updateAction)
        {
            InitializeComponent();
            _getAxisesFunc = getAxisesFunc;
            _deleteAction = deleteAction;
            _createAction = createAction;
            _updateAction = updateAction;
        }


        /// <summary>
        /// Saves pending edits before rebuilding, because the rebuild discards the tree's current
        /// models.
        /// </summary>
        public void ReloadList()
        {
            UpdateAxiseListContent();
            LoadAxises();
        }

        /// <summary>
        /// Rebuilds the tree from the fetch callback; each node keeps its model in Tag.
        /// </summary>
        private void LoadAxises()
        {
            // An empty list leaves the tree empty.
            List<AxisesModel> list = _getAxisesFunc();
            // The text box Tag still refers to the previous model object after this clear.
            this.AxisesTreeView.Nodes.Clear();
            foreach (AxisesModel item in list)
            {
                TreeNode node = new TreeNode();
                node.Text = item.Name;
                node.Tag = item;
                this.AxisesTreeView.Nodes.Add(node);
            }
        }
        /// <summary>
        /// Optional; while unset, selected content cannot be sent back.
        /// </summary>
        public Action<string> ReturnAxisesContentAction
        {
            set
            {
                _returnContentAction = value;
            }
        }
        /// <summary>
        /// The null-conditional call drops the content when no return action is set.
        /// </summary>
        private void AddInText(string content)
        {
            _returnContentAction?.Invoke(content);
        }


        /// <summary>
        /// Saves text box edits back to the entry held in its Tag. The update callback fires only
        /// when the text differs, and the model is then synced so a repeat call does not save
        /// twice. Does nothing while no entry has been shown.
        /// </summary>
        private void UpdateAxiseListContent()
        {
            // The Tag stays null until the first node change, so unsaved typing before any
            // selection is never sent.
            if (AxisesListContentTextBox.Tag != null)
            {
                AxisesModel model = (AxisesModel)AxisesListContentTextBox.Tag;
                if (AxisesListContentTextBox.Text != model.Content)
                {
                    // Name comes from the model because this form offers no rename.
                    _updateAction.Invoke(new UpdateAxisesModel() { Id = model.Id, Name = model.Name, Content = AxisesListContentTextBox.Text });
                    model.Content = AxisesListContentTextBox.Text;
                }
            }
        }

        #region 批量生成轴线
        /// <summary>
        /// Holds the open builder window, or null when none is open.
        /// </summary>
        AxisesBuilderForm _axisesBuilderForm = null;
        private void AxisesManageForm_Shown(object sender, EventArgs e)
        {
            // The first fetch happens here, after the window appears, rather than in the
            // constructor.
            LoadAxises();
        }

        /// <summary>
        /// Keeps at most one builder window; a second click only refocuses it.
        /// </summary>
        private void BuildAxises2LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (_axisesBuilderForm != null)
            {
                _axisesBuilderForm.Focus();
            }
            else
            {
                // The builder calls this with its form and generated text; empty or null text is
                // ignored.
                _axisesBuilderForm = new AxisesBuilderForm(new XAction<Form, string>((form, text) =>
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        return;
                    }
                    //如果最后一行不是空行需要加个换行
                    if (!string.IsNullOrEmpty(AxisesListContentTextBox.Text)
                        && !AxisesListContentTextBox.Text.EndsWith(Environment.NewLine))
                    {
                        // For example, a box holding "X1" and generated "X2" gives two lines
                        // rather than "X1X2".
                        text = Environment.NewLine + text;
                    }
                    // Focus returns to the text box so typing continues where the text was
                    // appended.
                    AxisesListContentTextBox.Focus();
                    AxisesListContentTextBox.AppendText(text);
                }));
                _axisesBuilderForm.StartPosition = FormStartPosition.CenterParent;
                // Shown modeless and owned by this form, so the manager stays usable while the
                // builder is open.
                _axisesBuilderForm.Show(this);
                // Clearing the field on close lets the next click open a fresh builder.
                _axisesBuilderForm.FormClosed += (a, b) =>
                {
                    _axisesBuilderForm = null;
                };
            }
        }
        #endregion

        #region 插入特殊字符
        private void InsertChar2LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A new dialog is created on each click, so unlike the builder several can be open at
            // once.
            var form = new SpecialCharDialog(new Action<string>((content) =>
            {
                AxisesListContentTextBox.Focus();
                //插入失败，直接最后插入
                if (!StringUtils.CurosorInsertText(content))
                {
                    // Fallback: when the cursor insert reports failure, the content goes at the
                    // end of the box.
                    AxisesListContentTextBox.AppendText(content);
                }
            }), null, null, null);
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show(this);
        }
        #endregion

        private void AxisesMenu_Opening(object sender, CancelEventArgs e)
        {
            // The send-back item is only offered once a return action has been set.
            this.ReturnTextMenu.Visible = _returnContentAction != null;
        }

        private void ReturnTextMenu_Click(object sender, EventArgs e)
        {
            List<TreeNode> selectedNodes = this.AxisesTreeView.SelectedNodes;
            // Nothing happens when no node is selected.
            if (!CollectionUtils.HasLength(selectedNodes))
            {
                return;
            }
            // Saves first so that an entry which is currently shown sends its edited text.
            UpdateAxiseListContent();
            // Sends each selected entry's content through a separate call, in selection order.
            foreach (TreeNode node in selectedNodes)
            {
                AxisesModel model = (AxisesModel)node.Tag;
                AddInText(model.Content);
            }
        }

        private void DeleteMenu_Click(object sender, EventArgs e)
        {
            List<TreeNode> selectedNodes = this.AxisesTreeView.SelectedNodes;
            if (!CollectionUtils.HasLength(selectedNodes))
            {
                return;
            }
            // Nothing is deleted unless the user confirms.
            if (MessageBox.Show($"确定要删除选中的{selectedNodes.Count}个节点！", "温馨提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // Nodes are handled one by one, so if the delete callback throws, earlier nodes are
            // already gone and later ones are left in place.
            foreach (TreeNode node in selectedNodes)
            {
                AxisesModel model = (AxisesModel)node.Tag;
                // The delete callback runs before the node is removed from the tree.
                _deleteAction.Invoke(model.Id);
                this.AxisesTreeView.Nodes.Remove(node);
            }
        }

        /// <summary>
        /// Flushes pending edits first, so a node whose own text was just changed sends the saved
        /// content, not the stale copy in its model.
        /// </summary>
        private void AxisesTreeView_TreeNodeDoubleClick(TreeNode node, EventArgs args)
        {
            UpdateAxiseListContent();
            AxisesModel model = (AxisesModel)node.Tag;
            AddInText(model.Content);
        }

        /// <summary>
        /// The save must run before the text box is overwritten; otherwise edits to the previously
        /// shown entry are lost. The Tag is then switched so the next save targets the new entry.
        /// </summary>
        private void AxisesTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            UpdateAxiseListContent();
            AxisesModel model = (AxisesModel)node.Tag;
            AxisesListContentTextBox.Text = model.Content;
            AxisesListContentTextBox.Tag = model;
        }

        private void CreateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog is modal, and the using block disposes it once ShowDialog returns.
            using (var dialog = new NY.Common.WinForm.Dialogs.EditTextDialog("新建常用轴线",
                 "名称", "请输入名称", (text) =>
                 {
                     // Rejects an empty name, and any name matching an existing entry ignoring
                     // case, e.g. "a1" when "A1" exists.
                     if (string.IsNullOrEmpty(text))
                     {
                         MessageBox.Show(this, "请输入名称");
                         return false;
                     }
                     // Only top-level nodes are checked, which covers every entry because
                     // LoadAxises and the create path add nodes only at the root.
                     foreach (TreeNode node in this.AxisesTreeView.Nodes)
                     {
                         if (node.Text.Equals(text, StringComparison.OrdinalIgnoreCase))
                         {
                             MessageBox.Show(this, "该名称已存在");
                             return false;
                         }
                     }
                     return true;
                 }))
            {
                dialog.StartPosition = FormStartPosition.CenterScreen;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The entry starts with empty content, which the user fills after it becomes
                    // the current node.
                    CreateAxisesModel c = new CreateAxisesModel()
                    {
                        Name = dialog.Content,
                        Content = string.Empty
                    };
                    // The new entry's Id is read from ReturnId after this call, so the create
                    // callback is expected to fill it.
                    _createAction.Invoke(c);
                    // Built from c after the callback, so the Id and any change the callback made
                    // to the Name are both carried over.
                    AxisesModel m = new AxisesModel() { Id = c.ReturnId, Name = c.Name, Content = c.Content };
                    TreeNode node = new TreeNode();
                    node.Text = m.Name;
                    node.Tag = m;
                    this.AxisesTreeView.Nodes.Add(node);
                    AxisesTreeView.SetCurrentNode(node, true);
                }
            }
        }

        private void AxisesListContentTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // A multiline TextBox does not handle Ctrl+A by itself.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        /// <summary>
        /// Checked before normal key handling, so Escape closes the form whichever control has
        /// focus, including the text box.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                // Returning true stops Escape from reaching any other control after the form
                // closes.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// components owns the context menu, so it is disposed along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are added fill-first, so in WinForms docking order the top link bar takes its
        /// strip first, the tree panel docks left, and the text box fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel2 = new System.Windows.Forms.Panel();
            this.AxisesListContentTextBox = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.AxisesTreeView = new NY.Common.WinForm.UserControls.MyTreeView();
            this.AxisesMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ReturnTextMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.panel10 = new System.Windows.Forms.Panel();
            this.InsertChar2LinkLabel = new System.Windows.Forms.LinkLabel();
            this.BuildAxises2LinkLabel = new System.Windows.Forms.LinkLabel();
            this.CreateLinkLabel = new System.Windows.Forms.LinkLabel();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.AxisesMenu.SuspendLayout();
            this.panel10.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.AxisesListContentTextBox);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(150, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(234, 335);
            this.panel2.TabIndex = 19;
            // 
            // AxisesListContentTextBox
            // 
            this.AxisesListContentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AxisesListContentTextBox.Location = new System.Drawing.Point(0, 0);
            this.AxisesListContentTextBox.Multiline = true;
            this.AxisesListContentTextBox.Name = "AxisesListContentTextBox";
            this.AxisesListContentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.AxisesListContentTextBox.Size = new System.Drawing.Size(234, 335);
            this.AxisesListContentTextBox.TabIndex = 21;
            this.AxisesListContentTextBox.WordWrap = false;
            this.AxisesListContentTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AxisesListContentTextBox_KeyDown);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.AxisesTreeView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 26);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(150, 335);
            this.panel1.TabIndex = 18;
            // 
            // AxisesTreeView
            // 
            this.AxisesTreeView.AllowDrop = true;
            this.AxisesTreeView.ContextMenuStrip = this.AxisesMenu;
            this.AxisesTreeView.CurrentNodeBackColor = System.Drawing.SystemColors.Highlight;
            this.AxisesTreeView.CurrentNodeFontStyle = System.Drawing.FontStyle.Regular;
            this.AxisesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AxisesTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.AxisesTreeView.HideSelection = false;
            this.AxisesTreeView.Location = new System.Drawing.Point(0, 0);
            this.AxisesTreeView.Name = "AxisesTreeView";
            this.AxisesTreeView.Size = new System.Drawing.Size(150, 335);
            this.AxisesTreeView.TabIndex = 17;
            this.AxisesTreeView.TreeNodeDoubleClick += new NY.Common.WinForm.UserControls.MyTreeView.TreeNodeDoubleClickHandle(this.AxisesTreeView_TreeNodeDoubleClick);
            this.AxisesTreeView.TreeNodeChanged += new NY.Common.WinForm.UserControls.MyTreeView.TreeNodeChangedHandle(this.AxisesTreeView_TreeNodeChanged);
            // 
            // AxisesMenu
            // 
            this.AxisesMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.AxisesMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ReturnTextMenu,
            this.DeleteMenu});
            this.AxisesMenu.Name = "ProjectContextMenuStrip";
            this.AxisesMenu.Size = new System.Drawing.Size(101, 48);
            this.AxisesMenu.Opening += new System.ComponentModel.CancelEventHandler(this.AxisesMenu_Opening);
            // 
            // ReturnTextMenu
            // 
            this.ReturnTextMenu.Name = "ReturnTextMenu";
            this.ReturnTextMenu.Size = new System.Drawing.Size(100, 22);
            this.ReturnTextMenu.Text = "调入";
            this.ReturnTextMenu.Click += new System.EventHandler(this.ReturnTextMenu_Click);
            // 
            // DeleteMenu
            // 
            this.DeleteMenu.Name = "DeleteMenu";
            this.DeleteMenu.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.DeleteMenu.ShowShortcutKeys = false;
            this.DeleteMenu.Size = new System.Drawing.Size(100, 22);
            this.DeleteMenu.Text = "删除";
            this.DeleteMenu.Click += new System.EventHandler(this.DeleteMenu_Click);
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.InsertChar2LinkLabel);
            this.panel10.Controls.Add(this.BuildAxises2LinkLabel);
            this.panel10.Controls.Add(this.CreateLinkLabel);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel10.Location = new System.Drawing.Point(0, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(384, 26);
            this.panel10.TabIndex = 14;
            // 
            // InsertChar2LinkLabel
            // 
            this.InsertChar2LinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.InsertChar2LinkLabel.AutoSize = true;
            this.InsertChar2LinkLabel.LinkColor = System.Drawing.Color.DodgerBlue;
            this.InsertChar2LinkLabel.Location = new System.Drawing.Point(300, 7);
            this.InsertChar2LinkLabel.Name = "InsertChar2LinkLabel";
            this.InsertChar2LinkLabel.Size = new System.Drawing.Size(77, 12);
            this.InsertChar2LinkLabel.TabIndex = 94;
            this.InsertChar2LinkLabel.TabStop = true;
            this.InsertChar2LinkLabel.Text = "插入特殊字符";
            this.InsertChar2LinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.InsertChar2LinkLabel_LinkClicked);
            // 
            // BuildAxises2LinkLabel
            // 
            this.BuildAxises2LinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BuildAxises2LinkLabel.AutoSize = true;
            this.BuildAxises2LinkLabel.LinkColor = System.Drawing.Color.DodgerBlue;
            this.BuildAxises2LinkLabel.Location = new System.Drawing.Point(220, 7);
            this.BuildAxises2LinkLabel.Name = "BuildAxises2LinkLabel";
            this.BuildAxises2LinkLabel.Size = new System.Drawing.Size(77, 12);
            this.BuildAxises2LinkLabel.TabIndex = 91;
            this.BuildAxises2LinkLabel.TabStop = true;
            this.BuildAxises2LinkLabel.Text = "批量生成轴线";
            this.BuildAxises2LinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BuildAxises2LinkLabel_LinkClicked);
            // 
            // CreateLinkLabel
            // 
            this.CreateLinkLabel.AutoSize = true;
            this.CreateLinkLabel.LinkColor = System.Drawing.Color.DodgerBlue;
            this.CreateLinkLabel.Location = new System.Drawing.Point(3, 7);
            this.CreateLinkLabel.Name = "CreateLinkLabel";
            this.CreateLinkLabel.Size = new System.Drawing.Size(77, 12);
            this.CreateLinkLabel.TabIndex = 79;
            this.CreateLinkLabel.TabStop = true;
            this.CreateLinkLabel.Text = "新建常用轴线";
            this.CreateLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateLinkLabel_LinkClicked);
            // 
            // AxisesManageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel10);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AxisesManageForm";
            this.ShowIcon = false;
            this.Text = " 常用轴线";
            this.Shown += new System.EventHandler(this.AxisesManageForm_Shown);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.AxisesMenu.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Its Tag holds the AxisesModel being edited, the same instance that the matching tree
        /// node holds.
        /// </summary>
        private System.Windows.Forms.TextBox AxisesListContentTextBox;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Each root node's Tag holds an AxisesModel, and the context menu's actions work on its
        /// SelectedNodes.
        /// </summary>
        private NY.Common.WinForm.UserControls.MyTreeView AxisesTreeView;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.LinkLabel InsertChar2LinkLabel;
        private System.Windows.Forms.LinkLabel BuildAxises2LinkLabel;
        private System.Windows.Forms.LinkLabel CreateLinkLabel;
        private System.Windows.Forms.ContextMenuStrip AxisesMenu;
        private System.Windows.Forms.ToolStripMenuItem ReturnTextMenu;
        private System.Windows.Forms.ToolStripMenuItem DeleteMenu;

        /// <summary>
        /// Mutable, so UpdateAxiseListContent can sync Content in place on the instance shared by
        /// the tree node and the text box Tag.
        /// </summary>
        public class AxisesModel
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Content { get; set; }
        }
        /// <summary>
        /// Passed to the create callback as input and read back after it for ReturnId.
        /// </summary>
        public class CreateAxisesModel
        {
            public string Name { get; set; }
            public string Content { get; set; }
            /// <summary>
            /// Set by the create callback to the new entry's Id.
            /// </summary>
            public string ReturnId { get; set; }
        }
        /// <summary>
        /// Carries the whole entry, not only the changed content.
        /// </summary>
        public class UpdateAxisesModel
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Content { get; set; }
        }
    }
}
