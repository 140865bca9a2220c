/*
 * Searches official and self-built template nodes by title and lists every match with its source.
 * Search records the keyword with AppendSearchKeywordCommand, moves it to the top of the combo
 * history and clears the results. It then sends SearchMbCommand through ThreadUtils.Execute, and
 * matches come back one at a time through its callbacks into AddResult. Double-clicking a result
 * sends ShowMbNodeByIdCommand with that node's id.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.Mbs;
using NY.Common.Bus;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;

namespace GarroRa.Forms
{
    /// <summary>
    /// 查找模板：按标题查找官方模板和自建模板节点（SearchMbCommand），双击结果在模板树中定位并打开（ShowMbNodeByIdCommand）。<br />
    /// 查找框列出查过的关键字，每次查找记下关键字。<br />
    /// </summary>
    public class SearchMbDialog : Form
    {
        private readonly ICommandSender _commandSender;
        private readonly ILog _log;
        /// <summary>
        /// An editable combo: its typed text is the keyword, and its drop-down holds earlier
        /// keywords with the latest first.
        /// </summary>
        private readonly ComboBox _keywordsComboBox = new ComboBox { Dock = DockStyle.Fill };
        private readonly Button _searchButton = new Button { Text = "查找", Dock = DockStyle.Right, Width = 64 };
        private readonly ListBox _resultListBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public SearchMbDialog(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            _commandSender = commandSender;
            _log = logFactory.Create<SearchMbDialog>();
            Text = "查找模板";
            ClientSize = new Size(360, 420);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(2) };
            topPanel.Controls.Add(_keywordsComboBox);
            topPanel.Controls.Add(_searchButton);
            Controls.Add(_resultListBox);
            Controls.Add(topPanel);
            // Pressing Enter in the dialog clicks the search button.
            AcceptButton = _searchButton;
            // The history is loaded once, when the dialog is built. A null list from the command
            // gives an empty history.
            _keywordsComboBox.Items.AddRange((commandSender.SendAndGetResult(new GetSearchKeywordsCommand(), m => m.ReturnKeywordList) ?? new List<string>()).ToArray());
            _searchButton.Click += (s, e) => Search();
            _resultListBox.DoubleClick += (s, e) => ShowSelectedNode();
        }

        /// <summary>一条结果：节点 Id 和显示文本。</summary>
        private class ResultItem
        {
            public long NodeId { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// The ListBox displays ToString, so only the text is shown while the node id travels
            /// with the item.
            /// </summary>
            public override string ToString() => Text;
        }

        private void Search()
        {
            var keywords = _keywordsComboBox.Text.Trim();
            // Input that is empty or only spaces is neither searched nor recorded.
            if (keywords.Length == 0)
            {
                return;
            }
            _commandSender.Send(new AppendSearchKeywordCommand { Keywords = keywords });
            // Removing and then inserting at index 0 keeps each keyword once, with the latest
            // first. For example, history [b, a] searched with "a" becomes [a, b].
            _keywordsComboBox.Items.Remove(keywords);
            _keywordsComboBox.Items.Insert(0, keywords);
            _keywordsComboBox.Text = keywords;
            _resultListBox.Items.Clear();
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                // Each match is labelled by its source: official matches arrive through
                // ReceiveSearchedMbCallback and self-built ones through
                // ReceiveSearchedSelMbCallback. CheckContinueFunc returns false once the dialog is
                // disposed.
                _commandSender.Send(new SearchMbCommand
                {
                    Keywords = keywords,
                    ReceiveSearchedMbCallback = node => AddResult(node.Id, "官方：" + node.Title),
                    ReceiveSearchedSelMbCallback = node => AddResult(node.Id, "自建：" + node.Title),
                    CheckContinueFunc = () => !IsDisposed
                });
            });
        }

        private void AddResult(long nodeId, string text)
        {
            // Results are added through Invoke, so a callback running off the form's thread still
            // touches the ListBox on its own thread.
            this.Invoke(() =>
            {
                _resultListBox.Items.Add(new ResultItem { NodeId = nodeId, Text = text });
            });
        }

        private void ShowSelectedNode()
        {
            // A double click with no item selected does nothing.
            if (_resultListBox.SelectedItem is ResultItem item)
            {
                ThreadUtils.Execute(this, _log, _commandSender, () =>
                {
                    // IsSel is true for official and self-built results alike.
                    _commandSender.Send(new ShowMbNodeByIdCommand { NodeId = item.NodeId, IsSel = true });
                });
            }
        }
    }
}
