using System.Drawing;
using System.Windows.Forms;
using NY.Common.WinForm.UserControls;

namespace GarroRa.Forms
{
    partial class MbForm
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MbTreeView = new MyTreeView();
            this.MbMenu = new ContextMenuStrip(this.components);
            this.AddTableMenu = new ToolStripMenuItem();
            this.CollectionMenu = new ToolStripMenuItem();
            this.AddToTemplateToolStripMenuItem = new ToolStripMenuItem();
            this.AddToTemplateTableToolStripMenuItem = new ToolStripMenuItem();
            this.AddToTemplateBydToolStripMenuItem = new ToolStripMenuItem();
            this.AddOfficialMbMenuItem = new ToolStripMenuItem();
            this.ManageSelfMbMenuItem = new ToolStripMenuItem();
            this.ManageSelfBYDMbMenuItem = new ToolStripMenuItem();
            this.ManageSelfOriginalRecordMbMenuItem = new ToolStripMenuItem();
            this.MBTreeViewNodeImageList = new ImageList(this.components);
            this.TopPanel = new Panel();
            this.TopTool = new ToolStrip();
            this.AddToolButton = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.ExpandTreeNodeButton = new ToolStripButton();
            this.CollapseTreeNodeButton = new ToolStripButton();
            this.SearchToolButton = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.ShowAllToolButton = new ToolStripButton();
            this.HadTableToolButton = new ToolStripButton();
            this.ReloadToolButton = new ToolStripButton();
            this.MBSplitContainer = new SplitContainer();
            this.MBForHasTableTreeView = new MyTreeView();
            this.MbMenu.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.TopTool.SuspendLayout();
            this.MBSplitContainer.Panel1.SuspendLayout();
            this.MBSplitContainer.Panel2.SuspendLayout();
            this.MBSplitContainer.SuspendLayout();
            this.SuspendLayout();
            //
            // MBTreeViewNodeImageList: small drawn images under the keys the tree nodes use
            //
            this.MBTreeViewNodeImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.MBTreeViewNodeImageList.ImageSize = new Size(16, 16);
            this.MBTreeViewNodeImageList.Images.Add("Mb", CreateNodeImage(Color.SteelBlue, "模"));
            this.MBTreeViewNodeImageList.Images.Add("folder", CreateNodeImage(Color.Goldenrod, ""));
            this.MBTreeViewNodeImageList.Images.Add("shi", CreateNodeImage(Color.SeaGreen, "施"));
            this.MBTreeViewNodeImageList.Images.Add("Selfshi", CreateNodeImage(Color.Peru, "报"));
            // Node-type keys (MbNodeType names; "Self" + name for self-built nodes) with the type's letter.
            var nodeTypes = new[] { "Folder", "Shi", "Jian", "Bu", "Zhi", "Xiang" };
            var nodeTypeTexts = new[] { "", "施", "检", "部", "子", "项" };
            for (var i = 0; i < nodeTypes.Length; i++)
            {
                var color = i == 0 ? Color.Goldenrod : Color.SeaGreen;
                this.MBTreeViewNodeImageList.Images.Add(nodeTypes[i], CreateNodeImage(color, nodeTypeTexts[i]));
                this.MBTreeViewNodeImageList.Images.Add("Self" + nodeTypes[i], CreateNodeImage(i == 0 ? color : Color.Peru, nodeTypeTexts[i]));
            }
            //
            // MbMenu
            //
            this.MbMenu.Items.AddRange(new ToolStripItem[] {
            this.AddTableMenu,
            this.CollectionMenu,
            this.AddToTemplateToolStripMenuItem,
            this.AddOfficialMbMenuItem,
            this.ManageSelfMbMenuItem,
            this.ManageSelfBYDMbMenuItem,
            this.ManageSelfOriginalRecordMbMenuItem});
            this.MbMenu.Name = "MbMenu";
            this.MbMenu.Opening += new System.ComponentModel.CancelEventHandler(this.MBMenu_Opening);
            this.AddTableMenu.Name = "AddTableMenu";
            this.AddTableMenu.Text = "新建表格";
            this.AddTableMenu.Click += new System.EventHandler(this.AddTableMenu_Click);
            this.CollectionMenu.Name = "CollectionMenu";
            this.CollectionMenu.Text = "生成汇总表";
            this.CollectionMenu.Click += new System.EventHandler(this.CollectionMenu_Click);
            this.AddToTemplateToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.AddToTemplateTableToolStripMenuItem,
            this.AddToTemplateBydToolStripMenuItem});
            this.AddToTemplateToolStripMenuItem.Name = "AddToTemplateToolStripMenuItem";
            this.AddToTemplateToolStripMenuItem.Text = "添加至自建模板";
            this.AddToTemplateTableToolStripMenuItem.Name = "AddToTemplateTableToolStripMenuItem";
            this.AddToTemplateTableToolStripMenuItem.Text = "添加至自建模板表格";
            this.AddToTemplateTableToolStripMenuItem.Click += new System.EventHandler(this.AddToTemplateTableToolStripMenuItem_Click);
            this.AddToTemplateBydToolStripMenuItem.Name = "AddToTemplateBydToolStripMenuItem";
            this.AddToTemplateBydToolStripMenuItem.Text = "添加至自建模板报验单";
            this.AddToTemplateBydToolStripMenuItem.Click += new System.EventHandler(this.AddToTemplateBydToolStripMenuItem_Click);
            this.AddOfficialMbMenuItem.Name = "AddOfficialMbMenuItem";
            this.AddOfficialMbMenuItem.Text = "添加官方模板";
            this.AddOfficialMbMenuItem.Click += new System.EventHandler(this.AddOfficialMbMenuItem_Click);
            this.ManageSelfMbMenuItem.Name = "ManageSelfMbMenuItem";
            this.ManageSelfMbMenuItem.Text = "管理自建模板表格";
            this.ManageSelfMbMenuItem.Click += new System.EventHandler(this.ManageSelfMbMenuItem_Click);
            this.ManageSelfBYDMbMenuItem.Name = "ManageSelfBYDMbMenuItem";
            this.ManageSelfBYDMbMenuItem.Text = "管理自建模板报验单";
            this.ManageSelfBYDMbMenuItem.Click += new System.EventHandler(this.ManageSelfBYDMbMenuItem_Click);
            // The original-record root is not shown in the tree, so its menu item stays hidden.
            this.ManageSelfOriginalRecordMbMenuItem.Name = "ManageSelfOriginalRecordMbMenuItem";
            this.ManageSelfOriginalRecordMbMenuItem.Text = "管理自建模板原始记录";
            this.ManageSelfOriginalRecordMbMenuItem.Visible = false;
            this.ManageSelfOriginalRecordMbMenuItem.Click += new System.EventHandler(this.ManageSelfOriginalRecordMbMenuItem_Click);
            //
            // TopTool
            //
            this.TopTool.Dock = DockStyle.Fill;
            this.TopTool.GripStyle = ToolStripGripStyle.Hidden;
            this.TopTool.Items.AddRange(new ToolStripItem[] {
            this.AddToolButton,
            this.toolStripSeparator2,
            this.ExpandTreeNodeButton,
            this.CollapseTreeNodeButton,
            this.SearchToolButton,
            this.toolStripSeparator1,
            this.ShowAllToolButton,
            this.HadTableToolButton,
            this.ReloadToolButton});
            this.TopTool.Name = "TopTool";
            this.AddToolButton.Name = "AddToolButton";
            this.AddToolButton.Text = "添加";
            this.AddToolButton.ToolTipText = "添加官方模板";
            this.AddToolButton.Click += new System.EventHandler(this.AddToolButton_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.ExpandTreeNodeButton.Name = "ExpandTreeNodeButton";
            this.ExpandTreeNodeButton.Text = "展开";
            this.ExpandTreeNodeButton.Click += new System.EventHandler(this.ExpandTreeNodeButton_Click);
            this.CollapseTreeNodeButton.Name = "CollapseTreeNodeButton";
            this.CollapseTreeNodeButton.Text = "折叠";
            this.CollapseTreeNodeButton.Click += new System.EventHandler(this.CollapseTreeNodeButton_Click);
            this.SearchToolButton.Name = "SearchToolButton";
            this.SearchToolButton.Text = "查找";
            this.SearchToolButton.Click += new System.EventHandler(this.SearchToolButton_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.ShowAllToolButton.Name = "ShowAllToolButton";
            this.ShowAllToolButton.Text = "全部";
            this.ShowAllToolButton.Click += new System.EventHandler(this.ShowAllToolButton_Click);
            this.HadTableToolButton.Name = "HadTableToolButton";
            this.HadTableToolButton.Text = "已做";
            this.HadTableToolButton.Click += new System.EventHandler(this.HadTableToolButton_Click);
            this.ReloadToolButton.Name = "ReloadToolButton";
            this.ReloadToolButton.Text = "刷新";
            this.ReloadToolButton.Click += new System.EventHandler(this.ReloadToolButton_Click);
            //
            // TopPanel
            //
            this.TopPanel.Controls.Add(this.TopTool);
            this.TopPanel.Dock = DockStyle.Top;
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(320, 27);
            //
            // MbTreeView
            //
            this.MbTreeView.ContextMenuStrip = this.MbMenu;
            this.MbTreeView.Dock = DockStyle.Fill;
            this.MbTreeView.HideSelection = false;
            this.MbTreeView.ImageList = this.MBTreeViewNodeImageList;
            this.MbTreeView.Name = "MbTreeView";
            this.MbTreeView.TreeNodeChanged += this.MBTreeView_TreeNodeChanged;
            this.MbTreeView.TreeNodeDoubleClick += this.MBTreeView_TreeNodeDoubleClick;
            this.MbTreeView.BeforeCollapse += new TreeViewCancelEventHandler(this.MBTreeView_BeforeCollapse);
            this.MbTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.MBTreeView_BeforeExpand);
            this.MbTreeView.Click += new System.EventHandler(this.MbTreeView_Click);
            this.MbTreeView.Enter += new System.EventHandler(this.MBTreeView_Enter);
            //
            // MBForHasTableTreeView
            //
            this.MBForHasTableTreeView.Dock = DockStyle.Fill;
            this.MBForHasTableTreeView.HideSelection = false;
            this.MBForHasTableTreeView.ImageList = this.MBTreeViewNodeImageList;
            this.MBForHasTableTreeView.Name = "MBForHasTableTreeView";
            this.MBForHasTableTreeView.TreeNodeChanged += this.MBForHasTableTreeView_TreeNodeChanged;
            //
            // MBSplitContainer: the template tree above, the has-table tree below
            //
            this.MBSplitContainer.Dock = DockStyle.Fill;
            this.MBSplitContainer.Name = "MBSplitContainer";
            this.MBSplitContainer.Orientation = Orientation.Horizontal;
            this.MBSplitContainer.Panel1.Controls.Add(this.MbTreeView);
            this.MBSplitContainer.Panel2.Controls.Add(this.MBForHasTableTreeView);
            this.MBSplitContainer.Size = new Size(320, 673);
            this.MBSplitContainer.SplitterDistance = 336;
            //
            // MbForm
            //
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(320, 700);
            this.Controls.Add(this.MBSplitContainer);
            this.Controls.Add(this.TopPanel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MbForm";
            this.Text = "模板";
            this.Shown += new System.EventHandler(this.MbForm_Shown);
            this.MbMenu.ResumeLayout(false);
            this.TopTool.ResumeLayout(false);
            this.TopTool.PerformLayout();
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.MBSplitContainer.Panel1.ResumeLayout(false);
            this.MBSplitContainer.Panel2.ResumeLayout(false);
            this.MBSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>A 16x16 tree image: a coloured square with the node type's letter.</summary>
        private static Image CreateNodeImage(Color color, string text)
        {
            var image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image))
            using (var brush = new SolidBrush(color))
            using (var font = new Font(SystemFonts.DefaultFont.FontFamily, 7f))
            {
                g.FillRectangle(brush, 1, 2, 14, 12);
                if (text.Length > 0)
                {
                    g.DrawString(text, font, Brushes.White, 0, 2);
                }
            }
            return image;
        }

        #endregion
    }
}
