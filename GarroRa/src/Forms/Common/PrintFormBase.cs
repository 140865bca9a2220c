/*
 * Shared batch printing for the print tabs. The constructor builds kind checkboxes for table,
 * inspection request and raw record, a single-color option, and the buttons Close, Print and
 * Preview, placed from right to left. Print walks the checked nodes in tree order, asks the
 * subclass for each node's funcs and merges every non-null result into one Cell document. It then
 * prints or previews that document. Only after a real print does it call OnPrinted with the nodes
 * that produced data.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Delegates;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Utils;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 批量打印：勾选表格，选择打印表格、报验单、原始记录中的哪几种，合成一本后预览或打印（签章信息不打印）。
    /// </summary>
    public abstract class PrintFormBase : NodeTreeFormBase
    {
        private readonly ICommandSender _commandSender;
        /// <summary>
        /// Index i here pairs with funcs[i] from GetCellDataFuncs: 0 table, 1 报验单, 2 原始记录.
        /// </summary>
        private readonly CheckBox[] _kindCheckBoxes;
        private readonly CheckBox _singleColorCheckBox;

        protected PrintFormBase(string title, ICommandSender commandSender) : base(title)
        {
            _commandSender = commandSender;
            AddOption(new Label { Text = "打印内容：", AutoSize = true }, 12);
            _kindCheckBoxes = new[]
            {
                AddOption(new CheckBox { Text = "表格", AutoSize = true, Checked = true }, 36),
                AddOption(new CheckBox { Text = "报验单", AutoSize = true }, 60),
                AddOption(new CheckBox { Text = "原始记录", AutoSize = true }, 84)
            };
            _singleColorCheckBox = AddOption(new CheckBox { Text = "单色打印", AutoSize = true }, 120);
            // Closes HostForm, so a hosted tab closes the whole tab window.
            AddButton("关闭", () => HostForm.Close());
            AddButton("打印", () => Print(false));
            AddButton("打印预览", () => Print(true));
        }

        /// <summary>
        /// 节点的表格、报验单、原始记录三种内容（没有的为 null）；不能打印的节点（目录）返回 null
        /// </summary>
        protected abstract XFunc<byte[]>[] GetCellDataFuncs(object tag);

        /// <summary>
        /// 打印（非预览）之后调用，参数为打印了的节点
        /// </summary>
        protected virtual void OnPrinted(List<object> printedTags) { }

        private void Print(bool preview)
        {
            // Sent before any content func runs, and skipped when no sender was given.
            _commandSender?.Send(new SaveCellIfOpenCommand());
            var datas = new List<byte[]>();
            var printedTags = new List<object>();
            HostForm.Cursor = Cursors.WaitCursor;
            try
            {
                foreach (var node in GetCheckedNodes())
                {
                    var funcs = GetCellDataFuncs(node.Tag);
                    if (funcs == null) continue;
                    // A node counts as printed only if at least one chosen kind returned data.
                    bool printed = false;
                    for (int i = 0; i < _kindCheckBoxes.Length; i++)
                    {
                        if (!_kindCheckBoxes[i].Checked || funcs[i] == null) continue;
                        var data = funcs[i]();
                        if (data == null) continue;
                        // Data is ordered node by node and, within a node, by kind. For example,
                        // with table and 报验单 checked for nodes N1 and N2, the list is N1 table, N1
                        // 报验单, N2 table, N2 报验单.
                        datas.Add(data);
                        printed = true;
                    }
                    if (printed) printedTags.Add(node.Tag);
                }
            }
            finally
            {
                // Restored in finally, so an exception in a content func does not leave the wait
                // cursor on.
                HostForm.Cursor = Cursors.Default;
            }
            // Also reached when only folders are checked or every func returned null.
            if (datas.Count == 0)
            {
                MessageBox.Show(HostForm, "请勾选要打印的表格", Text);
                return;
            }
            AxCell cell = CellUtils.GetCell(CellUtils.MergeCell(datas));
            try
            {
                SkUtils.ClearCellSkInfo(cell);
                CellUtils.PrintView(cell, _singleColorCheckBox.Checked, preview);
            }
            finally
            {
                // Released even when printing throws.
                CellUtils.Release(cell);
            }
            // A preview does not mark anything as printed.
            if (!preview) OnPrinted(printedTags);
        }
    }
}
