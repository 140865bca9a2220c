/*
 * Lets the user pick a report form template from a tree with two roots, system tables and
 * self-built forms, and edit the project overview values that template uses. Selecting a node
 * loads its cell content, either from GetCellFunc for a system table or from the local cache or a
 * download for a self-built form, then lists the linked items found in the cell. Submit saves only
 * edited values, can record the choice as the default, fills link contents into the template and
 * returns the resulting bytes. _selectedContent and _selectedId carry the selection into Submit.
 */
using AxCELL50LibU;
using BraroRia.Commands.Common;
using BraroRia.Links;
using BraroRia.Models;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Links;
using GarroRa.Commands.MbCellCache.BaoYanDanMbCells;
using GarroRa.Models;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Logging;
using NY.Common.Securitys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 生成报验单：从系统报验单或自建报验单中选一张，并可填写它用到的工程概况项；可设为默认报验单。
    /// </summary>
    public class SelectTableForBYDDialog : Form
    {
        public class ResultModel
        {
            public byte[] CellContent { get; set; }
        }

        /// <summary>
        /// Node names of self-built forms get this prefix so they cannot equal a system table id in
        /// the same tree. defaultTableId is matched against these names, and the same name is sent
        /// to SetDefaultBydCommand.
        /// </summary>
        private const string BaoYanDanIdPrefix = "byd_";
        private readonly ICommandSender _commandSender;
        private readonly ILog _log;
        private readonly Func<string, string> _getLinkContent;
        private readonly Action<string, string> _saveLinkContent;
        private readonly List<LinkNodeModel> _links;
        private readonly TreeView _tableTreeView = new TreeView { Left = 12, Top = 12, Width = 240, Height = 400, HideSelection = false };
        private readonly DataGridView _linkGrid = new DataGridView
        {
            Left = 264, Top = 100, Width = 344, Height = 280,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        private readonly CheckBox _defaultCheckBox = new CheckBox { Text = "设为默认报验单", Left = 264, Top = 392, AutoSize = true };
        /// <summary>
        /// Content and node name of the current selection; both are null while a folder, a root
        /// node or an unreadable form is selected.
        /// </summary>
        private byte[] _selectedContent;
        private string _selectedId;

        public SelectTableForBYDDialog(ICommandSender commandSender, ILogFactory logFactory, string fbfxName, string partName, string workName,
            List<SelectTableModel> systemTables, List<BaoYanDanModel> baoYanDanList, Func<string, string> getLinkContent,
            Action<string, string> saveLinkContent, string defaultTableId)
        {
            _commandSender = commandSender;
            _log = logFactory.Create<SelectTableForBYDDialog>();
            _getLinkContent = getLinkContent;
            _saveLinkContent = saveLinkContent;
            Text = "选择报验单";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(620, 462);
            var okButton = new Button { Text = "生成", Left = 452, Top = 424, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 533, Top = 424, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                _tableTreeView,
                new Label { Text = "分部分项：" + fbfxName, Left = 264, Top = 12, Width = 344, AutoEllipsis = true },
                new Label { Text = "部位：" + partName, Left = 264, Top = 34, Width = 344, AutoEllipsis = true },
                new Label { Text = "工程名称：" + workName, Left = 264, Top = 56, Width = 344, AutoEllipsis = true },
                new Label { Text = "报验单中的工程概况：", Left = 264, Top = 80, Width = 344 },
                _linkGrid, _defaultCheckBox, okButton, cancelButton
            });
            CancelButton = cancelButton;
            _linkGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "项目", ReadOnly = true, FillWeight = 40 });
            _linkGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "内容", FillWeight = 60 });
            // A null links result counts as no links, so no overview rows appear for any template.
            _links = _commandSender.SendAndGetResult(new GetLinksCommand(), m => m.ReturnLinks) ?? new List<LinkNodeModel>();

            var systemRoot = _tableTreeView.Nodes.Add("系统报验单");
            AddSystemTables(systemRoot.Nodes, systemTables ?? new List<SelectTableModel>(), null);
            var selfRoot = _tableTreeView.Nodes.Add("自建报验单");
            AddBaoYanDans(selfRoot.Nodes, baoYanDanList ?? new List<BaoYanDanModel>(), null);
            _tableTreeView.ExpandAll();

            _tableTreeView.AfterSelect += (s, e) => SelectTable(e.Node);
            okButton.Click += (s, e) => Submit();
            // The default form is selected only after the window is shown. Setting SelectedNode
            // raises AfterSelect, so loading and any error box happen with the dialog on screen.
            // The default box is ticked only when that id is found.
            Shown += (s, e) =>
            {
                var node = FindNode(_tableTreeView.Nodes, defaultTableId);
                if (node != null)
                {
                    _tableTreeView.SelectedNode = node;
                    _defaultCheckBox.Checked = true;
                }
            };
        }

        public ResultModel ReturnResult { get; private set; }

        private static void AddSystemTables(TreeNodeCollection nodes, List<SelectTableModel> tables, string parentId)
        {
            // Items whose ParentId is null form the top level, and only folders are searched for
            // children.
            foreach (var table in tables.FindAll(m => m.ParentId == parentId))
            {
                var node = nodes.Add(table.Title);
                node.Name = table.Id;
                node.Tag = table;
                if (table.IsFolder) AddSystemTables(node.Nodes, tables, table.Id);
            }
        }

        private static void AddBaoYanDans(TreeNodeCollection nodes, List<BaoYanDanModel> list, long? parentId)
        {
            foreach (var model in list.FindAll(m => m.ParentId == parentId))
            {
                var node = nodes.Add(model.Title);
                node.Name = BaoYanDanIdPrefix + model.Id;
                node.Tag = model;
                // Same walk for self-built forms, where top-level items have a null numeric parent
                // id.
                if (model.Type == BaoYanDanType.Folder) AddBaoYanDans(node.Nodes, list, model.Id);
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Searches all levels and takes the first node whose name matches; an empty id finds
            // nothing.
            var found = nodes.Find(id, true);
            return found.Length > 0 ? found[0] : null;
        }

        private void SelectTable(TreeNode node)
        {
            // State is cleared first, so a failed load or a folder leaves nothing for Submit to
            // use.
            _selectedContent = null;
            _selectedId = null;
            _linkGrid.Rows.Clear();
            try
            {
                if (node.Tag is SelectTableModel table && !table.IsFolder)
                {
                    // A system table without GetCellFunc yields null and is treated like a folder.
                    _selectedContent = table.GetCellFunc?.Invoke();
                }
                else if (node.Tag is BaoYanDanModel baoYanDan && baoYanDan.Type == BaoYanDanType.BaoYanDan)
                {
                    // A self-built form without a cloud file gets blank cell content.
                    _selectedContent = baoYanDan.CellCloudFileId.HasValue ? GetBaoYanDanCellData(baoYanDan.CellCloudFileId.Value) : CellUtils.GetBlankCellContent();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                MessageBox.Show(this, "读取报验单失败：" + ex.Message, Text);
                return;
            }
            if (_selectedContent == null) return;
            // The node name, prefixed for self-built forms, becomes the id under which a default
            // choice is saved.
            _selectedId = node.Name;
            ShowLinks(_selectedContent);
        }

        /// <summary>
        /// 列出报验单中用到的工程概况联动项
        /// </summary>
        private void ShowLinks(byte[] content)
        {
            AxCell cell = CellUtils.GetCell(content);
            try
            {
                // A link used in several cells is listed only once.
                var shown = new HashSet<string>();
                foreach (var linkModel in LinkUtils.GetCellLinkModels(cell))
                {
                    // A cell link is shown only when its Note equals the id of a link-type node;
                    // other notes are skipped.
                    var link = _links.Find(m => m.Id == linkModel.Note && m.Type == LinkNodeType.Link);
                    if (link == null || !shown.Add(link.Id)) continue;
                    // Only the first line is shown, because splitting "A\r\nB" on CR and LF gives
                    // "A" first.
                    var value = _getLinkContent(link.Id)?.Split(Environment.NewLine.ToCharArray())[0];
                    var index = _linkGrid.Rows.Add(link.Name, value);
                    // The tag keeps the link id and the shown value so that Submit can tell
                    // whether the user changed the row.
                    _linkGrid.Rows[index].Tag = new KeyValuePair<string, string>(link.Id, value ?? string.Empty);
                }
            }
            finally
            {
                // The cell object is released even when reading the links throws.
                CellUtils.Release(cell);
            }
        }

        /// <summary>
        /// 自建报验单的表格：先取本机缓存，没有时下载后加密缓存
        /// </summary>
        private byte[] GetBaoYanDanCellData(long cellFileId)
        {
            // A cached copy is returned through DecryptCell without any download.
            var bytes = _commandSender.SendAndGetResult(new GetBaoYanDanMbCellCommand { CellFileId = cellFileId }, m => m.ReturnCellData);
            if (bytes != null) return SecurityHelper.DecryptCell(bytes);
            // On a cache miss the file URL is fetched and the data downloaded. The data is then
            // stored through EncryptCell with Version2, so the next request is served from the
            // cache.
            var url = _commandSender.SendAndGetResult(new GetFileUrlCommand { FileId = cellFileId }, m => m.ReturnFileUrl);
            using (var webClient = new WebClient())
            {
                bytes = webClient.DownloadData(url);
            }
            _commandSender.Send(new SaveBaoYanDanMbCellCommand
            {
                CellFileId = cellFileId,
                CellData = SecurityHelper.EncryptCell(bytes, SecurityHelper.EncryptCellVersion.Version2)
            });
            return SecurityHelper.DecryptCell(bytes);
        }

        private void Submit()
        {
            _linkGrid.EndEdit();
            if (_selectedContent == null)
            {
                MessageBox.Show(this, "请选择报验单", Text);
                return;
            }
            // Only edited rows are saved. Content "A\r\nB" was shown as "A", so leaving that row
            // alone keeps both lines, while typing "C" saves just "C".
            foreach (DataGridViewRow row in _linkGrid.Rows)
            {
                var link = (KeyValuePair<string, string>)row.Tag;
                var value = Convert.ToString(row.Cells[1].Value) ?? string.Empty;
                if (value != link.Value) _saveLinkContent(link.Key, value);
            }
            if (_defaultCheckBox.Checked)
            {
                _commandSender.Send(new SetDefaultBydCommand { TableId = _selectedId });
            }
            // the link contents shown are filled into the chosen template, as the original record's defaults are
            var cell = CellUtils.GetCell(_selectedContent);
            _commandSender.Send(new FillLinkDefaultContentCommand { Cell = cell, AllFill = true, GetLinkFirstValueFunc = linkId => _getLinkContent(linkId) });
            // The filled cell is turned into bytes for the result and then released.
            ReturnResult = new ResultModel { CellContent = CellUtils.GetContent(cell) };
            CellUtils.Release(cell);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
