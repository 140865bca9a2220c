using System.Drawing;
using System.Windows.Forms;
using NY.Common.WinForm.UserControls;

namespace GarroRa.Forms
{
    partial class TablePackageForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.PackageTreeView = new MyTreeView();
            this.PackageMenu = new ContextMenuStrip(this.components);
            this.AddInfoPackageMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.AddPackageMenuItem = new ToolStripMenuItem();
            this.AddChildPackageMenuItem = new ToolStripMenuItem();
            this.RenameMenuItem = new ToolStripMenuItem();
            this.DeleteMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.UpMenuItem = new ToolStripMenuItem();
            this.DownMenuItem = new ToolStripMenuItem();
            this.UpGradeMenuItem = new ToolStripMenuItem();
            this.DownGradeMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.PlannedCompletionDateMenuItem = new ToolStripMenuItem();
            this.TopPanel = new Panel();
            this.TopTool = new ToolStrip();
            this.AddToolButton = new ToolStripButton();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.ExpandTreeNodeButton = new ToolStripButton();
            this.CollapseTreeNodeButton = new ToolStripButton();
            this.SearchToolButton = new ToolStripButton();
            this.ReloadToolButton = new ToolStripButton();
            this.PackageMenu.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.TopTool.SuspendLayout();
            this.SuspendLayout();
            //
            // PackageMenu
            //
            this.PackageMenu.Items.AddRange(new ToolStripItem[] {
            this.AddInfoPackageMenuItem,
            this.toolStripSeparator1,
            this.AddPackageMenuItem,
            this.AddChildPackageMenuItem,
            this.RenameMenuItem,
            this.DeleteMenuItem,
            this.toolStripSeparator2,
            this.UpMenuItem,
            this.DownMenuItem,
            this.UpGradeMenuItem,
            this.DownGradeMenuItem,
            this.toolStripSeparator3,
            this.PlannedCompletionDateMenuItem});
            this.PackageMenu.Name = "PackageMenu";
            this.PackageMenu.Opening += new System.ComponentModel.CancelEventHandler(this.PackageMenu_Opening);
            this.AddInfoPackageMenuItem.Name = "AddInfoPackageMenuItem";
            this.AddInfoPackageMenuItem.Text = "新建工序表格";
            this.AddInfoPackageMenuItem.Click += new System.EventHandler(this.AddInfoPackageMenuItem_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.AddPackageMenuItem.Name = "AddPackageMenuItem";
            this.AddPackageMenuItem.Text = "新建表格包";
            this.AddPackageMenuItem.Click += new System.EventHandler(this.AddPackageMenuItem_Click);
            this.AddChildPackageMenuItem.Name = "AddChildPackageMenuItem";
            this.AddChildPackageMenuItem.Text = "新建子表格包";
            this.AddChildPackageMenuItem.Click += new System.EventHandler(this.AddChildPackageMenuItem_Click);
            this.RenameMenuItem.Name = "RenameMenuItem";
            this.RenameMenuItem.Text = "重命名";
            this.RenameMenuItem.Click += new System.EventHandler(this.RenameMenuItem_Click);
            this.DeleteMenuItem.Name = "DeleteMenuItem";
            this.DeleteMenuItem.Text = "删除";
            this.DeleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.UpMenuItem.Name = "UpMenuItem";
            this.UpMenuItem.Text = "上移";
            this.UpMenuItem.Click += new System.EventHandler(this.UpMenuItem_Click);
            this.DownMenuItem.Name = "DownMenuItem";
            this.DownMenuItem.Text = "下移";
            this.DownMenuItem.Click += new System.EventHandler(this.DownMenuItem_Click);
            this.UpGradeMenuItem.Name = "UpGradeMenuItem";
            this.UpGradeMenuItem.Text = "升级";
            this.UpGradeMenuItem.Click += new System.EventHandler(this.UpGradeMenuItem_Click);
            this.DownGradeMenuItem.Name = "DownGradeMenuItem";
            this.DownGradeMenuItem.Text = "降级";
            this.DownGradeMenuItem.Click += new System.EventHandler(this.DownGradeMenuItem_Click);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.PlannedCompletionDateMenuItem.Name = "PlannedCompletionDateMenuItem";
            this.PlannedCompletionDateMenuItem.Text = "计划完成日期";
            this.PlannedCompletionDateMenuItem.Click += new System.EventHandler(this.PlannedCompletionDateMenuItem_Click);
            //
            // TopTool
            //
            this.TopTool.Dock = DockStyle.Fill;
            this.TopTool.GripStyle = ToolStripGripStyle.Hidden;
            this.TopTool.Items.AddRange(new ToolStripItem[] {
            this.AddToolButton,
            this.toolStripSeparator4,
            this.ExpandTreeNodeButton,
            this.CollapseTreeNodeButton,
            this.SearchToolButton,
            this.ReloadToolButton});
            this.TopTool.Name = "TopTool";
            this.AddToolButton.Name = "AddToolButton";
            this.AddToolButton.Text = "添加";
            this.AddToolButton.ToolTipText = "新建表格包";
            this.AddToolButton.Click += new System.EventHandler(this.AddPackageMenuItem_Click);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.ExpandTreeNodeButton.Name = "ExpandTreeNodeButton";
            this.ExpandTreeNodeButton.Text = "展开";
            this.ExpandTreeNodeButton.Click += new System.EventHandler(this.ExpandTreeNodeButton_Click);
            this.CollapseTreeNodeButton.Name = "CollapseTreeNodeButton";
            this.CollapseTreeNodeButton.Text = "折叠";
            this.CollapseTreeNodeButton.Click += new System.EventHandler(this.CollapseTreeNodeButton_Click);
            this.SearchToolButton.Name = "SearchToolButton";
            this.SearchToolButton.Text = "查找";
            this.SearchToolButton.Click += new System.EventHandler(this.SearchToolButton_Click);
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
            // PackageTreeView
            //
            this.PackageTreeView.ContextMenuStrip = this.PackageMenu;
            this.PackageTreeView.Dock = DockStyle.Fill;
            this.PackageTreeView.HideSelection = false;
            this.PackageTreeView.Name = "PackageTreeView";
            this.PackageTreeView.TreeNodeChanged += this.PackageTreeView_TreeNodeChanged;
            this.PackageTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.PackageTreeView_BeforeExpand);
            //
            // TablePackageForm
            //
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(320, 700);
            this.Controls.Add(this.PackageTreeView);
            this.Controls.Add(this.TopPanel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "TablePackageForm";
            this.Text = "表格包";
            this.Shown += new System.EventHandler(this.TablePackageForm_Shown);
            this.PackageMenu.ResumeLayout(false);
            this.TopTool.ResumeLayout(false);
            this.TopTool.PerformLayout();
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private MyTreeView PackageTreeView;
        private ContextMenuStrip PackageMenu;
        private ToolStripMenuItem AddInfoPackageMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem AddPackageMenuItem;
        private ToolStripMenuItem AddChildPackageMenuItem;
        private ToolStripMenuItem RenameMenuItem;
        private ToolStripMenuItem DeleteMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem UpMenuItem;
        private ToolStripMenuItem DownMenuItem;
        private ToolStripMenuItem UpGradeMenuItem;
        private ToolStripMenuItem DownGradeMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem PlannedCompletionDateMenuItem;
        private Panel TopPanel;
        private ToolStrip TopTool;
        private ToolStripButton AddToolButton;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton ExpandTreeNodeButton;
        private ToolStripButton CollapseTreeNodeButton;
        private ToolStripButton SearchToolButton;
        private ToolStripButton ReloadToolButton;
    }
}
