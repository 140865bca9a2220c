/*
 * Builds an editor for project overview values. The top-level link nodes become the choices in the
 * type combo box. Choosing one fills the grid with every link-type node found below it at any
 * depth, each row showing its current content from getLinkContent. On OK the grid becomes a map
 * from link id to trimmed text, which goes to the save callback along with the chosen type id in
 * Tag.
 */
using BraroRia.Models;
using GarroRa.Commands.Links;
using NY.Common.Bus;
using NY.Common.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 工程概况：按工程概况类型（联动树的顶层分组）列出其下的联动项，逐项填写内容。
    /// 确定时 Tag 为所选类型，填写的内容交给保存回调；回调检查通过后由它关闭窗口（DialogResult.OK）。
    /// </summary>
    public class ProjectSettingDialog : Form
    {
        private readonly ICommandSender _commandSender;
        private readonly Func<string, string> _getLinkContent;
        private readonly Action<Form, Dictionary<string, string>> _saveAction;
        /// <summary>
        /// Flat list of all link nodes, fetched once in the constructor; the tree exists only
        /// through ParentId, and an empty ParentId marks a type.
        /// </summary>
        private readonly List<LinkNodeModel> _links;
        private readonly ComboBox _typeComboBox = new ComboBox { Left = 110, Top = 12, Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView _grid = new DataGridView
        {
            Left = 12, Top = 44, Width = 456, Height = 340,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        public ProjectSettingDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory,
            string title, Func<string, string> getLinkContent, Action<Form, Dictionary<string, string>> saveAction,
            string projectInformationType, string switchTitle)
        {
            _commandSender = commandSender;
            _getLinkContent = getLinkContent;
            _saveAction = saveAction;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 434);

            // This button has no DialogResult, so a click only runs Submit.
            var okButton = new Button { Text = "确定", Left = 312, Top = 396, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 393, Top = 396, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = switchTitle + "：", Left = 12, Top = 15, Width = 96 }, _typeComboBox, _grid, okButton, cancelButton
            });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "项目", ReadOnly = true, FillWeight = 35 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "内容", FillWeight = 65 });

            // A null result from the links command is treated as no links, which leaves the type
            // list empty.
            _links = _commandSender.SendAndGetResult(new GetLinksCommand(), m => m.ReturnLinks) ?? new List<LinkNodeModel>();
            var types = _links.FindAll(m => string.IsNullOrEmpty(m.ParentId));
            _typeComboBox.DisplayMember = nameof(LinkNodeModel.Name);
            _typeComboBox.Items.AddRange(types.ToArray());
            // The handler is attached before SelectedIndex is set below, so the initial selection
            // already fills the grid.
            _typeComboBox.SelectedIndexChanged += (s, e) => LoadItems();
            if (types.Count > 0)
            {
                // An unknown or empty projectInformationType makes FindIndex return -1, which
                // Math.Max turns into 0, the first type.
                _typeComboBox.SelectedIndex = Math.Max(0, types.FindIndex(m => m.Id == projectInformationType));
            }
            okButton.Click += (s, e) => Submit();
        }

        private void LoadItems()
        {
            _grid.Rows.Clear();
            var type = _typeComboBox.SelectedItem as LinkNodeModel;
            if (type == null) return;
            AddItems(type.Id);
        }

        private void AddItems(string parentId)
        {
            // Depth-first walk: for a type T whose child group G holds links L1 and L2, the rows
            // are L1 then L2 in list order. Group nodes add no row but are still searched.
            foreach (var link in _links.FindAll(m => m.ParentId == parentId))
            {
                if (link.Type == LinkNodeType.Link)
                {
                    var index = _grid.Rows.Add(link.Name, _getLinkContent(link.Id));
                    // The row Tag keeps the link id, which Submit uses as the key of the returned
                    // values.
                    _grid.Rows[index].Tag = link.Id;
                }
                AddItems(link.Id);
            }
        }

        private void Submit()
        {
            // Commits a cell still being edited so that its text is read below.
            _grid.EndEdit();
            var type = _typeComboBox.SelectedItem as LinkNodeModel;
            if (type == null)
            {
                MessageBox.Show(this, "没有可设置的工程概况", Text);
                return;
            }
            var values = new Dictionary<string, string>();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                // Empty cells become an empty string and every value is trimmed, so "  x " is
                // passed on as "x".
                values[(string)row.Tag] = Convert.ToString(row.Cells[1].Value)?.Trim() ?? string.Empty;
            }
            Tag = type.Id;
            _saveAction(this, values);
        }
    }
}
