/*
 * Exports the checked unit-project tables as PDF or Excel files, in a folder tree under a chosen
 * root that mirrors the node tree. Export keeps only checked user table nodes and reads the chosen
 * kinds: table, report and original record. It works out every target folder up front and then
 * runs a cancellable progress task. That task reuses one cell control: it loads each file's bytes,
 * saves the file in the chosen format, and counts what it wrote. The completion callback reports
 * that count.
 */
using AxCELL50LibU;
using GarroRa.Models;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Logging;
using NY.Common.WinForm.Forms;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.ExportDialog
{
    /// <summary>
    /// 导出树的节点：模板（或表格包）节点，以及单位工程的目录和表格（IsUser）
    /// </summary>
    public class NodeModel : ImportNodeModel<NodeModel>
    {
        /// <summary>
        /// Set only where the node has an XML template.
        /// </summary>
        public long? XmlTemplateId { get; set; }
    }

    /// <summary>
    /// 导出组卷：勾选表格，选择导出表格、报验单、原始记录中的哪几种及格式（PDF 或 Excel），
    /// 按树的层级建文件夹保存到选择的文件夹中。
    /// </summary>
    public class ExportDialog : NodeTreeFormBase
    {
        private readonly ILog _log;
        private readonly XFunc<byte[], long, InfoCellFileType, long> _getFileData;
        /// <summary>
        /// The order matters: Export reads index 0 as table, 1 as report and 2 as original record.
        /// </summary>
        private readonly CheckBox[] _kindCheckBoxes;
        /// <summary>
        /// Only the PDF radio is kept; when it is unchecked, Excel is used.
        /// </summary>
        private readonly RadioButton _pdfRadioButton;

        /// <param name="getFileData">读取表格的文件：(表格 Id, 文件类型, 文件 Id)</param>
        public ExportDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, List<NodeModel> nodes,
            XFunc<byte[], long, InfoCellFileType, long> getFileData) : base("导出")
        {
            _log = logFactory.Create<ExportDialog>();
            _getFileData = getFileData;
            AddOption(new Label { Text = "导出内容：", AutoSize = true }, 12);
            _kindCheckBoxes = new[]
            {
                AddOption(new CheckBox { Text = "表格", AutoSize = true, Checked = true }, 36),
                AddOption(new CheckBox { Text = "报验单", AutoSize = true }, 60),
                AddOption(new CheckBox { Text = "原始记录", AutoSize = true }, 84)
            };
            AddOption(new Label { Text = "格式：", AutoSize = true }, 120);
            _pdfRadioButton = AddOption(new RadioButton { Text = "PDF", AutoSize = true, Checked = true }, 144);
            AddOption(new RadioButton { Text = "Excel", AutoSize = true }, 168);
            AddButton("取消", Close);
            AddButton("导出", Export);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        private void Export()
        {
            // Folders and template nodes are dropped, so only user table nodes are exported.
            var tables = GetCheckedNodes().FindAll(m => m.Tag is NodeModel node && node.IsUser && node.NodeType != MbNodeType.Folder);
            if (tables.Count == 0)
            {
                MessageBox.Show(this, "请勾选要导出的表格", Text);
                return;
            }
            var kinds = new List<InfoCellFileType>();
            if (_kindCheckBoxes[0].Checked) kinds.Add(InfoCellFileType.Table);
            if (_kindCheckBoxes[1].Checked) kinds.Add(InfoCellFileType.BaoYan);
            if (_kindCheckBoxes[2].Checked) kinds.Add(InfoCellFileType.YuanShi);
            if (kinds.Count == 0)
            {
                MessageBox.Show(this, "请选择导出内容", Text);
                return;
            }
            var folder = SelectFolder();
            if (folder == null) return;
            // Folder paths are worked out before the task starts, one per table and in the same
            // order, so paths[i] matches tables[i].
            var paths = tables.ConvertAll(m => GetFolderPath(folder, m));
            bool pdf = _pdfRadioButton.Checked;
            int count = 0;
            ProgressTaskForm.Start("导出", true, (progressReport, checkCancel, form) =>
            {
                // A single cell control is reloaded for every file, and the finally block releases
                // it even on cancel or error.
                AxCell cell = CellUtils.GetCell();
                try
                {
                    // Cancellation is checked between tables only, so the current table's kinds
                    // all finish first.
                    for (int i = 0; i < tables.Count && !checkCancel(); i++)
                    {
                        var node = (NodeModel)tables[i].Tag;
                        // The percentage uses integer division: table index 2 of 8 reports 25.
                        progressReport(i * 100 / tables.Count, node.Title);
                        var path = paths[i];
                        Directory.CreateDirectory(path);
                        foreach (var kind in kinds)
                        {
                            // TableCellFileId is never null, so a table file is always tried; a
                            // report or original record is skipped when its id is absent.
                            long? fileId = kind == InfoCellFileType.Table ? node.TableCellFileId : kind == InfoCellFileType.BaoYan ? node.BaoYanCellFileId : node.YuanShiCellFileId;
                            if (!fileId.HasValue) continue;
                            var data = _getFileData(node.Id, kind, fileId.Value);
                            // A null byte array skips that file without counting it.
                            if (data == null) continue;
                            CellUtils.SetContent(cell, data);
                            // For example, title "钢筋" gives "钢筋.pdf", "钢筋-报验单.pdf" and
                            // "钢筋-原始记录.pdf", written side by side in the table's folder.
                            var name = GetFileName(node.Title) + (kind == InfoCellFileType.BaoYan ? "-报验单" : kind == InfoCellFileType.YuanShi ? "-原始记录" : string.Empty);
                            if (pdf) CellUtils.ExportPdf(cell, Path.Combine(path, name + ".pdf"), true);
                            else CellUtils.ExportExcel(cell, Path.Combine(path, name + ".xlsx"));
                            // Counts only files actually written; the completion message shows
                            // this total.
                            count++;
                        }
                    }
                }
                finally
                {
                    CellUtils.Release(cell);
                }
            }, form => MessageBox.Show(this, $"已导出{count}个文件", Text), null, null, _log);
        }
    }
}
