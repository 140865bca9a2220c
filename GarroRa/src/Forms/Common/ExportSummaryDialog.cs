/*
 * Builds one Excel ledger with a row for each checked unit-project table. Export keeps the checked
 * user table nodes and asks for the save path. It runs a cancellable progress task that fills a
 * summary sheet using two cell controls, one for the ledger and one as scratch. For each table,
 * the main file is loaded into the scratch cell so its pass rates can be read. Whether a report or
 * an original record exists comes only from the file ids on the node. The ledger is saved when the
 * loop ends.
 */
using AxCELL50LibU;
using GarroRa.Models;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Logging;
using NY.Common.Models;
using NY.Common.WinForm.Forms;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 导出台账：勾选表格，生成一张 Excel 台账，每张表格一行：所在目录、表格名称、有无报验单和原始记录、
    /// 各检查项目的合格率和平均合格率。
    /// </summary>
    public class ExportSummaryDialog : NodeTreeFormBase
    {
        /// <summary>
        /// A separate node type for this dialog, with the same shape as the shared import node
        /// model.
        /// </summary>
        public class NodeModel : ImportNodeModel<NodeModel> { }

        /// <summary>
        /// The column order here must match the values array built for each row.
        /// </summary>
        private static readonly string[] Headers = { "序号", "所在目录", "表格名称", "报验单", "原始记录", "检查项目合格率", "平均合格率" };
        private readonly ILog _log;
        private readonly XFunc<byte[], long, InfoCellFileType, long> _getFileData;
        /// <summary>
        /// Returns the per-item pass rates and the average pass rate for the table loaded in the
        /// given cell; null is allowed.
        /// </summary>
        private readonly XFunc<XTuple<List<string>, string>, AxCell> _getStatistics;

        /// <param name="getFileData">读取表格的文件：(表格 Id, 文件类型, 文件 Id)</param>
        /// <param name="getStatistics">表格的合格率：各检查项目的合格率和平均合格率</param>
        public ExportSummaryDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, List<NodeModel> nodes,
            XFunc<byte[], long, InfoCellFileType, long> getFileData, XFunc<XTuple<List<string>, string>, AxCell> getStatistics)
            : base("导出台账")
        {
            _log = logFactory.Create<ExportSummaryDialog>();
            _getFileData = getFileData;
            _getStatistics = getStatistics;
            AddOption(new Label { Text = "每张勾选的表格在台账中占一行。", Width = 224, Height = 40 }, 12);
            AddButton("取消", Close);
            AddButton("导出", Export);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        private void Export()
        {
            var tables = GetCheckedNodes().FindAll(m => m.Tag is NodeModel node && node.IsUser && node.NodeType != MbNodeType.Folder);
            if (tables.Count == 0)
            {
                MessageBox.Show(this, "请勾选要导出的表格", Text);
                return;
            }
            string path;
            using (var dialog = new SaveFileDialog { Filter = "Excel文件(*.xlsx)|*.xlsx", FileName = "台账.xlsx" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                path = dialog.FileName;
            }
            // The folder column is the parent's full tree path; a top-level node gets null and its
            // cell is left empty.
            var folders = tables.ConvertAll(m => m.Parent?.FullPath);
            ProgressTaskForm.Start("导出台账", true, (progressReport, checkCancel, form) =>
            {
                AxCell summary = CellUtils.GetCell();
                AxCell cell = CellUtils.GetCell();
                try
                {
                    summary.SetSheetLabel(0, "台账");
                    // Columns and rows start at 1 on sheet 0, so the headers fill row 1 from
                    // column 1.
                    for (int col = 0; col < Headers.Length; col++) summary.SetCellString(col + 1, 1, 0, Headers[col]);
                    for (int i = 0; i < tables.Count && !checkCancel(); i++)
                    {
                        var node = (NodeModel)tables[i].Tag;
                        progressReport(i * 100 / tables.Count, node.Title);
                        string passRates = null, average = null;
                        // Without file data, the two pass-rate columns stay empty, but the row is
                        // still written.
                        var data = _getFileData(node.Id, InfoCellFileType.Table, node.TableCellFileId);
                        if (data != null)
                        {
                            CellUtils.SetContent(cell, data);
                            var statistics = _getStatistics(cell);
                            // For example, the rates "95%" and "90%" become "95%、90%".
                            passRates = statistics?.Item1 == null ? null : string.Join("、", statistics.Item1);
                            average = statistics?.Item2;
                        }
                        var values = new[]
                        {
                            (i + 1).ToString(), folders[i], node.Title,
                            node.BaoYanCellFileId.HasValue ? "有" : "无", node.YuanShiCellFileId.HasValue ? "有" : "无", passRates, average
                        };
                        // Table i goes on row i + 2, just below the header row.
                        for (int col = 0; col < values.Length; col++) summary.SetCellString(col + 1, i + 2, 0, values[col]);
                    }
                    // After a cancel, the loop stops but the ledger is still saved with the rows
                    // written so far.
                    CellUtils.ExportExcel(summary, path);
                }
                finally
                {
                    CellUtils.Release(cell);
                    CellUtils.Release(summary);
                }
            }, form => MessageBox.Show(this, "台账已导出：" + path, Text), null, null, _log);
        }
    }
}
