/*
 * Exports each checked table that has an XML template as one filled-in XML file, in a folder tree
 * under a chosen root. Export keeps checked user tables with a template id. Inside a cancellable
 * progress task, it reads the template and the main file for each one and loads the file into a
 * reused cell control. Fill then gives each named template element a value attribute. The file is
 * written as UTF-8 under the table's title, and the completion message shows how many files were
 * written.
 */
using AxCELL50LibU;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Logging;
using NY.Common.WinForm.Forms;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 导出 XML：勾选有 XML 模板的表格，按模板填写后每张表格存为一个 XML 文件，按树的层级建文件夹。
    /// 模板中带 name 属性的元素得到 value 属性：取同名的公共参数（TemplateUtils），或表格自己的参数（LSH 流水号、BGMC 表格名称），
    /// 否则取表格中同名单元格变量的内容。
    /// </summary>
    public class ExportXmlDialog : NodeTreeFormBase
    {
        /// <summary>
        /// 节点类型：目录即模板节点类型中的 Folder
        /// </summary>
        public static class NodeType
        {
            /// <summary>
            /// Directory is an alias for Folder, so the filter in Export reads in this dialog's own
            /// terms.
            /// </summary>
            public const MbNodeType Directory = MbNodeType.Folder;
        }

        /// <summary>
        /// A separate node type with no ParentId and no cell-data functions; the tree needs only
        /// Title, Checked and ChildNodes.
        /// </summary>
        public class NodeModel
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public MbNodeType NodeType { get; set; }
            public bool IsUser { get; set; }
            public bool Checked { get; set; }
            public long? XmlTemplateId { get; set; }
            public long TableCellFileId { get; set; }
            public long? BaoYanCellFileId { get; set; }
            public long? YuanShiCellFileId { get; set; }
            public List<NodeModel> ChildNodes { get; set; } = new List<NodeModel>();
        }

        private readonly ILog _log;
        private readonly XFunc<byte[], long, InfoCellFileType, long> _getFileData;
        private readonly XFunc<string, long> _getXmlTemplate;
        /// <summary>
        /// Gives the serial number for a table id, written as LSH.
        /// </summary>
        private readonly XFunc<int, long> _getInfoSerialNumber;

        /// <param name="getFileData">读取表格的文件：(表格 Id, 文件类型, 文件 Id)</param>
        /// <param name="getXmlTemplate">按模板 Id 读取 XML 模板</param>
        /// <param name="getInfoSerialNumber">表格的流水号</param>
        public ExportXmlDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, List<NodeModel> nodes,
            XFunc<byte[], long, InfoCellFileType, long> getFileData, XFunc<string, long> getXmlTemplate, XFunc<int, long> getInfoSerialNumber)
            : base("导出XML")
        {
            _log = logFactory.Create<ExportXmlDialog>();
            _getFileData = getFileData;
            _getXmlTemplate = getXmlTemplate;
            _getInfoSerialNumber = getInfoSerialNumber;
            AddOption(new Label { Text = "只列出有 XML 模板的表格。", Width = 224, Height = 40 }, 12);
            AddButton("取消", Close);
            AddButton("导出", Export);
            AddNodes(NodeTreeView.Nodes, nodes, m => m.Title, m => m.Checked, m => m.ChildNodes);
        }

        private void Export()
        {
            // Tables without an XML template are skipped, just as the option label tells the user.
            var tables = GetCheckedNodes().FindAll(m => m.Tag is NodeModel node && node.IsUser && node.NodeType != NodeType.Directory && node.XmlTemplateId.HasValue);
            if (tables.Count == 0)
            {
                MessageBox.Show(this, "请勾选要导出的表格", Text);
                return;
            }
            var folder = SelectFolder();
            if (folder == null) return;
            var paths = tables.ConvertAll(m => GetFolderPath(folder, m));
            int count = 0;
            ProgressTaskForm.Start("导出XML", true, (progressReport, checkCancel, form) =>
            {
                AxCell cell = CellUtils.GetCell();
                try
                {
                    for (int i = 0; i < tables.Count && !checkCancel(); i++)
                    {
                        var node = (NodeModel)tables[i].Tag;
                        progressReport(i * 100 / tables.Count, node.Title);
                        var template = _getXmlTemplate(node.XmlTemplateId.Value);
                        var data = _getFileData(node.Id, InfoCellFileType.Table, node.TableCellFileId);
                        // A table with no template text or no file data produces no file and is
                        // not counted.
                        if (string.IsNullOrEmpty(template) || data == null) continue;
                        CellUtils.SetContent(cell, data);
                        // These table-specific values are used only when TemplateUtils has no
                        // parameter of the same name.
                        var xml = Fill(template, cell, new Dictionary<string, string>
                        {
                            ["LSH"] = _getInfoSerialNumber(node.Id).ToString(),
                            ["BGMC"] = node.Title
                        });
                        var path = paths[i];
                        Directory.CreateDirectory(path);
                        // Encoding.UTF8 writes a byte-order mark at the start of the file.
                        File.WriteAllText(Path.Combine(path, GetFileName(node.Title) + ".xml"), xml, Encoding.UTF8);
                        count++;
                    }
                }
                finally
                {
                    CellUtils.Release(cell);
                }
            }, form => MessageBox.Show(this, $"已导出{count}个文件", Text), null, null, _log);
        }
    
        /// <summary>
        /// Returns the template with value attributes filled in. XDocument.Parse throws on
        /// malformed template text, and nothing catches that here.
        /// </summary>
        private static string Fill(string template, AxCell cell, Dictionary<string, string> tableValues)
        {
            var document = XDocument.Parse(template);
            // Snapshots the elements first, then updates their attributes while looping.
            foreach (var element in document.Descendants().ToList())
            {
                // An element without a name attribute gets null here and is left unchanged.
                var name = (string)element.Attribute("name");
                if (string.IsNullOrEmpty(name)) continue;
                // The lookup order is: common parameter, then table value, then cell variable.
                // Only null falls through, so an empty string still counts as found.
                string value = TemplateUtils.GetValue(name)?.ToString();
                if (value == null) tableValues.TryGetValue(name, out value);
                if (value == null)
                {
                    var position = CellUtils.GetCellPositionByCellVar(cell, name);
                    if (position != null) value = CellUtils.GetCellString(cell, position);
                }
                // When no source has the name, any existing value attribute stays as it is in the
                // template.
                if (value != null) element.SetAttributeValue("value", value);
            }
            // XDocument.ToString leaves out the XML declaration, so the written file starts at the
            // root element.
            return document.ToString();
        }
    }
}
