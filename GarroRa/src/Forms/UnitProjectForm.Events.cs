/*
 * Handles the unit project form's tree menus, toolbar buttons and tree drawing, all working on the
 * tree nodes whose Tag holds an InfoModel (table), FolderModel or InfoPackageModel. InfoTreeView
 * lists tables by template folder, PackageTreeView lists tables under process packages, and
 * handlers that work on either tree pick one through _isMbViewMode. The selected nodes are
 * collected, filtered to tables and sorted, then passed to shared helpers (ReplaceText, OutputPdf,
 * SetDate, OutputExcel) that run the cell work inside a ProgressTaskForm. Changes go to the
 * backend through _commandSender first, and the in-memory models and nodes are updated afterwards.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Signature;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.Lis;
using GarroRa.Commands.TablePackage;
using GarroRa.Forms.Common;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    // 设计器（UnitProjectForm.Designer.cs）绑定的、其余部分没有定义的事件处理
    public partial class UnitProjectForm
    {
        #region 表格树菜单

        /// <summary>
        /// Does nothing on purpose: the real actions belong to the per-folder child items, which
        /// are built when the menu opens.
        /// </summary>
        private void MoveInfoToolMenu_Click(object sender, EventArgs e)
        {
            // 子菜单（各目录）在 InfoMenu_Opening 中生成，点击的是子菜单
        }

        private void AdjustSortMenuItem_Click(object sender, EventArgs e)
        {
            var node = InfoTreeView.CurrentNode;
            if (node == null)
            {
                return;
            }
            // Only table siblings at the current node's level take part, so folder nodes keep
            // their places while tables are reordered.
            var siblings = (node.Parent != null ? node.Parent.Nodes : InfoTreeView.Nodes).Cast<TreeNode>().Where(m => m.Tag is InfoModel).ToList();
            // A null result means the user cancelled or there were fewer than two tables, and in
            // both cases nothing changes.
            var sorted = ShowSortDialog("表格顺序调整", siblings);
            if (sorted == null)
            {
                return;
            }
            var infoIdAndSortNos = new Dictionary<long, int>();
            // New sort numbers run 1..n in the order the dialog returns, so moving C to the front
            // of A, B, C gives C=1, A=2, B=3.
            var sortNo = 1;
            foreach (var item in sorted)
            {
                infoIdAndSortNos.Add(((InfoModel)item.Tag).Id, sortNo++);
            }
            // The backend is updated before the models, so a failed send leaves the old SortNo
            // values on the models.
            _commandSender.Send(new UpdateInfoSortNosCommand { UnitProjectId = _unitProject.Id, InfoIdAndSortNos = infoIdAndSortNos });
            foreach (var item in sorted)
            {
                ((InfoModel)item.Tag).SortNo = infoIdAndSortNos[((InfoModel)item.Tag).Id];
            }
            // 表格节点在目录节点之后，按新顺序重新排列
            var nodes = node.Parent != null ? node.Parent.Nodes : InfoTreeView.Nodes;
            // Removing each node and adding it back sends it to the end of the collection in
            // sorted order, so [F, A, B, C] sorted to C, A, B becomes [F, C, A, B], with folders
            // staying ahead of the tables.
            foreach (var item in sorted)
            {
                nodes.Remove(item);
                nodes.Add(item);
            }
            // Remove and Add can disturb the selection, so the node that was current before the
            // sort is made current again.
            InfoTreeView.SetCurrentNode(node, false);
        }

        private void ReplaceTextMenuItem_Click(object sender, EventArgs e)
        {
            // Folders in the selection are dropped, and the remaining tables are sorted with
            // SortInfoTreeNode so they are processed in that order; the callback reopens the open
            // table once its text has been replaced.
            var nodes = InfoTreeView.SelectedNodes.FindAll(m => m.Tag is InfoModel);
            SortInfoTreeNode(nodes);
            ReplaceText(nodes, node => ReselectNode(InfoTreeView, node));
        }

        private void SetDateMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = InfoTreeView.SelectedNodes.FindAll(m => m.Tag is InfoModel);
            SortInfoTreeNode(nodes);
            SetDate(nodes, node => ReselectNode(InfoTreeView, node));
        }

        private void ExportPdf_Click(object sender, EventArgs e)
        {
            var nodes = InfoTreeView.SelectedNodes.FindAll(m => m.Tag is InfoModel);
            SortInfoTreeNode(nodes);
            OutputPdf(nodes);
        }

        private void OutputExcelSingleMenu_Click(object sender, EventArgs e)
        {
            var nodes = InfoTreeView.SelectedNodes.FindAll(m => m.Tag is InfoModel);
            SortInfoTreeNode(nodes);
            OutputExcel(nodes, node => ReselectNode(InfoTreeView, node));
        }

        private void OutputExcelSameLevelMenu_Click(object sender, EventArgs e)
        {
            var node = InfoTreeView.CurrentNode;
            if (node == null)
            {
                return;
            }
            // Exports every table that shares the current node's parent (or every root table), not
            // just the selected ones.
            var nodes = (node.Parent != null ? node.Parent.Nodes : InfoTreeView.Nodes).Cast<TreeNode>().Where(m => m.Tag is InfoModel).ToList();
            SortInfoTreeNode(nodes);
            OutputExcel(nodes, item => ReselectNode(InfoTreeView, item));
        }

        private void UploadSpaceLiMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = InfoTreeView.SelectedNodes;
            // The null-conditional check rejects both a null and an empty selection.
            if (!(nodes?.Count > 0))
            {
                throw new BizException("请选择节点");
            }
            var command = new AddSpaceSelfExampleCommand { Infos = new List<InfoModel>() };
            foreach (var item in nodes)
            {
                // Folder nodes in the selection are skipped, so the command can be sent with an
                // empty Infos list when only folders are selected.
                if (item.Tag is InfoModel)
                {
                    command.Infos.Add((InfoModel)item.Tag);
                }
            }
            _commandSender.Send(command);
        }

        private void SignatureSetting_Click(object sender, EventArgs e)
        {
            // The current node of the visible tree is used, and it must be a table.
            var treeView = _isMbViewMode ? InfoTreeView : PackageTreeView;
            if (!(treeView.CurrentNode?.Tag is InfoModel info))
            {
                throw new BizException("请选择表格");
            }
            using (var dialog = new Common.Signature.SignSettingDialog(_commandSender, _projectId, info.Id))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(this);
            }
        }

        private void SubmitSignature_Click(object sender, EventArgs e)
        {
            var treeView = _isMbViewMode ? InfoTreeView : PackageTreeView;
            var nodes = treeView.SelectedNodes.FindAll(m => m.Tag is InfoModel);
            if (nodes.Count <= 0)
            {
                throw new BizException("请选择表格");
            }
            // The open cell is saved first, so every submission below works on the latest edits.
            _commandSender.Send(new SaveCellIfOpenCommand());
            var messages = new List<string>();
            foreach (var node in nodes)
            {
                var info = (InfoModel)node.Tag;
                // Each table is submitted on its own, so one failure doesn't stop the rest.
                var status = _commandSender.SendAndGetResult(new SubmitSignCommand { InfoId = info.Id, IsSubmitFlow = true }, m => m.ReturnStatus);
                // A null status counts as a failure, and then its line shows the title with an
                // empty message.
                if (status == null || status.Code != SubmitSignCommand.StatusModel.SUCCESSED)
                {
                    messages.Add($"{info.Title}：{status?.Message}");
                }
                else
                {
                    // Only successful tables move to Submitting, and their node text is rebuilt
                    // through MappingInfoNode so the tree shows the new state.
                    info.State = InfoState.Submitting;
                    node.Text = MappingInfoNode(info).Text;
                }
            }
            // One message box at the end lists every failure line by line, or shows success when
            // none failed.
            MessageBox.Show(this, messages.Count > 0 ? string.Join(Environment.NewLine, messages) : "提交成功", "提示");
        }

        private void InfoTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // 有附件的表格，在 AdjustNodeText 留出的位置上画附件图标
            var treeView = (TreeView)sender;
            var imageList = treeView.ImageList;
            var info = e.Node.Tag as InfoModel;
            // The control draws the node itself unless the table has an attachment and the image
            // list holds an "attachment" image.
            if (info == null || !info.HasAttachment || imageList == null || !imageList.Images.ContainsKey("attachment"))
            {
                e.DrawDefault = true;
                return;
            }
            // Custom drawing has to paint the selection highlight itself, so colors are picked
            // from the Selected state.
            var selected = (e.State & TreeNodeStates.Selected) != 0;
            var backColor = selected ? SystemColors.Highlight : treeView.BackColor;
            var foreColor = selected ? SystemColors.HighlightText : treeView.ForeColor;
            using (var brush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            // NoPrefix keeps '&' in table titles from being drawn as a mnemonic underline.
            TextRenderer.DrawText(e.Graphics, e.Node.Text, e.Node.NodeFont ?? treeView.Font, e.Bounds, foreColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            // The icon sits at the left edge, vertically centered: with bounds 20 high and
            // 16-pixel images it is drawn 2 pixels below the top.
            imageList.Draw(e.Graphics, e.Bounds.Left, e.Bounds.Top + (e.Bounds.Height - imageList.ImageSize.Height) / 2, imageList.Images.IndexOfKey("attachment"));
        }

        #endregion

        #region 工具栏

        private void AddFolderToolButton_Click(object sender, EventArgs e)
        {
            if (_unitProject == null)
            {
                throw new UnOpenUnitProjectException();
            }
            // A folder can only be added under a selected template, so having no node, or a folder
            // node, as the current template is rejected.
            if (_currentMbNode2 == null || _currentMbNode2.NodeType == MbNodeType.Folder)
            {
                throw new BizException("请先选择模板");
            }
            string name;
            using (var dialog = new EditTextDialog("新建目录", "目录名称", "", (Func<string, bool>)(text =>
            {
                // The validator rejects null, empty and whitespace-only names and keeps the dialog
                // open; the trimmed text is what gets saved.
                if (string.IsNullOrEmpty(text?.Trim()))
                {
                    MessageBox.Show("请输入目录名称");
                    return false;
                }
                return true;
            })))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                name = dialog.Content.Trim();
            }
            var folder = AddFolder(_currentMbNode2.Id, _currentMbNode2.OfficialMb, name);
            var folderNode = MappingFolderNode(folder);
            // 目录排在表格之前
            var index = InfoTreeView.Nodes.Cast<TreeNode>().Count(m => m.Tag is FolderModel);
            // The folder count at root is the insert index, so with two folders the new one goes
            // to index 2, after the existing folders and before the first table.
            InfoTreeView.Nodes.Insert(index, folderNode);
            InfoTreeView.SetCurrentNode(folderNode, false);
        }

        private void RefreshToolButton_Click(object sender, EventArgs e)
        {
            // Reloads the whole project from the current _unitProject and
            // _unitProjectLinkContents, which rebuilds both trees.
            OpenUnitProject(_unitProject, _unitProjectLinkContents);
        }

        #endregion

        #region 工序树菜单

        private void PackageAdjustSortMenuItem_Click(object sender, EventArgs e)
        {
            // Only root-level package nodes are reordered; tables inside packages are not touched.
            var packageNodes = PackageTreeView.Nodes.Cast<TreeNode>().Where(m => m.Tag is InfoPackageModel).ToList();
            var sorted = ShowSortDialog("工序顺序调整", packageNodes);
            if (sorted == null)
            {
                return;
            }
            var packageIdAndSortNos = new Dictionary<long, int>();
            var sortNo = 1;
            foreach (var item in sorted)
            {
                var package = (InfoPackageModel)item.Tag;
                package.SortNo = sortNo;
                packageIdAndSortNos.Add(package.Id, sortNo++);
            }
            _commandSender.Send(new UpdatePackageSortNosCommand { UnitProjectId = _unitProject.Id, PackageIdAndSortNos = packageIdAndSortNos });
            LoadPackageTreeNodes();
        }

        private void PackageReNumberMenuItem_Click(object sender, EventArgs e)
        {
            var packageNodes = PackageTreeView.SelectedNodes.FindAll(m => m.Tag is InfoPackageModel);
            if (packageNodes.Count <= 0)
            {
                return;
            }
            // Packages are put in ascending SortNo order first, so numbering follows package
            // order, not the order they were clicked.
            SortPackageNodes(packageNodes);
            int beginNumber;
            using (var dlg = new EditTextDialog("重新编号", "起始编号", "1", value =>
            {
                // The validator throws BizException for input that isn't an integer or is zero or
                // negative, so Convert.ToInt32 below only runs on text that has already passed.
                if (!int.TryParse(value, out var num))
                {
                    throw new BizException("请输入整数");
                }
                if (num <= 0)
                {
                    throw new BizException("编号不能小于等于0");
                }
            }))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                beginNumber = Convert.ToInt32(dlg.Content);
            }
            RenumberPackageNodes(packageNodes, beginNumber);
        }

        private void PackageReplaceTextMenuItem_Click(object sender, EventArgs e)
        {
            // Selected packages expand to their tables, so selecting a package and one of its
            // tables doesn't process that table twice.
            var nodes = GetPackageInfoNodes(PackageTreeView.SelectedNodes);
            SortPackageTreeNode(nodes);
            ReplaceText(nodes, node => ReselectNode(PackageTreeView, node));
        }

        private void PackageSetDateMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = GetPackageInfoNodes(PackageTreeView.SelectedNodes);
            SortPackageTreeNode(nodes);
            SetDate(nodes, node => ReselectNode(PackageTreeView, node));
        }

        private void PackageSetPlannedCompletionDateMenuItem_Click(object sender, EventArgs e)
        {
            var packageNodes = PackageTreeView.SelectedNodes.FindAll(m => m.Tag is InfoPackageModel);
            if (packageNodes.Count <= 0)
            {
                throw new BizException("请选择工序");
            }
            var packages = packageNodes.Mapping(m => (InfoPackageModel)m.Tag);
            // The dialog opens with the first selected package's date as its default, even when
            // several packages are selected.
            var date = _commandSender.SendAndGetResult(new GarroRa.Commands.Apis.TablePackages.GetPlannedCompletionDateCommand { InfoPackageId = packages[0].Id }, m => m.ReturnPlannedCompletionDate);
            using (var dialog = new PlannedCompletionDateDialog(date))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                date = dialog.ReturnDate;
            }
            // The chosen date is sent with one update command for each selected package.
            packages.ForEach(m => _commandSender.Send(new GarroRa.Commands.Apis.TablePackages.UpdatePlannedCompletionDateCommand { InfoPackageId = m.Id, PlannedCompletionDate = date }));
        }

        private void PackageOutputPdfMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = GetPackageInfoNodes(PackageTreeView.SelectedNodes);
            SortPackageTreeNode(nodes);
            OutputPdf(nodes);
        }

        private void PackageOutputXmlMenuItem_Click(object sender, EventArgs e)
        {
            // 导出的节点按当前视图（工序）取得
            OutputXmlMenu_Click(sender, e);
        }

        private void PackageOutputExcelSingleMenuItem_Click(object sender, EventArgs e)
        {
            var nodes = GetPackageInfoNodes(PackageTreeView.SelectedNodes);
            SortPackageTreeNode(nodes);
            OutputExcel(nodes, node => ReselectNode(PackageTreeView, node));
        }

        private void PackageOutputExcelSameLevelMenuItem_Click(object sender, EventArgs e)
        {
            var node = PackageTreeView.CurrentNode;
            if (node == null)
            {
                return;
            }
            // With a package current, its own tables are exported; with a table current, its
            // siblings under the same package are exported; a root node that isn't a package
            // yields an empty list.
            var parent = node.Tag is InfoPackageModel ? node : node.Parent;
            var nodes = parent == null ? new List<TreeNode>() : parent.Nodes.Cast<TreeNode>().Where(m => m.Tag is InfoModel).ToList();
            SortPackageTreeNode(nodes);
            OutputExcel(nodes, item => ReselectNode(PackageTreeView, item));
        }

        #endregion

        #region 设计器图片

        // 窗体的菜单、按钮图标和树节点图标（设计器读取的图片）用空白图片代替
        private static Image BlankImage()
        {
            // A new 16x16 bitmap is made on every call, so each image slot gets its own instance.
            return new Bitmap(16, 16);
        }

        private static Image[] BlankImages(int count)
        {
            var images = new Image[count];
            for (var i = 0; i < count; i++)
            {
                images[i] = BlankImage();
            }
            return images;
        }

        #endregion

        #region 辅助

        /// <summary>
        /// 工序树的选中项：选中工序时取它下面的全部表格
        /// </summary>
        private List<TreeNode> GetPackageInfoNodes(List<TreeNode> selectedNodes)
        {
            // The result keeps tables in the order they are first met; a table selected both
            // directly and through its package is added only once.
            var nodes = new List<TreeNode>();
            foreach (var node in selectedNodes)
            {
                if (node.Tag is InfoModel && !nodes.Contains(node))
                {
                    nodes.Add(node);
                }
                else if (node.Tag is InfoPackageModel)
                {
                    // Only the package's direct children are scanned, and only table nodes are
                    // taken.
                    foreach (TreeNode child in node.Nodes)
                    {
                        if (child.Tag is InfoModel && !nodes.Contains(child))
                        {
                            nodes.Add(child);
                        }
                    }
                }
            }
            return nodes;
        }

        private void SortPackageNodes(List<TreeNode> packageNodes)
        {
            // Ascending by SortNo, worked out by subtracting one SortNo from the other.
            packageNodes.Sort((x, y) => ((InfoPackageModel)x.Tag).SortNo - ((InfoPackageModel)y.Tag).SortNo);
        }

        /// <summary>
        /// 重新选中节点，使中央区域重新打开它
        /// </summary>
        private void ReselectNode(MyTreeView treeView, TreeNode node)
        {
            // Invoke runs the reselect on the form's thread, because ReplaceText calls it from
            // inside its progress task.
            this.Invoke(() =>
            {
                // Nothing happens if the node is no longer in this tree, for example when the tree
                // was rebuilt while the task was running.
                if (node.TreeView != treeView)
                {
                    return;
                }
                // The current node is cleared first, so selecting the same node again is a real
                // change of the current node.
                treeView.SetCurrentNode(null);
                treeView.SetCurrentNode(node);
            });
        }

        /// <summary>
        /// 顺序调整对话框，返回调整后的节点顺序，取消返回 null
        /// </summary>
        private List<TreeNode> ShowSortDialog(string title, List<TreeNode> nodes)
        {
            // With fewer than two nodes there is nothing to reorder, so null is returned just as
            // for a cancel.
            if (nodes.Count < 2)
            {
                return null;
            }
            using (var dialog = new SortDialog(title, nodes.Mapping(m => m.Text.Trim())))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                // The dialog returns the positions in the nodes list in their new order, e.g. [2,
                // 0, 1] gives the third node, then the first, then the second.
                return dialog.ReturnIndexes.Mapping(i => nodes[i]);
            }
        }

        /// <summary>
        /// 替换所选表格（含报验单、原始记录）中的文字，打开着的表格替换后重新打开
        /// </summary>
        private void ReplaceText(List<TreeNode> nodes, Action<TreeNode> openNodeReplacedCallback)
        {
            if (_unitProject == null)
            {
                throw new UnOpenUnitProjectException();
            }
            if (!(nodes?.Count > 0))
            {
                throw new BizException("请选择节点");
            }
            string findText, replaceText;
            // The earlier search words and replacement texts are loaded so the dialog can offer
            // them, and the new pair is appended once the dialog is confirmed.
            var keywords = _commandSender.SendAndGetResult(new GetReplaceKeywordsCommand(), m => m.ReturnKeywordList);
            var texts = _commandSender.SendAndGetResult(new GetReplaceTextsCommand(), m => m.ReturnTextList);
            using (var dialog = new ReplaceTextDialog(keywords, texts))
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                findText = dialog.FindText;
                replaceText = dialog.ReplaceText;
            }
            _commandSender.Send(new AppendReplaceKeywordCommand { Keywords = findText });
            _commandSender.Send(new AppendReplaceTextCommand { Text = replaceText });
            // Open edits are saved before files are read, so the replacement works on the current
            // content.
            _commandSender.Send(new SaveCellIfOpenCommand());
            // The open node is captured before the task starts, so the callback reopens the table
            // that was open at that moment.
            var openNode = _centerFormOpenNode;
            ProgressTaskForm.Start("替换表格内容", true, (progressReport, checkCancel, form) =>
            {
                progressReport(-1, "");
                // One cell control is reused for every file of every table and is released once,
                // after the loop.
                var cell = CellUtils.GetCell(null);
                var current = 0;
                foreach (var node in nodes)
                {
                    if (checkCancel())
                    {
                        // Cancelling stops before the next table; tables already handled stay
                        // saved, and the release and reopen steps below still run.
                        break;
                    }
                    var info = (InfoModel)node.Tag;
                    CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId));
                    // A file is saved only when at least one cell changed, so untouched tables are
                    // not written back.
                    if (ReplaceCellText(cell, findText, replaceText) > 0)
                    {
                        SaveTableCell(info, CellUtils.GetContent(cell));
                    }
                    // The inspection form and original record are optional files and are handled
                    // only when their file ids are present.
                    if (info.BaoYanCellFileId.HasValue)
                    {
                        CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                        if (ReplaceCellText(cell, findText, replaceText) > 0)
                        {
                            SaveBaoYanCell(info, CellUtils.GetContent(cell));
                        }
                    }
                    if (info.YuanShiCellFileId.HasValue)
                    {
                        CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                        if (ReplaceCellText(cell, findText, replaceText) > 0)
                        {
                            SaveYuanShiCell(info, CellUtils.GetContent(cell));
                        }
                    }
                    current++;
                    // Progress is shown as a count, e.g. "3/10" after the third of ten tables.
                    progressReport(NumberUtils.GetPercentage(current, nodes.Count), $"{current}/{nodes.Count}");
                }
                CellUtils.Release(cell);
                if (nodes.Contains(openNode))
                {
                    openNodeReplacedCallback(openNode);
                }
            }, null, null, null, _log, 500);
        }

        /// <summary>
        /// 把单元格中的文字 findText 替换为 replaceText，返回改动的单元格数
        /// </summary>
        private int ReplaceCellText(AxCell cell, string findText, string replaceText)
        {
            var count = 0;
            for (var sheet = 0; sheet < CellUtils.GetSheetCount(cell); sheet++)
            {
                // Every sheet is scanned column by column, and the column and row counts are read
                // from each sheet on every loop.
                for (var col = 0; col < cell.GetCols(sheet); col++)
                {
                    for (var row = 0; row < cell.GetRows(sheet); row++)
                    {
                        var position = new CellPosition { Sheet = sheet, Col = col, Row = row };
                        var text = CellUtils.GetCellString(cell, position);
                        if (!string.IsNullOrEmpty(text) && text.Contains(findText))
                        {
                            // A null replacement is treated as an empty string, which deletes the
                            // found text.
                            CellUtils.SetCellString(cell, position, text.Replace(findText, replaceText ?? string.Empty));
                            // Cells are counted, not occurrences: a cell "AA" searched for "A"
                            // becomes fully replaced and adds only 1.
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// 把所选表格（含报验单、原始记录）各导出为一个 Pdf 文件，目录结构同 OutputExcel
        /// </summary>
        private void OutputPdf(List<TreeNode> nodes)
        {
            if (!(nodes?.Count > 0))
            {
                throw new BizException("请选择节点");
            }
            _commandSender.Send(new SaveCellIfOpenCommand());
            string outputFolderPath;
            using (var dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                outputFolderPath = dlg.SelectedPath;
            }
            ProgressTaskForm.Start("正在导出Pdf ...", true, (progressReport, checkCancel, f) =>
            {
                progressReport(-1, null);
                var cell = CellUtils.GetCell();
                var finished = 0;
                foreach (var node in nodes)
                {
                    if (checkCancel())
                    {
                        break;
                    }
                    // Each table is written into a subfolder named after its parent node's trimmed
                    // text, and root-level tables go straight into the chosen folder.
                    var folderPath = node.Parent != null ? Path.Combine(outputFolderPath, node.Parent.Text.Trim()) : outputFolderPath;
                    Directory.CreateDirectory(folderPath);
                    var info = (InfoModel)node.Tag;
                    // The printed marker is taken out of the node text so the file name is the
                    // plain table name.
                    var tableName = node.Text.Trim().Replace("（已打印）", "");
                    var outputPath = Path.Combine(folderPath, tableName + ".pdf");
                    // Existing files are never overwritten: if "A.pdf" exists the next name tried
                    // is "A(1).pdf", then "A(2).pdf", until a free name is found.
                    for (var i = 1; File.Exists(outputPath); i++)
                    {
                        outputPath = Path.Combine(folderPath, $"{tableName}({i}).pdf");
                    }
                    // The table, then any inspection form and original record, are merged into one
                    // document, so each table gives exactly one Pdf.
                    var cellFileDatas = new List<byte[]> { GetFileData(info.Id, InfoCellFileType.Table, info.TableCellFileId) };
                    if (info.BaoYanCellFileId.HasValue)
                    {
                        cellFileDatas.Add(GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));
                    }
                    if (info.YuanShiCellFileId.HasValue)
                    {
                        cellFileDatas.Add(GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                    }
                    CellUtils.SetContent(cell, CellUtils.MergeCell(cellFileDatas));
                    CellUtils.ExportPdf(cell, outputPath, true);
                    finished++;
                    progressReport(NumberUtils.GetPercentage(finished, nodes.Count), $"{finished}/{nodes.Count}");
                }
                // The second callback, run on the form's thread, opens the output folder in the
                // shell.
                CellUtils.Release(cell);
            }, form => this.Invoke(() => Process.Start(outputFolderPath)), null, null, _log, 500);
        }

        #endregion
    }
}
