namespace GarroRa.Forms {
    using NY.Common;
    using NY.Common.Bus;
    using NY.Common.WinForm.UserControls;
    using GarroRa.Commands.Mbs;
    using GarroRa.Commands.UnitProjects;
    using GarroRa.Events.Infos;
    using GarroRa.Events.Mains;
    using GarroRa.Events.Mbs;
    using GarroRa.Events.Packages;
    using GarroRa.Events.UnitProjects;
    using GarroRa.Utils;
    

    partial class UnitProjectForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitProjectForm));
            
            
            
            ///
            /// InfoMenu
            ///			
            InfoMenu = new System.Windows.Forms.ContextMenuStrip(components);
            CreateTableMenu = new System.Windows.Forms.ToolStripMenuItem();
            CopyTableMenu = new System.Windows.Forms.ToolStripMenuItem();
            CollectionMenu = new System.Windows.Forms.ToolStripMenuItem();
            BaoYanMenu = new System.Windows.Forms.ToolStripMenuItem();
            InfoMenuBaoSelectedNodes = new System.Windows.Forms.ToolStripMenuItem();
            InfoMenuBaoSameLevelNodes = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            InfoDeleteBaoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            InfoDeleteSameLevelBaoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            YuanShiMenu = new System.Windows.Forms.ToolStripMenuItem();
            InfoMenuYuanSelectedNodes = new System.Windows.Forms.ToolStripMenuItem();
            InfoMenuYuanSameLevelNodes = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            InfoDeleteYuanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            InfoDeleteSameLevelYuanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            InfoNumberMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AdjustSortMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MoveInfoToolMenu = new System.Windows.Forms.ToolStripMenuItem();
            CopyToUnitProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ReplaceTextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            SetDateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            OutputPdfMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            OutputXmlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            OutputExcelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            OutputExcelSingleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            OutputExcelSameLevelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            UploadSpaceLiMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            InfoSignatureSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            InfoSubmitSignatureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            RenameMenu = new System.Windows.Forms.ToolStripMenuItem();
            DeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
            
            ///
            /// InfoTreeViewImageList
            ///			
            InfoTreeViewImageList = new System.Windows.Forms.ImageList(components);
            
            ///
            /// TopPanel
            ///			
            TopPanel = new System.Windows.Forms.Panel();
            TopTool = new System.Windows.Forms.ToolStrip();
            SwitchUnitProjectToolButton = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            AddInfoToolButton = new System.Windows.Forms.ToolStripButton();
            AddPackageToolButton = new System.Windows.Forms.ToolStripButton();
            AddFolderToolButton = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            RefreshToolButton = new System.Windows.Forms.ToolStripButton();
            
            ///
            /// PackageMenu
            ///			
            PackageMenu = new System.Windows.Forms.ContextMenuStrip(components);
            CheckPackageUpdateOrNotAndUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            ExpandNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CollapseNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ExpandNodeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CollapseNodeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            PackagePrintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageCollectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageBaoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageBaoBuildMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            GenerateSameLevelBydToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            PackageDeleteBaoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageYuanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageYuanBuildMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            PackageDeleteYuanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageReNumberMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageRemoveItemToolMenu = new System.Windows.Forms.ToolStripMenuItem();
            PackageCopyToUnitProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageReplaceTextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageSetDateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageSetPlannedCompletionDateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            PackageOutputPdfMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageOutputXmlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageOutputExcelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageOutputExcelSingleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageOutputExcelSameLevelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageUploadSpaceLiMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            PackageSignatureSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageSubmitSignatureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            PackageRenameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PackageDeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            
            ///
            /// MBTreeViewNodeImageList
            ///			
            MBTreeViewNodeImageList = new System.Windows.Forms.ImageList(components);
            
            ///
            /// AddingProgressBar
            ///			
            AddingProgressBar = new System.Windows.Forms.ProgressBar();
            
            ///
            /// PackageTreeView
            ///			
            PackageTreeView = new NY.Common.WinForm.UserControls.MyTreeView();
            
            ///
            /// InfoTreeView
            ///			
            InfoTreeView = new NY.Common.WinForm.UserControls.MyTreeView();
            PackageAdjustSortMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.InfoMenu.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.TopTool.SuspendLayout();
            this.PackageMenu.SuspendLayout();
            this.SuspendLayout();
            
            ///
            /// InfoMenu
            ///			
            this.InfoMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.InfoMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.CreateTableMenu, this.CopyTableMenu, this.CollectionMenu, this.BaoYanMenu, this.YuanShiMenu, this.toolStripSeparator6, this.InfoNumberMenuItem, this.AdjustSortMenuItem, this.MoveInfoToolMenu, this.CopyToUnitProjectMenuItem, this.ReplaceTextMenuItem, this.SetDateMenuItem, this.toolStripSeparator11, this.OutputPdfMenuItem, this.OutputXmlMenuItem, this.OutputExcelMenuItem, this.UploadSpaceLiMenuItem, this.toolStripSeparator12, this.InfoSignatureSettingMenuItem, this.InfoSubmitSignatureMenuItem, this.toolStripSeparator5, this.RenameMenu, this.DeleteMenu});
            this.InfoMenu.Name = "ProjectContextMenuStrip";
            this.InfoMenu.Size = new System.Drawing.Size(165, 522);
            this.InfoMenu.Opening += new System.ComponentModel.CancelEventHandler(this.InfoMenu_Opening);
            ///
            /// CreateTableMenu
            ///			
            this.CreateTableMenu.Image = BlankImage();
            this.CreateTableMenu.Name = "CreateTableMenu";
            this.CreateTableMenu.Size = new System.Drawing.Size(164, 26);
            this.CreateTableMenu.Text = "新建表格";
            this.CreateTableMenu.Click += new System.EventHandler(this.InfoMenuCreateTable_Click);
            ///
            /// CopyTableMenu
            ///			
            this.CopyTableMenu.Image = BlankImage();
            this.CopyTableMenu.Name = "CopyTableMenu";
            this.CopyTableMenu.Size = new System.Drawing.Size(164, 26);
            this.CopyTableMenu.Text = "复制表格";
            this.CopyTableMenu.Click += new System.EventHandler(this.InfoMenuCopy_Click);
            ///
            /// CollectionMenu
            ///			
            this.CollectionMenu.Image = BlankImage();
            this.CollectionMenu.Name = "CollectionMenu";
            this.CollectionMenu.Size = new System.Drawing.Size(164, 26);
            this.CollectionMenu.Text = "生成汇总";
            this.CollectionMenu.Click += new System.EventHandler(this.InfoMenuReCollection_Click);
            ///
            /// BaoYanMenu
            ///			
            this.BaoYanMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.InfoMenuBaoSelectedNodes, this.InfoMenuBaoSameLevelNodes, this.toolStripSeparator7, this.InfoDeleteBaoMenuItem, this.InfoDeleteSameLevelBaoMenuItem});
            this.BaoYanMenu.Image = BlankImage();
            this.BaoYanMenu.Name = "BaoYanMenu";
            this.BaoYanMenu.Size = new System.Drawing.Size(164, 26);
            this.BaoYanMenu.Text = "报验单";
            ///
            /// InfoMenuBaoSelectedNodes
            ///			
            this.InfoMenuBaoSelectedNodes.Name = "InfoMenuBaoSelectedNodes";
            this.InfoMenuBaoSelectedNodes.Size = new System.Drawing.Size(160, 22);
            this.InfoMenuBaoSelectedNodes.Text = "生成报验单";
            this.InfoMenuBaoSelectedNodes.Click += new System.EventHandler(this.InfoMenuBaoSelectedNodes_Click);
            ///
            /// InfoMenuBaoSameLevelNodes
            ///			
            this.InfoMenuBaoSameLevelNodes.Name = "InfoMenuBaoSameLevelNodes";
            this.InfoMenuBaoSameLevelNodes.Size = new System.Drawing.Size(160, 22);
            this.InfoMenuBaoSameLevelNodes.Text = "生成同级报验单";
            this.InfoMenuBaoSameLevelNodes.Click += new System.EventHandler(this.InfoMenuBaoSameLevelNodes_Click);
            ///
            /// toolStripSeparator7
            ///			
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(157, 6);
            ///
            /// InfoDeleteBaoMenuItem
            ///			
            this.InfoDeleteBaoMenuItem.Name = "InfoDeleteBaoMenuItem";
            this.InfoDeleteBaoMenuItem.Size = new System.Drawing.Size(160, 22);
            this.InfoDeleteBaoMenuItem.Text = "清除报验单";
            this.InfoDeleteBaoMenuItem.Click += new System.EventHandler(this.InfoDeleteBaoMenuItem_Click);
            ///
            /// InfoDeleteSameLevelBaoMenuItem
            ///			
            this.InfoDeleteSameLevelBaoMenuItem.Name = "InfoDeleteSameLevelBaoMenuItem";
            this.InfoDeleteSameLevelBaoMenuItem.Size = new System.Drawing.Size(160, 22);
            this.InfoDeleteSameLevelBaoMenuItem.Text = "清除同级报验单";
            this.InfoDeleteSameLevelBaoMenuItem.Click += new System.EventHandler(this.InfoDeleteSameLevelBaoMenuItem_Click);
            ///
            /// YuanShiMenu
            ///			
            this.YuanShiMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.InfoMenuYuanSelectedNodes, this.InfoMenuYuanSameLevelNodes, this.toolStripSeparator8, this.InfoDeleteYuanMenuItem, this.InfoDeleteSameLevelYuanMenuItem});
            this.YuanShiMenu.Image = BlankImage();
            this.YuanShiMenu.Name = "YuanShiMenu";
            this.YuanShiMenu.Size = new System.Drawing.Size(164, 26);
            this.YuanShiMenu.Text = "原始记录";
            ///
            /// InfoMenuYuanSelectedNodes
            ///			
            this.InfoMenuYuanSelectedNodes.Name = "InfoMenuYuanSelectedNodes";
            this.InfoMenuYuanSelectedNodes.Size = new System.Drawing.Size(172, 22);
            this.InfoMenuYuanSelectedNodes.Text = "生成原始记录";
            this.InfoMenuYuanSelectedNodes.Click += new System.EventHandler(this.InfoMenuYuanSelectedNodes_Click);
            ///
            /// InfoMenuYuanSameLevelNodes
            ///			
            this.InfoMenuYuanSameLevelNodes.Name = "InfoMenuYuanSameLevelNodes";
            this.InfoMenuYuanSameLevelNodes.Size = new System.Drawing.Size(172, 22);
            this.InfoMenuYuanSameLevelNodes.Text = "生成同级原始记录";
            this.InfoMenuYuanSameLevelNodes.Click += new System.EventHandler(this.InfoMenuYuanSameLevelNodes_Click);
            ///
            /// toolStripSeparator8
            ///			
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(169, 6);
            ///
            /// InfoDeleteYuanMenuItem
            ///			
            this.InfoDeleteYuanMenuItem.Name = "InfoDeleteYuanMenuItem";
            this.InfoDeleteYuanMenuItem.Size = new System.Drawing.Size(172, 22);
            this.InfoDeleteYuanMenuItem.Text = "清除原始记录";
            this.InfoDeleteYuanMenuItem.Click += new System.EventHandler(this.InfoDeleteYuanMenuItem_Click);
            ///
            /// InfoDeleteSameLevelYuanMenuItem
            ///			
            this.InfoDeleteSameLevelYuanMenuItem.Name = "InfoDeleteSameLevelYuanMenuItem";
            this.InfoDeleteSameLevelYuanMenuItem.Size = new System.Drawing.Size(172, 22);
            this.InfoDeleteSameLevelYuanMenuItem.Text = "清除同级原始记录";
            this.InfoDeleteSameLevelYuanMenuItem.Click += new System.EventHandler(this.InfoDeleteSameLevelYuanMenuItem_Click);
            ///
            /// toolStripSeparator6
            ///			
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(161, 6);
            ///
            /// InfoNumberMenuItem
            ///			
            this.InfoNumberMenuItem.Name = "InfoNumberMenuItem";
            this.InfoNumberMenuItem.Size = new System.Drawing.Size(164, 26);
            this.InfoNumberMenuItem.Text = "重新编号";
            this.InfoNumberMenuItem.Click += new System.EventHandler(this.InfoNumberMenuItem_Click);
            ///
            /// AdjustSortMenuItem
            ///			
            this.AdjustSortMenuItem.Name = "AdjustSortMenuItem";
            this.AdjustSortMenuItem.Size = new System.Drawing.Size(164, 26);
            this.AdjustSortMenuItem.Text = "表格顺序调整";
            this.AdjustSortMenuItem.Click += new System.EventHandler(this.AdjustSortMenuItem_Click);
            ///
            /// MoveInfoToolMenu
            ///			
            this.MoveInfoToolMenu.Name = "MoveInfoToolMenu";
            this.MoveInfoToolMenu.Size = new System.Drawing.Size(164, 26);
            this.MoveInfoToolMenu.Text = "移到目录";
            this.MoveInfoToolMenu.Click += new System.EventHandler(this.MoveInfoToolMenu_Click);
            ///
            /// CopyToUnitProjectMenuItem
            ///			
            this.CopyToUnitProjectMenuItem.Name = "CopyToUnitProjectMenuItem";
            this.CopyToUnitProjectMenuItem.Size = new System.Drawing.Size(164, 26);
            this.CopyToUnitProjectMenuItem.Text = "复制到单位工程";
            ///
            /// ReplaceTextMenuItem
            ///			
            this.ReplaceTextMenuItem.Name = "ReplaceTextMenuItem";
            this.ReplaceTextMenuItem.Size = new System.Drawing.Size(164, 26);
            this.ReplaceTextMenuItem.Text = "替换表格内容";
            this.ReplaceTextMenuItem.Click += new System.EventHandler(this.ReplaceTextMenuItem_Click);
            ///
            /// SetDateMenuItem
            ///			
            this.SetDateMenuItem.Name = "SetDateMenuItem";
            this.SetDateMenuItem.Size = new System.Drawing.Size(164, 26);
            this.SetDateMenuItem.Text = "调整报验日期";
            this.SetDateMenuItem.Click += new System.EventHandler(this.SetDateMenuItem_Click);
            ///
            /// toolStripSeparator11
            ///			
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(161, 6);
            ///
            /// OutputPdfMenuItem
            ///			
            this.OutputPdfMenuItem.Name = "OutputPdfMenuItem";
            this.OutputPdfMenuItem.Size = new System.Drawing.Size(164, 26);
            this.OutputPdfMenuItem.Text = "导出Pdf";
            this.OutputPdfMenuItem.Click += new System.EventHandler(this.ExportPdf_Click);
            ///
            /// OutputXmlMenuItem
            ///			
            this.OutputXmlMenuItem.Name = "OutputXmlMenuItem";
            this.OutputXmlMenuItem.Size = new System.Drawing.Size(164, 26);
            this.OutputXmlMenuItem.Text = "导出Xml";
            this.OutputXmlMenuItem.Click += new System.EventHandler(this.OutputXmlMenu_Click);
            ///
            /// OutputExcelMenuItem
            ///			
            this.OutputExcelMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.OutputExcelSingleMenuItem, this.OutputExcelSameLevelMenuItem});
            this.OutputExcelMenuItem.Name = "OutputExcelMenuItem";
            this.OutputExcelMenuItem.Size = new System.Drawing.Size(164, 26);
            this.OutputExcelMenuItem.Text = "导出Excel";
            ///
            /// OutputExcelSingleMenuItem
            ///			
            this.OutputExcelSingleMenuItem.Name = "OutputExcelSingleMenuItem";
            this.OutputExcelSingleMenuItem.Size = new System.Drawing.Size(153, 22);
            this.OutputExcelSingleMenuItem.Text = "导出Excel";
            this.OutputExcelSingleMenuItem.Click += new System.EventHandler(this.OutputExcelSingleMenu_Click);
            ///
            /// OutputExcelSameLevelMenuItem
            ///			
            this.OutputExcelSameLevelMenuItem.Name = "OutputExcelSameLevelMenuItem";
            this.OutputExcelSameLevelMenuItem.Size = new System.Drawing.Size(153, 22);
            this.OutputExcelSameLevelMenuItem.Text = "导出同级Excel";
            this.OutputExcelSameLevelMenuItem.Click += new System.EventHandler(this.OutputExcelSameLevelMenu_Click);
            ///
            /// UploadSpaceLiMenuItem
            ///			
            this.UploadSpaceLiMenuItem.Name = "UploadSpaceLiMenuItem";
            this.UploadSpaceLiMenuItem.Size = new System.Drawing.Size(164, 26);
            this.UploadSpaceLiMenuItem.Text = "上传空间示例";
            this.UploadSpaceLiMenuItem.Click += new System.EventHandler(this.UploadSpaceLiMenuItem_Click);
            ///
            /// toolStripSeparator12
            ///			
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(161, 6);
            ///
            /// InfoSignatureSettingMenuItem
            ///			
            this.InfoSignatureSettingMenuItem.Name = "InfoSignatureSettingMenuItem";
            this.InfoSignatureSettingMenuItem.Size = new System.Drawing.Size(164, 26);
            this.InfoSignatureSettingMenuItem.Text = "签章设置";
            this.InfoSignatureSettingMenuItem.Click += new System.EventHandler(this.SignatureSetting_Click);
            ///
            /// InfoSubmitSignatureMenuItem
            ///			
            this.InfoSubmitSignatureMenuItem.Name = "InfoSubmitSignatureMenuItem";
            this.InfoSubmitSignatureMenuItem.Size = new System.Drawing.Size(164, 26);
            this.InfoSubmitSignatureMenuItem.Text = "提交签章";
            this.InfoSubmitSignatureMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.InfoSubmitSignatureMenuItem.Click += new System.EventHandler(this.SubmitSignature_Click);
            ///
            /// toolStripSeparator5
            ///			
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(161, 6);
            ///
            /// RenameMenu
            ///			
            this.RenameMenu.Image = BlankImage();
            this.RenameMenu.Name = "RenameMenu";
            this.RenameMenu.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.RenameMenu.Size = new System.Drawing.Size(164, 26);
            this.RenameMenu.Text = "重命名";
            this.RenameMenu.Click += new System.EventHandler(this.InfoMenuRename_Click);
            ///
            /// DeleteMenu
            ///			
            this.DeleteMenu.Image = BlankImage();
            this.DeleteMenu.Name = "DeleteMenu";
            this.DeleteMenu.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.DeleteMenu.Size = new System.Drawing.Size(164, 26);
            this.DeleteMenu.Text = "删除";
            this.DeleteMenu.Click += new System.EventHandler(this.InfoMenuDelete_Click);
            ///
            /// InfoTreeViewImageList
            ///			
            this.InfoTreeViewImageList.Images.AddRange(BlankImages(7));
            this.InfoTreeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.InfoTreeViewImageList.Images.SetKeyName(0, "Node1");
            this.InfoTreeViewImageList.Images.SetKeyName(1, "Table21");
            this.InfoTreeViewImageList.Images.SetKeyName(2, "Table");
            this.InfoTreeViewImageList.Images.SetKeyName(3, "RelationTable");
            this.InfoTreeViewImageList.Images.SetKeyName(4, "Node");
            this.InfoTreeViewImageList.Images.SetKeyName(5, "Table2");
            this.InfoTreeViewImageList.Images.SetKeyName(6, "attachment");
            ///
            /// TopPanel
            ///			
            this.TopPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.TopPanel.Controls.Add(this.TopTool);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(802, 30);
            this.TopPanel.TabIndex = 7;
            ///
            /// TopTool
            ///			
            this.TopTool.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TopTool.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TopTool.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.TopTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.SwitchUnitProjectToolButton, this.toolStripSeparator3, this.AddInfoToolButton, this.AddPackageToolButton, this.AddFolderToolButton, this.toolStripSeparator4, this.RefreshToolButton});
            this.TopTool.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.TopTool.Location = new System.Drawing.Point(0, 0);
            this.TopTool.Name = "TopTool";
            this.TopTool.Size = new System.Drawing.Size(802, 30);
            this.TopTool.TabIndex = 7;
            this.TopTool.Text = "toolStrip1";
            ///
            /// SwitchUnitProjectToolButton
            ///			
            this.SwitchUnitProjectToolButton.Image = BlankImage();
            this.SwitchUnitProjectToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SwitchUnitProjectToolButton.Name = "SwitchUnitProjectToolButton";
            this.SwitchUnitProjectToolButton.Size = new System.Drawing.Size(124, 27);
            this.SwitchUnitProjectToolButton.Text = "单位(子单位)工程";
            this.SwitchUnitProjectToolButton.Click += new System.EventHandler(this.SwitchUnitProjectToolButton_Click);
            ///
            /// toolStripSeparator3
            ///			
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
            ///
            /// AddInfoToolButton
            ///			
            this.AddInfoToolButton.Image = BlankImage();
            this.AddInfoToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AddInfoToolButton.Name = "AddInfoToolButton";
            this.AddInfoToolButton.Size = new System.Drawing.Size(80, 27);
            this.AddInfoToolButton.Text = "新建表格";
            this.AddInfoToolButton.Click += new System.EventHandler(this.AddInfoToolButton_Click);
            ///
            /// AddPackageToolButton
            ///			
            this.AddPackageToolButton.Image = BlankImage();
            this.AddPackageToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AddPackageToolButton.Name = "AddPackageToolButton";
            this.AddPackageToolButton.Size = new System.Drawing.Size(104, 27);
            this.AddPackageToolButton.Text = "新建工序表格";
            this.AddPackageToolButton.ToolTipText = "新建表格";
            this.AddPackageToolButton.Click += new System.EventHandler(this.AddPackageToolButton_Click);
            ///
            /// AddFolderToolButton
            ///			
            this.AddFolderToolButton.Image = BlankImage();
            this.AddFolderToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AddFolderToolButton.Name = "AddFolderToolButton";
            this.AddFolderToolButton.Size = new System.Drawing.Size(80, 27);
            this.AddFolderToolButton.Text = "新建目录";
            this.AddFolderToolButton.Click += new System.EventHandler(this.AddFolderToolButton_Click);
            ///
            /// toolStripSeparator4
            ///			
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 30);
            ///
            /// RefreshToolButton
            ///			
            this.RefreshToolButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.RefreshToolButton.Image = BlankImage();
            this.RefreshToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.RefreshToolButton.Name = "RefreshToolButton";
            this.RefreshToolButton.Size = new System.Drawing.Size(24, 27);
            this.RefreshToolButton.Text = "刷新资料";
            this.RefreshToolButton.Click += new System.EventHandler(this.RefreshToolButton_Click);
            ///
            /// PackageMenu
            ///			
            this.PackageMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.PackageMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem, this.toolStripSeparator13, this.ExpandNodeToolStripMenuItem, this.CollapseNodeToolStripMenuItem, this.ExpandNodeAllToolStripMenuItem, this.CollapseNodeAllToolStripMenuItem, this.toolStripSeparator14, this.PackagePrintMenuItem, this.PackageCopyMenuItem, this.PackageCollectMenuItem, this.PackageBaoMenuItem, this.PackageYuanMenuItem, this.PackageReNumberMenuItem, this.PackageAdjustSortMenuItem, this.PackageRemoveItemToolMenu, this.PackageCopyToUnitProjectMenuItem, this.PackageReplaceTextMenuItem, this.PackageSetDateMenuItem, this.PackageSetPlannedCompletionDateMenuItem, this.toolStripMenuItem2, this.PackageOutputPdfMenuItem, this.PackageOutputXmlMenuItem, this.PackageOutputExcelMenuItem, this.PackageUploadSpaceLiMenuItem, this.toolStripSeparator9, this.PackageSignatureSettingMenuItem, this.PackageSubmitSignatureMenuItem, this.toolStripSeparator10, this.PackageRenameMenuItem, this.PackageDeleteMenuItem});
            this.PackageMenu.Name = "ProjectContextMenuStrip";
            this.PackageMenu.Size = new System.Drawing.Size(189, 706);
            this.PackageMenu.Opening += new System.ComponentModel.CancelEventHandler(this.PackageMenu_Opening);
            ///
            /// CheckPackageUpdateOrNotAndUpdateToolStripMenuItem
            ///			
            this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem.Image = BlankImage();
            this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem.Name = "CheckPackageUpdateOrNotAndUpdateToolStripMenuItem";
            this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem.Size = new System.Drawing.Size(188, 26);
            this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem.Text = "检查工序新增并更新";
            this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem.Click += new System.EventHandler(this.CheckPackageUpdateOrNotAndUpdateToolStripMenuItem_Click);
            ///
            /// toolStripSeparator13
            ///			
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(185, 6);
            ///
            /// ExpandNodeToolStripMenuItem
            ///			
            this.ExpandNodeToolStripMenuItem.Name = "ExpandNodeToolStripMenuItem";
            this.ExpandNodeToolStripMenuItem.Size = new System.Drawing.Size(188, 26);
            this.ExpandNodeToolStripMenuItem.Text = "展开节点";
            this.ExpandNodeToolStripMenuItem.Click += new System.EventHandler(this.ExpandNodeToolStripMenuItem_Click);
            ///
            /// CollapseNodeToolStripMenuItem
            ///			
            this.CollapseNodeToolStripMenuItem.Name = "CollapseNodeToolStripMenuItem";
            this.CollapseNodeToolStripMenuItem.Size = new System.Drawing.Size(188, 26);
            this.CollapseNodeToolStripMenuItem.Text = "折叠节点";
            this.CollapseNodeToolStripMenuItem.Click += new System.EventHandler(this.CollapseNodeToolStripMenuItem_Click);
            ///
            /// ExpandNodeAllToolStripMenuItem
            ///			
            this.ExpandNodeAllToolStripMenuItem.Name = "ExpandNodeAllToolStripMenuItem";
            this.ExpandNodeAllToolStripMenuItem.Size = new System.Drawing.Size(188, 26);
            this.ExpandNodeAllToolStripMenuItem.Text = "展开所有节点";
            this.ExpandNodeAllToolStripMenuItem.Click += new System.EventHandler(this.ExpandNodeAllToolStripMenuItem_Click);
            ///
            /// CollapseNodeAllToolStripMenuItem
            ///			
            this.CollapseNodeAllToolStripMenuItem.Name = "CollapseNodeAllToolStripMenuItem";
            this.CollapseNodeAllToolStripMenuItem.Size = new System.Drawing.Size(188, 26);
            this.CollapseNodeAllToolStripMenuItem.Text = "折叠所有节点";
            this.CollapseNodeAllToolStripMenuItem.Click += new System.EventHandler(this.CollapseNodeAllToolStripMenuItem_Click);
            ///
            /// toolStripSeparator14
            ///			
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(185, 6);
            ///
            /// PackagePrintMenuItem
            ///			
            this.PackagePrintMenuItem.Name = "PackagePrintMenuItem";
            this.PackagePrintMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackagePrintMenuItem.Text = "打印工序表格";
            this.PackagePrintMenuItem.Click += new System.EventHandler(this.PackagePrintMenuItem_Click);
            ///
            /// PackageCopyMenuItem
            ///			
            this.PackageCopyMenuItem.Image = BlankImage();
            this.PackageCopyMenuItem.Name = "PackageCopyMenuItem";
            this.PackageCopyMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageCopyMenuItem.Text = "复制工序表格";
            this.PackageCopyMenuItem.Click += new System.EventHandler(this.PackageCopyMenuItem_Click);
            ///
            /// PackageCollectMenuItem
            ///			
            this.PackageCollectMenuItem.Image = BlankImage();
            this.PackageCollectMenuItem.Name = "PackageCollectMenuItem";
            this.PackageCollectMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageCollectMenuItem.Text = "生成汇总";
            this.PackageCollectMenuItem.Click += new System.EventHandler(this.PackageCollectMenuItem_Click);
            ///
            /// PackageBaoMenuItem
            ///			
            this.PackageBaoMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.PackageBaoBuildMenuItem, this.GenerateSameLevelBydToolStripMenuItem, this.toolStripSeparator1, this.PackageDeleteBaoMenuItem});
            this.PackageBaoMenuItem.Image = BlankImage();
            this.PackageBaoMenuItem.Name = "PackageBaoMenuItem";
            this.PackageBaoMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageBaoMenuItem.Text = "报验单";
            ///
            /// PackageBaoBuildMenuItem
            ///			
            this.PackageBaoBuildMenuItem.Name = "PackageBaoBuildMenuItem";
            this.PackageBaoBuildMenuItem.Size = new System.Drawing.Size(160, 22);
            this.PackageBaoBuildMenuItem.Text = "生成报验单";
            this.PackageBaoBuildMenuItem.Click += new System.EventHandler(this.PackageBaoBuildMenuItem_Click);
            ///
            /// GenerateSameLevelBydToolStripMenuItem
            ///			
            this.GenerateSameLevelBydToolStripMenuItem.Name = "GenerateSameLevelBydToolStripMenuItem";
            this.GenerateSameLevelBydToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.GenerateSameLevelBydToolStripMenuItem.Text = "生成同级报验单";
            this.GenerateSameLevelBydToolStripMenuItem.Click += new System.EventHandler(this.GenerateSameLevelBydToolStripMenuItem_Click);
            ///
            /// toolStripSeparator1
            ///			
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
            ///
            /// PackageDeleteBaoMenuItem
            ///			
            this.PackageDeleteBaoMenuItem.Name = "PackageDeleteBaoMenuItem";
            this.PackageDeleteBaoMenuItem.Size = new System.Drawing.Size(160, 22);
            this.PackageDeleteBaoMenuItem.Text = "清除报验单";
            this.PackageDeleteBaoMenuItem.Click += new System.EventHandler(this.PackageDeleteBaoMenuItem_Click);
            ///
            /// PackageYuanMenuItem
            ///			
            this.PackageYuanMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.PackageYuanBuildMenuItem, this.toolStripSeparator2, this.PackageDeleteYuanMenuItem});
            this.PackageYuanMenuItem.Image = BlankImage();
            this.PackageYuanMenuItem.Name = "PackageYuanMenuItem";
            this.PackageYuanMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageYuanMenuItem.Text = "原始记录";
            ///
            /// PackageYuanBuildMenuItem
            ///			
            this.PackageYuanBuildMenuItem.Name = "PackageYuanBuildMenuItem";
            this.PackageYuanBuildMenuItem.Size = new System.Drawing.Size(148, 22);
            this.PackageYuanBuildMenuItem.Text = "生成原始记录";
            this.PackageYuanBuildMenuItem.Click += new System.EventHandler(this.PackageYuanBuildMenuItem_Click);
            ///
            /// toolStripSeparator2
            ///			
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(145, 6);
            ///
            /// PackageDeleteYuanMenuItem
            ///			
            this.PackageDeleteYuanMenuItem.Name = "PackageDeleteYuanMenuItem";
            this.PackageDeleteYuanMenuItem.Size = new System.Drawing.Size(148, 22);
            this.PackageDeleteYuanMenuItem.Text = "清除原始记录";
            this.PackageDeleteYuanMenuItem.Click += new System.EventHandler(this.PackageDeleteYuanMenuItem_Click);
            ///
            /// PackageReNumberMenuItem
            ///			
            this.PackageReNumberMenuItem.Name = "PackageReNumberMenuItem";
            this.PackageReNumberMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageReNumberMenuItem.Text = "重新编号";
            this.PackageReNumberMenuItem.Click += new System.EventHandler(this.PackageReNumberMenuItem_Click);
            ///
            /// PackageRemoveItemToolMenu
            ///			
            this.PackageRemoveItemToolMenu.Name = "PackageRemoveItemToolMenu";
            this.PackageRemoveItemToolMenu.Size = new System.Drawing.Size(188, 26);
            this.PackageRemoveItemToolMenu.Text = "将表格移出工序";
            this.PackageRemoveItemToolMenu.Click += new System.EventHandler(this.PackageRemoveItemToolMenu_Click);
            ///
            /// PackageCopyToUnitProjectMenuItem
            ///			
            this.PackageCopyToUnitProjectMenuItem.Name = "PackageCopyToUnitProjectMenuItem";
            this.PackageCopyToUnitProjectMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageCopyToUnitProjectMenuItem.Text = "复制到单位工程";
            ///
            /// PackageReplaceTextMenuItem
            ///			
            this.PackageReplaceTextMenuItem.Name = "PackageReplaceTextMenuItem";
            this.PackageReplaceTextMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageReplaceTextMenuItem.Text = "替换表格内容";
            this.PackageReplaceTextMenuItem.Click += new System.EventHandler(this.PackageReplaceTextMenuItem_Click);
            ///
            /// PackageSetDateMenuItem
            ///			
            this.PackageSetDateMenuItem.Name = "PackageSetDateMenuItem";
            this.PackageSetDateMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageSetDateMenuItem.Text = "调整报验日期";
            this.PackageSetDateMenuItem.Click += new System.EventHandler(this.PackageSetDateMenuItem_Click);
            ///
            /// PackageSetPlannedCompletionDateMenuItem
            ///			
            this.PackageSetPlannedCompletionDateMenuItem.Name = "PackageSetPlannedCompletionDateMenuItem";
            this.PackageSetPlannedCompletionDateMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageSetPlannedCompletionDateMenuItem.Text = "计划完成日期";
            this.PackageSetPlannedCompletionDateMenuItem.Click += new System.EventHandler(this.PackageSetPlannedCompletionDateMenuItem_Click);
            ///
            /// toolStripMenuItem2
            ///			
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(185, 6);
            ///
            /// PackageOutputPdfMenuItem
            ///			
            this.PackageOutputPdfMenuItem.Name = "PackageOutputPdfMenuItem";
            this.PackageOutputPdfMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageOutputPdfMenuItem.Text = "导出Pdf";
            this.PackageOutputPdfMenuItem.Click += new System.EventHandler(this.PackageOutputPdfMenuItem_Click);
            ///
            /// PackageOutputXmlMenuItem
            ///			
            this.PackageOutputXmlMenuItem.Name = "PackageOutputXmlMenuItem";
            this.PackageOutputXmlMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageOutputXmlMenuItem.Text = "导出Xml";
            this.PackageOutputXmlMenuItem.Click += new System.EventHandler(this.PackageOutputXmlMenuItem_Click);
            ///
            /// PackageOutputExcelMenuItem
            ///			
            this.PackageOutputExcelMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.PackageOutputExcelSingleMenuItem, this.PackageOutputExcelSameLevelMenuItem});
            this.PackageOutputExcelMenuItem.Name = "PackageOutputExcelMenuItem";
            this.PackageOutputExcelMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageOutputExcelMenuItem.Text = "导出Excel";
            ///
            /// PackageOutputExcelSingleMenuItem
            ///			
            this.PackageOutputExcelSingleMenuItem.Name = "PackageOutputExcelSingleMenuItem";
            this.PackageOutputExcelSingleMenuItem.Size = new System.Drawing.Size(153, 22);
            this.PackageOutputExcelSingleMenuItem.Text = "导出Excel";
            this.PackageOutputExcelSingleMenuItem.Click += new System.EventHandler(this.PackageOutputExcelSingleMenuItem_Click);
            ///
            /// PackageOutputExcelSameLevelMenuItem
            ///			
            this.PackageOutputExcelSameLevelMenuItem.Name = "PackageOutputExcelSameLevelMenuItem";
            this.PackageOutputExcelSameLevelMenuItem.Size = new System.Drawing.Size(153, 22);
            this.PackageOutputExcelSameLevelMenuItem.Text = "导出同级Excel";
            this.PackageOutputExcelSameLevelMenuItem.Click += new System.EventHandler(this.PackageOutputExcelSameLevelMenuItem_Click);
            ///
            /// PackageUploadSpaceLiMenuItem
            ///			
            this.PackageUploadSpaceLiMenuItem.Name = "PackageUploadSpaceLiMenuItem";
            this.PackageUploadSpaceLiMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageUploadSpaceLiMenuItem.Text = "上传空间示例";
            this.PackageUploadSpaceLiMenuItem.Click += new System.EventHandler(this.PackageUploadSpaceLiMenuItem_Click);
            ///
            /// toolStripSeparator9
            ///			
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(185, 6);
            ///
            /// PackageSignatureSettingMenuItem
            ///			
            this.PackageSignatureSettingMenuItem.Name = "PackageSignatureSettingMenuItem";
            this.PackageSignatureSettingMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageSignatureSettingMenuItem.Text = "签章设置";
            this.PackageSignatureSettingMenuItem.Click += new System.EventHandler(this.SignatureSetting_Click);
            ///
            /// PackageSubmitSignatureMenuItem
            ///			
            this.PackageSubmitSignatureMenuItem.Name = "PackageSubmitSignatureMenuItem";
            this.PackageSubmitSignatureMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageSubmitSignatureMenuItem.Text = "提交签章";
            this.PackageSubmitSignatureMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.PackageSubmitSignatureMenuItem.Click += new System.EventHandler(this.SubmitSignature_Click);
            ///
            /// toolStripSeparator10
            ///			
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(185, 6);
            ///
            /// PackageRenameMenuItem
            ///			
            this.PackageRenameMenuItem.Image = BlankImage();
            this.PackageRenameMenuItem.Name = "PackageRenameMenuItem";
            this.PackageRenameMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.PackageRenameMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageRenameMenuItem.Text = "重命名";
            this.PackageRenameMenuItem.Click += new System.EventHandler(this.PackageRenameMenuItem_Click);
            ///
            /// PackageDeleteMenuItem
            ///			
            this.PackageDeleteMenuItem.Image = BlankImage();
            this.PackageDeleteMenuItem.Name = "PackageDeleteMenuItem";
            this.PackageDeleteMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.PackageDeleteMenuItem.Size = new System.Drawing.Size(188, 26);
            this.PackageDeleteMenuItem.Text = "删除";
            this.PackageDeleteMenuItem.Click += new System.EventHandler(this.PackageDeleteMenuItem_Click);
            ///
            /// MBTreeViewNodeImageList
            ///			
            this.MBTreeViewNodeImageList.Images.AddRange(BlankImages(8));
            this.MBTreeViewNodeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.MBTreeViewNodeImageList.Images.SetKeyName(0, "Bu");
            this.MBTreeViewNodeImageList.Images.SetKeyName(1, "Zhi");
            this.MBTreeViewNodeImageList.Images.SetKeyName(2, "Xiang");
            this.MBTreeViewNodeImageList.Images.SetKeyName(3, "Jian");
            this.MBTreeViewNodeImageList.Images.SetKeyName(4, "Shi");
            this.MBTreeViewNodeImageList.Images.SetKeyName(5, "Folder1");
            this.MBTreeViewNodeImageList.Images.SetKeyName(6, "Folder");
            this.MBTreeViewNodeImageList.Images.SetKeyName(7, "attachment");
            ///
            /// AddingProgressBar
            ///			
            this.AddingProgressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddingProgressBar.Location = new System.Drawing.Point(0, 597);
            this.AddingProgressBar.Name = "AddingProgressBar";
            this.AddingProgressBar.Size = new System.Drawing.Size(802, 5);
            this.AddingProgressBar.TabIndex = 10;
            this.AddingProgressBar.Visible = false;
            ///
            /// PackageTreeView
            ///			
            this.PackageTreeView.ContextMenuStrip = this.PackageMenu;
            this.PackageTreeView.CurrentNodeBackColor = System.Drawing.SystemColors.Highlight;
            this.PackageTreeView.CurrentNodeFontStyle = System.Drawing.FontStyle.Regular;
            this.PackageTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.PackageTreeView.HideSelection = false;
            this.PackageTreeView.ImageIndex = 0;
            this.PackageTreeView.ImageList = this.MBTreeViewNodeImageList;
            this.PackageTreeView.Location = new System.Drawing.Point(55, 326);
            this.PackageTreeView.Name = "PackageTreeView";
            this.PackageTreeView.SelectedImageIndex = 0;
            this.PackageTreeView.Size = new System.Drawing.Size(152, 144);
            this.PackageTreeView.TabIndex = 8;
            this.PackageTreeView.TreeNodeChanged += new NY.Common.WinForm.UserControls.MyTreeView.TreeNodeChangedHandle(this.PackageTreeView_TreeNodeChanged);
            this.PackageTreeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.InfoTreeView_DrawNode);
            this.PackageTreeView.Enter += new System.EventHandler(this.PackageTreeView_Enter);
            ///
            /// InfoTreeView
            ///			
            this.InfoTreeView.ContextMenuStrip = this.InfoMenu;
            this.InfoTreeView.CurrentNodeBackColor = System.Drawing.SystemColors.Highlight;
            this.InfoTreeView.CurrentNodeFontStyle = System.Drawing.FontStyle.Regular;
            this.InfoTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.InfoTreeView.HideSelection = false;
            this.InfoTreeView.ImageIndex = 0;
            this.InfoTreeView.ImageList = this.InfoTreeViewImageList;
            this.InfoTreeView.ItemHeight = 16;
            this.InfoTreeView.Location = new System.Drawing.Point(66, 159);
            this.InfoTreeView.Name = "InfoTreeView";
            this.InfoTreeView.SelectedImageIndex = 0;
            this.InfoTreeView.Size = new System.Drawing.Size(152, 124);
            this.InfoTreeView.TabIndex = 6;
            this.InfoTreeView.TreeNodeDoubleClick += new NY.Common.WinForm.UserControls.MyTreeView.TreeNodeDoubleClickHandle(this.InfoTreeView_TreeNodeDoubleClick);
            this.InfoTreeView.TreeNodeChanged += new NY.Common.WinForm.UserControls.MyTreeView.TreeNodeChangedHandle(this.InfoTreeView_TreeNodeChanged);
            this.InfoTreeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.InfoTreeView_DrawNode);
            this.InfoTreeView.Enter += new System.EventHandler(this.InfoTreeView_Enter);
            PackageAdjustSortMenuItem.Name = "PackageAdjustSortMenuItem";
            PackageAdjustSortMenuItem.Size = new System.Drawing.Size(188, 26);
            PackageAdjustSortMenuItem.Text = "工序顺序调整";
            PackageAdjustSortMenuItem.Click += new System.EventHandler(this.PackageAdjustSortMenuItem_Click);
            ///
            /// UnitProjectForm
            ///			
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(802, 602);
            this.Controls.Add(this.AddingProgressBar);
            this.Controls.Add(this.PackageTreeView);
            this.Controls.Add(this.InfoTreeView);
            this.Controls.Add(this.TopPanel);
            
            this.Name = "UnitProjectForm";
            this.Text = "UnitProjectForm";
            this.Shown += new System.EventHandler(this.UnitProjectForm_Shown);
            this.Resize += new System.EventHandler(this.UnitProjectForm_Resize);
            this.InfoMenu.ResumeLayout(false);
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.TopTool.ResumeLayout(false);
            this.TopTool.PerformLayout();
            this.PackageMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            
        }// End InitializeComponent().
    }	// End UnitProjectForm
}	// End GarroRa.Forms
