/*
 * Shows link nodes as a tree and lets the user edit the text of nodes of type Link, reading and
 * storing that text through the two delegates the caller supplies. The text box tracks one node at
 * a time. Selecting another node, or pressing OK, first saves the current text if it differs from
 * what was loaded. Closing with the cancel button saves nothing more, so edits made since the last
 * node switch are dropped.
 */
using BraroRia.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 单位工程信息：左边是联动树，右边编辑所选联动项的内容（每行一个可选值，第一行为默认值）。
    /// 内容改动后在切换联动项或确定时保存。
    /// </summary>
    public class UnitProjectLinksSettingDialog : Form
    {
        private readonly Func<string, string> _getLinkContent;
        private readonly Action<string, string> _saveLinkContent;
        private readonly TreeView _linkTreeView = new TreeView { Left = 12, Top = 12, Width = 220, Height = 380, HideSelection = false };
        private readonly Label _nameLabel = new Label { Left = 244, Top = 12, Width = 304, AutoEllipsis = true };
        private readonly TextBox _contentTextBox = new TextBox { Left = 244, Top = 36, Width = 304, Height = 356, Multiline = true, ScrollBars = ScrollBars.Vertical, Enabled = false };
        private string _editingLinkId;
        /// <summary>
        /// Text as loaded or last saved for _editingLinkId. SaveEditing compares against it to skip
        /// unchanged content.
        /// </summary>
        private string _editingOriginalContent;

        public UnitProjectLinksSettingDialog(List<LinkNodeModel> links, Func<string, string> getLinkContent, Action<string, string> saveLinkContent)
        {
            _getLinkContent = getLinkContent;
            _saveLinkContent = saveLinkContent;
            Text = "单位工程信息";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(560, 440);
            var okButton = new Button { Text = "确定", Left = 392, Top = 402, Width = 75 };
            var cancelButton = new Button { Text = "关闭", Left = 473, Top = 402, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _linkTreeView, _nameLabel, _contentTextBox, okButton, cancelButton });
            CancelButton = cancelButton;

            AddNodes(_linkTreeView.Nodes, links ?? new List<LinkNodeModel>(), null);
            _linkTreeView.ExpandAll();
            _linkTreeView.AfterSelect += (s, e) => ShowLink(e.Node.Tag as LinkNodeModel);
            okButton.Click += (s, e) =>
            {
                SaveEditing();
                DialogResult = DialogResult.OK;
                Close();
            };
        }

        private static void AddNodes(TreeNodeCollection nodes, List<LinkNodeModel> links, string parentId)
        {
            // Builds the tree recursively by ParentId. A null or empty parentId picks the nodes
            // with no ParentId as roots. A node whose ParentId matches no Id is never added.
            foreach (var link in links.FindAll(m => string.IsNullOrEmpty(parentId) ? string.IsNullOrEmpty(m.ParentId) : m.ParentId == parentId))
            {
                var node = nodes.Add(link.Name);
                node.Tag = link;
                AddNodes(node.Nodes, links, link.Id);
            }
        }

        private void ShowLink(LinkNodeModel link)
        {
            SaveEditing();
            // Group nodes and a null selection show an empty, disabled box and clear
            // _editingLinkId, so nothing is saved for them.
            bool editable = link != null && link.Type == LinkNodeType.Link;
            _editingLinkId = editable ? link.Id : null;
            _editingOriginalContent = editable ? _getLinkContent(link.Id) ?? string.Empty : string.Empty;
            _nameLabel.Text = link?.Name;
            _contentTextBox.Text = _editingOriginalContent;
            _contentTextBox.Enabled = editable;
        }

        private void SaveEditing()
        {
            if (_editingLinkId != null && _contentTextBox.Text != _editingOriginalContent)
            {
                _saveLinkContent(_editingLinkId, _contentTextBox.Text);
                // Updating the baseline stops a later call, such as OK right after a switch, from
                // saving the same text again.
                _editingOriginalContent = _contentTextBox.Text;
            }
        }
    }
}
