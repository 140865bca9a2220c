/*
 * Dialog for the three package table operations, chosen by PackageHandleMode. The constructor
 * fills one CheckedListBox, with every entry checked at the start. In Create mode it lists all
 * package items, in Copy mode the items already in the process, and in Check mode only the package
 * items missing from the process. Each entry wraps its source model in a ListItem, and Submit
 * sorts checked entries back into the two result lists by the model's type. ReturnResult is set
 * only when Submit accepts the input and closes with OK.
 */
using GarroRa.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.Package
{
    /// <summary>
    /// 工序表格：新建（填写部位，勾选表格包中的表格）、复制（填写新部位，勾选工序中已做的表格，可同时复制报验单、原始记录）、
    /// 检查（列出表格包中新增而工序中还没有的表格，勾选后在原部位补建）。
    /// </summary>
    public class PartBuilderDialog4Package : Form
    {
        public enum PackageHandleMode
        {
            Create,
            Copy,
            Check
        }

        public class ResultModel
        {
            public List<string> Parts { get; set; }
            /// <summary>新建、检查时勾选的表格包表格</summary>
            public List<TablePackageItemModel> PackageCheckedItemTables { get; set; }
            /// <summary>复制时勾选的工序中已有的表格</summary>
            public List<InfoPackageModel.ItemModel> PackageCheckedItemFinishedTables { get; set; }
            public bool IsCopyBy { get; set; }
            public bool IsCopyYs { get; set; }
        }

        private readonly PackageHandleMode _mode;
        /// <summary>
        /// One part per line; Submit trims lines and drops blank ones.
        /// </summary>
        private readonly TextBox _partsTextBox = new TextBox { Left = 12, Top = 32, Width = 220, Height = 300, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
        private readonly CheckedListBox _itemListBox = new CheckedListBox { Left = 244, Top = 32, Width = 344, Height = 300, CheckOnClick = true, IntegralHeight = false };
        /// <summary>
        /// Both copy options start checked but are added to the form only in Copy mode.
        /// </summary>
        private readonly CheckBox _copyByCheckBox = new CheckBox { Text = "复制报验单", Left = 12, Top = 342, AutoSize = true, Checked = true };
        private readonly CheckBox _copyYsCheckBox = new CheckBox { Text = "复制原始记录", Left = 120, Top = 342, AutoSize = true, Checked = true };

        public PartBuilderDialog4Package(PackageHandleMode mode, TablePackageModel tablePackage, List<UniteMbNodeModel> packageItems, InfoPackageModel package, string partName)
        {
            _mode = mode;
            Text = "工序表格";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(600, 410);
            var okButton = new Button { Text = "确定", Left = 432, Top = 372, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 513, Top = 372, Width = 75, DialogResult = DialogResult.Cancel };
            var partLabel = new Label { Text = "部位（每行一个）：", Left = 12, Top = 10, Width = 220, AutoEllipsis = true };
            Controls.AddRange(new Control[] { partLabel, _partsTextBox, new Label { Text = "表格：", Left = 244, Top = 10, Width = 344 }, _itemListBox, okButton, cancelButton });
            CancelButton = cancelButton;

            // A null packageItems is replaced by an empty list, so title lookups then fall back to
            // ids.
            packageItems = packageItems ?? new List<UniteMbNodeModel>();
            switch (mode)
            {
                case PackageHandleMode.Create:
                    foreach (var item in tablePackage?.Items ?? new List<TablePackageItemModel>())
                    {
                        // Every item starts checked, so by default the whole package is created.
                        _itemListBox.Items.Add(new ListItem(item, GetTitle(packageItems, item.MbNodeId, item.OfficialMb, item.MbFolderName)), true);
                    }
                    break;
                case PackageHandleMode.Copy:
                    // Copy mode shows the source part in the label; the text box is left empty for
                    // the new parts.
                    partLabel.Text = $"新部位（复制自：{partName}）：";
                    Controls.Add(_copyByCheckBox);
                    Controls.Add(_copyYsCheckBox);
                    foreach (var item in package?.Items ?? new List<InfoPackageModel.ItemModel>())
                    {
                        // This lookup matches on Id only, unlike GetTitle, which also compares
                        // OfficialMb. An item with no match is shown by its InfoId.
                        var node = packageItems.Find(m => m.Id == item.MbNodeId);
                        _itemListBox.Items.Add(new ListItem(item, node?.Title ?? item.InfoId.ToString()), true);
                    }
                    break;
                case PackageHandleMode.Check:
                    // In Check mode the existing part is the only part, and it cannot be edited.
                    _partsTextBox.Text = partName;
                    _partsTextBox.ReadOnly = true;
                    var existing = package?.Items ?? new List<InfoPackageModel.ItemModel>();
                    foreach (var item in tablePackage?.Items ?? new List<TablePackageItemModel>())
                    {
                        // An item is skipped when any existing process item has the same MbNodeId,
                        // so only tables added to the package since then are listed.
                        if (existing.Exists(m => m.MbNodeId == item.MbNodeId)) continue;
                        _itemListBox.Items.Add(new ListItem(item, GetTitle(packageItems, item.MbNodeId, item.OfficialMb, item.MbFolderName)), true);
                    }
                    break;
            }
            // The OK button has no DialogResult, so the dialog closes only when Submit passes
            // validation.
            okButton.Click += (s, e) => Submit();
        }

        /// <summary>
        /// Null until Submit succeeds; a cancelled dialog leaves it null.
        /// </summary>
        public ResultModel ReturnResult { get; private set; }

        private static string GetTitle(List<UniteMbNodeModel> packageItems, long mbNodeId, bool officialMb, string folderName)
        {
            // Both Id and OfficialMb must match. Without a match the id itself is used as the
            // title.
            var node = packageItems.Find(m => m.Id == mbNodeId && m.OfficialMb == officialMb);
            var title = node?.Title ?? mbNodeId.ToString();
            // Example: title "A" with folderName "B" becomes "A（B）"; a null or empty folderName
            // leaves "A".
            return string.IsNullOrEmpty(folderName) ? title : $"{title}（{folderName}）";
        }

        private void Submit()
        {
            var parts = new List<string>();
            foreach (var line in _partsTextBox.Lines)
            {
                // Lines are trimmed before being stored, so " 1#墩 " and "1#墩" give the same part,
                // and duplicates are kept.
                if (line.Trim().Length > 0) parts.Add(line.Trim());
            }
            // Each failed check shows a message and returns, leaving the dialog open with the
            // user's input intact.
            if (parts.Count == 0)
            {
                MessageBox.Show(this, "请填写部位", Text);
                return;
            }
            if (_itemListBox.CheckedItems.Count == 0)
            {
                MessageBox.Show(this, "请勾选表格", Text);
                return;
            }
            var result = new ResultModel
            {
                Parts = parts,
                PackageCheckedItemTables = new List<TablePackageItemModel>(),
                PackageCheckedItemFinishedTables = new List<InfoPackageModel.ItemModel>(),
                IsCopyBy = _mode == PackageHandleMode.Copy && _copyByCheckBox.Checked,
                IsCopyYs = _mode == PackageHandleMode.Copy && _copyYsCheckBox.Checked
            };
            foreach (ListItem item in _itemListBox.CheckedItems)
            {
                // The model type tells the two lists apart: Create and Check entries hold
                // TablePackageItemModel, Copy entries hold ItemModel.
                if (item.Model is TablePackageItemModel tableItem) result.PackageCheckedItemTables.Add(tableItem);
                else result.PackageCheckedItemFinishedTables.Add((InfoPackageModel.ItemModel)item.Model);
            }
            ReturnResult = result;
            DialogResult = DialogResult.OK;
            Close();
        }

        private class ListItem
        {
            public ListItem(object model, string text)
            {
                Model = model;
                Text = text;
            }

            public object Model { get; }
            public string Text { get; }
            /// <summary>
            /// The CheckedListBox shows each entry by ToString, so this text is what the user sees.
            /// </summary>
            public override string ToString() => Text;
        }
    }
}
