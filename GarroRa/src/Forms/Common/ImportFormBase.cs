/*
 * Lays out the shared import page: the user checks folders and tables in a node tree and imports
 * them under a target node. Import turns each checked tree node into a WbsModel through the
 * derived class. A node whose parent is unchecked is moved under the target, and sort numbers are
 * assigned per parent in check order. The derived class then receives the nodes with their tags.
 * ShowInTabs places several such pages in one fixed dialog, and every page closes that shared
 * host. ImportNodeModel holds the common node data and turns itself into an import node.
 */
using GarroRa.Models;
using NY.Common.Delegates;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 导入窗口的共同部分：勾选模板或工序树中的目录和表格，导入到目标节点（importId）下，保持原来的层级。
    /// </summary>
    public abstract class ImportFormBase : NodeTreeFormBase
    {
        /// <summary>
        /// Null means the top-level nodes are imported with no parent.
        /// </summary>
        protected readonly long? ImportId;

        protected ImportFormBase(string title, long? importId) : base(title)
        {
            ImportId = importId;
            AddOption(new Label { Text = "勾选的目录和表格导入到当前节点下，保持原来的层级。", Width = 224, Height = 40 }, 12);
            // Closes the host window, because the page can be placed on a tab inside another form.
            AddButton("取消", () => HostForm.Close());
            AddButton("导入", Import);
        }

        /// <summary>
        /// 节点的导入数据：Id、ParentId 为树中的编号，IsFolder、Name、InfoId（表格节点对应的表格）、NodeType
        /// </summary>
        protected abstract WbsModel ToImportNode(object tag);

        /// <summary>
        /// 发送导入的节点（tags 为各节点在树中的数据，与 nodes 一一对应）
        /// </summary>
        protected abstract void SendImportNodes(List<WbsModel> nodes, List<object> tags);

        private void Import()
        {
            var checkedNodes = GetCheckedNodes();
            if (checkedNodes.Count == 0)
            {
                MessageBox.Show(HostForm, "请勾选要导入的表格", Text);
                return;
            }
            var result = new List<WbsModel>();
            var tags = new List<object>();
            var sortNos = new Dictionary<long, int>();
            foreach (var treeNode in checkedNodes)
            {
                var node = ToImportNode(treeNode.Tag);
                // 上级没有勾选时，导入到目标节点下
                if (treeNode.Parent == null || !treeNode.Parent.Checked) node.ParentId = ImportId;
                // A null parent uses key 0, so all root-level nodes share one numbering.
                var parentKey = node.ParentId ?? 0;
                // Numbers run from 1 within each parent, in the order GetCheckedNodes returns:
                // three checked roots get 1, 2 and 3.
                sortNos[parentKey] = sortNos.TryGetValue(parentKey, out var sortNo) ? sortNo + 1 : 1;
                node.SortNo = sortNos[parentKey];
                result.Add(node);
                // The tags list is kept index-aligned with result for SendImportNodes.
                tags.Add(treeNode.Tag);
            }
            SendImportNodes(result, tags);
            HostForm.DialogResult = DialogResult.OK;
            HostForm.Close();
        }

        /// <summary>
        /// 两个导入窗口放在一个有两页的窗口中
        /// </summary>
        internal static void ShowInTabs(Form host, params KeyValuePair<string, NodeTreeFormBase>[] pages)
        {
            // Each page shows itself on its own tab and closes this shared host.
            host.FormBorderStyle = FormBorderStyle.FixedDialog;
            host.MaximizeBox = false;
            host.MinimizeBox = false;
            host.ShowInTaskbar = false;
            var tabControl = new TabControl { Dock = DockStyle.Fill };
            host.Controls.Add(tabControl);
            foreach (var page in pages)
            {
                var tabPage = new TabPage(page.Key);
                tabControl.TabPages.Add(tabPage);
                page.Value.ShowOnPage(tabPage, host);
            }
            // Set after the tabs are added; 628 by 496 is the client size for every page.
            host.ClientSize = new Size(628, 496);
        }
    }
    /// <summary>
    /// 导入树的节点（各导入、导出窗口的 NodeModel 都是它）：模板或工序节点，以及单位工程的目录和表格（IsUser）
    /// </summary>
    public class ImportNodeModel<T> where T : ImportNodeModel<T>
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string Title { get; set; }
        public MbNodeType NodeType { get; set; }
        public bool IsUser { get; set; }
        public bool Checked { get; set; }
        public long TableCellFileId { get; set; }
        public long? BaoYanCellFileId { get; set; }
        public long? YuanShiCellFileId { get; set; }
        public XFunc<byte[]> GetPrimaryCellDataFunc { get; set; }
        public XFunc<byte[]> GetBaoYanCellDataFunc { get; set; }
        public XFunc<byte[]> GetYuanShiCellDataFunc { get; set; }
        public List<T> ChildNodes { get; set; } = new List<T>();

        /// <summary>
        /// 单位工程的表格导入为表格节点（对应表格 infoId），其余（模板节点、目录）导入为目录
        /// </summary>
        internal WbsModel ToWbsNode(long infoId)
        {
            // Only a user node that is not a folder is a table. Template nodes and folders both
            // import as folders with no InfoId.
            bool isInfo = IsUser && NodeType != MbNodeType.Folder;
            return new WbsModel
            {
                Id = Id,
                ParentId = ParentId,
                IsFolder = !isInfo,
                Name = Title,
                InfoId = isInfo ? infoId : (long?)null,
                NodeType = NodeType
            };
        }
    }
}
