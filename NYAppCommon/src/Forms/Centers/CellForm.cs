using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AxCELL50LibU;
using BraroRia.Links;
using BraroRia.Models;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;

namespace NYAppCommon.Forms.Centers
{
    /// <summary>
    /// One sheet tab of the centre area: an AxCell filling the form, with the document, view and
    /// edit methods CenterForm calls. CenterForm pools these forms, so OpenData replaces all that the
    /// form held for its previous document. The edit methods act on the selected cells and can be
    /// undone.
    /// </summary>
    public class CellForm : Form
    {
        /// <summary>
        /// The document a tab shows and the callbacks of its owner (OpenInfoCommand.CellInfoModel).
        /// </summary>
        public class CellState
        {
            public string Title { get; set; }
            public byte[] CellData { get; set; }
            public bool Readonly { get; set; }
            /// <summary>Receives the cell when a changed sheet is saved.</summary>
            public Action<AxCell> SaveAction { get; set; }
            /// <summary>Runs from the tab's 填表说明 button.</summary>
            public Action<AxCell> QuestionAction { get; set; }
            /// <summary>Runs after the user changed a cell.</summary>
            public Action<AxCell> CellEditAction { get; set; }
            public XAction<AxCell, CellPosition> CellDoubleClickAction { get; set; }
            public XAction<AxCell, CellPosition> CellCheckboxChangeAction { get; set; }
            public XAction<AxCell, KeyDownEventModel> CellKeyDownAction { get; set; }
        }

        private readonly ILog _log;
        private readonly XFunc<string, string> _getLinkPathStringByCodeFunc;
        private readonly AxCell _cell;
        private readonly SplitContainer _splitContainer;
        private readonly Label _tagLabel;
        private readonly Button _questionButton;
        private AxCell _cell2;
        private CellState _state;
        private bool _designStatus;
        private bool _designLimit;

        // Undo keeps whole-sheet snapshots: _lastContent is the content after the last recorded change.
        private readonly Stack<byte[]> _undoStack = new Stack<byte[]>();
        private readonly Stack<byte[]> _redoStack = new Stack<byte[]>();
        private byte[] _lastContent;

        public CellForm(bool isAdmin
            , ICommandSender commandSender
            , IEventPublisher eventPublisher
            , ILogFactory logFactory
            , XFunc<List<LinkNodeModel>> getLinksFunc
            , XFunc<string, string> getLinkPathStringByCodeFunc)
        {
            _log = logFactory.Create<CellForm>();
            _getLinkPathStringByCodeFunc = getLinkPathStringByCodeFunc;

            _cell = new AxCell { Dock = DockStyle.Fill };
            _cell.MouseDoubleClick += (s, e) =>
            {
                _state?.CellDoubleClickAction?.Invoke(_cell, CellUtils.GetCurrentPosition(_cell));
                // what a double-click dialog wrote is an undo step of its own
                RecordChange();
            };
            _cell.KeyDown += Cell_KeyDown;
            _cell.KeyUp += (s, e) => UpdateCurrentCellTagName();
            _cell.MouseUp += (s, e) => UpdateCurrentCellTagName();
            _cell.CellEdited += position =>
            {
                _state?.CellEditAction?.Invoke(_cell);
                // a typed text is stored after this event: the undo step is taken once it stands
                if (IsHandleCreated) BeginInvoke(new Action(RecordChange));
                else RecordChange();
            };
            _cell.CheckChanged += position =>
            {
                RecordChange();
                _state?.CellCheckboxChangeAction?.Invoke(_cell, position);
            };

            _splitContainer = new SplitContainer { Dock = DockStyle.Fill, Panel2Collapsed = true };
            _splitContainer.Panel1.Controls.Add(_cell);

            var statusPanel = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            _tagLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            _questionButton = new Button { Text = "填表说明", Dock = DockStyle.Right, Width = 90, Visible = false };
            _questionButton.Click += (s, e) => _state?.QuestionAction?.Invoke(_cell);
            statusPanel.Controls.Add(_tagLabel);
            statusPanel.Controls.Add(_questionButton);

            Controls.Add(_splitContainer);
            Controls.Add(statusPanel);
        }

        private void Cell_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Z)
            {
                UnDo();
                e.Handled = true;
                return;
            }
            if (e.Control && e.KeyCode == Keys.Y)
            {
                ReDo();
                e.Handled = true;
                return;
            }
            _state?.CellKeyDownAction?.Invoke(_cell, new KeyDownEventModel { KeyCode = (int)e.KeyCode });
        }

        #region document

        public AxCell GetCell()
        {
            return _cell;
        }

        /// <summary>Shows the document of state; nothing of the previous document stays.</summary>
        public void OpenData(CellState state)
        {
            _state = state;
            Text = state.Title;
            CellUtils.SetContent(_cell, state.CellData ?? CellUtils.GetBlankCellContent());
            CellUtils.SetModified(_cell, false);
            SetReadonly(state.Readonly);
            _undoStack.Clear();
            _redoStack.Clear();
            _lastContent = CellUtils.GetContent(_cell);
            _questionButton.Visible = state.QuestionAction != null;
            CloseCell2();
            UpdateCurrentCellTagName();
        }

        /// <summary>
        /// Hands a changed sheet to the tab's save action, once: the sheet counts as unchanged
        /// afterwards. A read-only tab or one without a save action saves nothing.
        /// </summary>
        public void SaveCell()
        {
            if (_state?.SaveAction == null)
            {
                return;
            }
            _cell.SaveEdit();
            if (!CellUtils.GetModified(_cell))
            {
                return;
            }
            _log.Info($"save cell {_state.Title}");
            _state.SaveAction(_cell);
            CellUtils.SetModified(_cell, false);
        }

        /// <summary>A second, read-only sheet beside the first (for example the template to compare with).</summary>
        public void ShowCell2(byte[] cellData)
        {
            if (_cell2 == null)
            {
                _cell2 = new AxCell { Dock = DockStyle.Fill, ReadOnly = true };
                _splitContainer.Panel2.Controls.Add(_cell2);
            }
            CellUtils.SetContent(_cell2, cellData);
            _splitContainer.Panel2Collapsed = false;
        }

        public void CloseCell2()
        {
            _splitContainer.Panel2Collapsed = true;
        }

        #endregion

        #region view

        /// <summary>In design status the link code of the current cell shows below the sheet.</summary>
        public void SetDesignStatus(bool designStatus)
        {
            _designStatus = designStatus;
            UpdateCurrentCellTagName();
        }

        /// <summary>A limited design may fill the sheet but not change its make-up (cell locks).</summary>
        public void SetDesignLimit(bool designLimit)
        {
            _designLimit = designLimit;
        }

        public void SetReadonly(bool cellReadonly)
        {
            _cell.ReadOnly = cellReadonly;
        }

        public void ShowPrintPageSetup()
        {
            _cell.PrintPageSetup();
        }

        /// <summary>Shows the link code of the current cell with its place in the link tree, and its name.</summary>
        public void UpdateCurrentCellTagName()
        {
            string text = "";
            if (_designStatus)
            {
                var link = LinkUtils.GetCellLinkModel(_cell, CellUtils.GetCurrentPosition(_cell));
                if (!string.IsNullOrEmpty(link?.Note))
                {
                    text = $"{link.Note} {_getLinkPathStringByCodeFunc?.Invoke(link.Note)} {link.Name}".Trim();
                }
            }
            _tagLabel.Text = text;
        }

        #endregion

        #region edit

        private List<CellPosition> GetSelectedPositions()
        {
            return CellUtils.GetCellPositions(_cell, CellUtils.GetSelectedArea(_cell));
        }

        /// <summary>Runs one edit on the sheet as one undo step.</summary>
        private void Edit(Action action)
        {
            _cell.SaveEdit();
            action();
            RecordChange();
            _cell.ReDraw();
        }

        private void RecordChange()
        {
            var content = CellUtils.GetContent(_cell);
            // no step without a change (a double-click that opened nothing; a dialog's date, raised as a typed edit too)
            if (_lastContent != null && content.SequenceEqual(_lastContent))
            {
                return;
            }
            if (_lastContent != null)
            {
                _undoStack.Push(_lastContent);
            }
            _redoStack.Clear();
            _lastContent = content;
            CellUtils.SetModified(_cell, true);
        }

        private void Restore(Stack<byte[]> from, Stack<byte[]> to)
        {
            if (from.Count == 0)
            {
                return;
            }
            to.Push(CellUtils.GetContent(_cell));
            _lastContent = from.Pop();
            var position = CellUtils.GetCurrentPosition(_cell);
            CellUtils.SetContent(_cell, _lastContent);
            CellUtils.SetModified(_cell, true);
            _cell.SelectRange(position.Col, position.Row, position.Col, position.Row);
        }

        public void UnDo()
        {
            Restore(_undoStack, _redoStack);
        }

        public void ReDo()
        {
            Restore(_redoStack, _undoStack);
        }

        /// <summary>The texts of the selection, tab-separated by column and one line a row.</summary>
        public void Copy()
        {
            var area = CellUtils.GetSelectedArea(_cell);
            var text = new StringBuilder();
            for (int row = area.StartRow; row <= area.EndRow; row++)
            {
                var values = new List<string>();
                for (int col = area.StartCol; col <= area.EndCol; col++)
                {
                    values.Add(_cell.GetCellString(col, row, area.Sheet));
                }
                text.Append(string.Join("\t", values)).Append("\r\n");
            }
            Clipboard.SetText(text.ToString());
        }

        public void Cut()
        {
            Copy();
            ClearCellText();
        }

        public void Paste()
        {
            PasteText(false);
        }

        /// <summary>选择性粘贴: the whole text, or only the numbers (other cells of the range keep their text).</summary>
        public void PasteWhat()
        {
            var result = MessageDialog.ShowMessageAndGetResultCode(this, "选择粘贴内容",
                new MessageDialog.ButtonItem { Code = "text", Text = "全部文字" },
                new MessageDialog.ButtonItem { Code = "number", Text = "仅数值" },
                new MessageDialog.ButtonItem { Code = "cancel", Text = "取消" });
            if (result == "text" || result == "number")
            {
                PasteText(result == "number");
            }
        }

        /// <summary>Writes the clipboard text from the current cell on, a line a row and a tab a column.</summary>
        private void PasteText(bool numbersOnly)
        {
            if (!Clipboard.ContainsText())
            {
                return;
            }
            var lines = Clipboard.GetText().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            var start = CellUtils.GetCurrentPosition(_cell);
            Edit(() =>
            {
                for (int r = 0; r < lines.Length; r++)
                {
                    var values = lines[r].Split('\t');
                    for (int c = 0; c < values.Length; c++)
                    {
                        if (!numbersOnly || double.TryParse(values[c], out _))
                        {
                            _cell.SetCellString(start.Col + c, start.Row + r, start.Sheet, values[c]);
                        }
                    }
                }
            });
        }

        public void SelectAllCell()
        {
            int sheet = _cell.GetCurSheet();
            // GetCols/GetRows count the header column and row 0.
            _cell.SelectRange(1, 1, _cell.GetCols(sheet) - 1, _cell.GetRows(sheet) - 1);
        }

        /// <summary>
        /// Locks the selected cells (fixed data, which the fill jobs leave alone), or unlocks them
        /// when all of them are locked already. It changes the make-up of the sheet, so it needs the
        /// design status without limit.
        /// </summary>
        public void SetLockOrUnlock()
        {
            if (!_designStatus || _designLimit)
            {
                throw new BizException("当前没有修改表格设计的权限");
            }
            var positions = GetSelectedPositions();
            bool allLocked = positions.TrueForAll(p => CellUtils.GetInputType(_cell, p.Sheet, p.Col, p.Row) == InputType.FixedData);
            Edit(() =>
            {
                foreach (var p in positions)
                {
                    CellUtils.SetInputType(_cell, p.Sheet, p.Col, p.Row, allLocked ? InputType.UserFill : InputType.FixedData);
                }
            });
        }

        public void ClearCellAll()
        {
            Edit(() =>
            {
                foreach (var p in GetSelectedPositions())
                {
                    _cell.SetCellString(p.Col, p.Row, p.Sheet, "");
                    _cell.SetCellNote(p.Col, p.Row, p.Sheet, "");
                    _cell.SetCellTip(p.Col, p.Row, p.Sheet, "");
                    CellUtils.DeleteImage(_cell, p);
                    ClearFormat(p);
                }
            });
        }

        public void ClearCellFormat()
        {
            Edit(() =>
            {
                foreach (var p in GetSelectedPositions())
                {
                    ClearFormat(p);
                }
            });
        }

        private void ClearFormat(CellPosition p)
        {
            CellUtils.SetEmptyBackgroundColor(_cell, p);
            CellUtils.SetTextColor(_cell, p.Sheet, p.Col, p.Row, Color.Black);
            _cell.SetCellDateStyle(p.Col, p.Row, p.Sheet, 0);
            _cell.SetCellNumType(p.Col, p.Row, p.Sheet, 0);
        }

        /// <summary>
        /// Replaces every formula of the visible sheet by its value (each cell keeps the text it shows).
        /// </summary>
        public void ClearCellFormula()
        {
            int sheet = _cell.GetCurSheet();
            var area = new CellArea { Sheet = sheet, StartCol = 1, StartRow = 1, EndCol = _cell.GetCols(sheet) - 1, EndRow = _cell.GetRows(sheet) - 1 };
            Edit(() =>
            {
                foreach (var p in CellUtils.GetCellPositions(_cell, area))
                {
                    _cell.SetCellString(p.Col, p.Row, p.Sheet, _cell.GetCellString(p.Col, p.Row, p.Sheet));
                }
            });
        }

        public void ClearCellImage()
        {
            Edit(() =>
            {
                foreach (var p in GetSelectedPositions())
                {
                    CellUtils.DeleteImage(_cell, p);
                }
            });
        }

        public void ClearCellText()
        {
            Edit(() =>
            {
                foreach (var p in GetSelectedPositions())
                {
                    _cell.SetCellString(p.Col, p.Row, p.Sheet, "");
                }
            });
        }

        /// <summary>方形 mark on the selected cells.</summary>
        public void CellAddFx()
        {
            Edit(() => GetSelectedPositions().ForEach(p => CellUtils.SetCellFangImage(_cell, p)));
        }

        /// <summary>三角形 mark on the selected cells.</summary>
        public void CellAddSjx()
        {
            Edit(() => GetSelectedPositions().ForEach(p => CellUtils.SetCellShangJiaoImage(_cell, p)));
        }

        /// <summary>圆形 mark on the selected cells.</summary>
        public void CellAddYx()
        {
            Edit(() => GetSelectedPositions().ForEach(p => CellUtils.SetCellYuanImage(_cell, p)));
        }

        /// <summary>Puts the picture on the clipboard (a screen cut) into the current cell.</summary>
        public void AddImageFromCutScreen()
        {
            var image = Clipboard.GetImage();
            if (image == null)
            {
                throw new BizException("剪贴板中没有截图，请先截图");
            }
            string path = Path.Combine(ComputerUtils.GetTemplatePath(), $"{Guid.NewGuid()}.png");
            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            AddImage(path);
        }

        public void AddImageFromFile()
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "图片文件(*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    AddImage(dialog.FileName);
                }
            }
        }

        private void AddImage(string path)
        {
            var position = CellUtils.GetCurrentPosition(_cell);
            Edit(() =>
            {
                int imageId = _cell.AddImage(path);
                if (imageId < 0)
                {
                    throw new BizException("图片无法插入");
                }
                _cell.SetCellImage(position.Col, position.Row, position.Sheet, imageId, 2, 2, 2);
            });
        }

        #endregion
    }
}
