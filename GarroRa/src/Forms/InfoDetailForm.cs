/*
 * Builds a read-only two-column list of facts about one info record, its template node and its
 * unit project, shown in a single docked ListView.
 */
using GarroRa.Models;
using NY.Common.Bus;
using NY.Common.Extensions;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 表格信息：已提交或归档的表格在编辑区多一页，列出它所属的单位工程、模板节点和表格的状态。
    /// </summary>
    public class InfoDetailForm : Form
    {
        public InfoDetailForm(ICommandSender commandSender, UnitProjectModel unitProject, UniteMbNodeModel mbNode, InfoModel info)
        {
            Text = "表格信息";
            var listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            listView.Columns.Add("项目", 120);
            listView.Columns.Add("内容", 360);
            // Adds one row. Null values show as empty text.
            void Add(string name, string value) => listView.Items.Add(new ListViewItem(new[] { name, value ?? string.Empty }));
            // unitProject and mbNode may be null and then leave their rows blank. info must not be
            // null.
            Add("单位工程", unitProject?.Name);
            Add("模板", mbNode?.Title);
            Add("模板表名", mbNode?.TableName);
            Add("表格编号", mbNode?.TableNumber);
            Add("模板类型", mbNode == null ? null : mbNode.NodeType.GetDisplay());
            Add("表格名称", info.Title);
            Add("流水号", info.SerialNumber.ToString());
            Add("状态", info.State.GetDisplay());
            // File ids and flags are shown only as yes or no, not as their values.
            Add("报验单", info.BaoYanCellFileId.HasValue ? "有" : "无");
            Add("原始记录", info.YuanShiCellFileId.HasValue ? "有" : "无");
            Add("已打印", info.Printed ? "是" : "否");
            Add("附件", info.HasAttachment ? "有" : "无");
            Controls.Add(listView);
        }
    }
}
