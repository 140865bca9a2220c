using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AxCELL50LibU;
using BraroRia.GongLus;
using BraroRia.Links;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// Base of the setting windows CenterForm keeps open beside the sheets: SetCell points the window
    /// at the sheet of the selected tab (null when there is none, or it is read-only), and the window
    /// shows what that sheet keeps. Settings are read from and written to the sheet itself (cell
    /// variables, link formulas, notes), so a saved sheet carries them.
    /// </summary>
    public abstract class CellSettingFormBase : Form
    {
        private readonly TableLayoutPanel _table;
        private readonly FlowLayoutPanel _buttons;

        protected AxCell Cell { get; private set; }

        protected CellSettingFormBase(string title, int width, int height)
        {
            Text = title;
            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(width, height);

            _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, AutoSize = true, Padding = new Padding(4) };
            _table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
            Controls.Add(_table);
            Controls.Add(_buttons);
        }

        public void SetCell(AxCell cell)
        {
            Cell = cell;
            _table.Enabled = cell != null;
            _buttons.Enabled = cell != null;
            if (cell != null)
            {
                LoadSetting();
            }
        }

        /// <summary>Shows what the current sheet keeps.</summary>
        protected abstract void LoadSetting();

        protected T AddRow<T>(string label, T control) where T : Control
        {
            _table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            _table.Controls.Add(control);
            return control;
        }

        /// <summary>A control below the rows, filling the rest of the window.</summary>
        protected T AddFill<T>(T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            control.BringToFront();
            return control;
        }

        /// <summary>
        /// A button that runs action on the current sheet: a BizException is shown to the user, and
        /// the sheet is marked modified after a run, so the next save stores the change.
        /// </summary>
        protected Button AddButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) =>
            {
                if (Cell == null)
                {
                    return;
                }
                try
                {
                    action();
                    CellUtils.SetModified(Cell, true);
                }
                catch (BizException ex)
                {
                    MessageBox.Show(this, ex.Message, "提示");
                }
            };
            _buttons.Controls.Add(button);
            return button;
        }

        protected static double ParseDouble(TextBox textBox, string name)
        {
            return ToDouble(textBox.Text, name);
        }

        protected static double ToDouble(string text, string name)
        {
            if (!double.TryParse(text?.Trim(), out double value))
            {
                throw new BizException($"请填写正确的{name}");
            }
            return value;
        }

        /// <summary>Sets a number typed in a grid cell; an empty cell leaves it as it is.</summary>
        protected static void SetNumber(string text, string name, Action<double> set)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                set(ToDouble(text, name));
            }
        }

        protected static string FormatParts(Dictionary<string, string> parts)
        {
            var items = new List<string>();
            foreach (var part in parts ?? new Dictionary<string, string>())
            {
                items.Add(part.Key + "=" + part.Value);
            }
            return string.Join(";", items);
        }

        /// <summary>"名称=单位;名称=单位" to a dictionary (a name without unit gets an empty unit; "=单位", without name, is the shared unit).</summary>
        protected static Dictionary<string, string> ParseParts(string text)
        {
            var parts = new Dictionary<string, string>();
            foreach (var item in text.Split(';'))
            {
                var pair = item.Split('=');
                if (pair[0].Trim().Length > 0 || pair.Length > 1)
                {
                    parts[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : "";
                }
            }
            return parts;
        }

        /// <summary>"容量编号:点数设置" for each capacity, e.g. "1:2倍(≥3); 2:5点".</summary>
        protected static string FormatAmountSettings(Dictionary<string, AmountSetting> settings)
        {
            var items = new List<string>();
            foreach (var setting in settings ?? new Dictionary<string, AmountSetting>())
            {
                var s = setting.Value;
                string text;
                switch (s?.Type)
                {
                    case AmountSettingType.Multiple: text = $"{s.Multiple}倍(≥{s.MinAmount})"; break;
                    case AmountSettingType.Amount: text = $"{s.Amount}点"; break;
                    case AmountSettingType.Between: text = $"间隔{s.Amount}"; break;
                    case AmountSettingType.Tally: text = "按容量抽样"; break;
                    default: text = "未设置"; break;
                }
                items.Add(setting.Key + ":" + text);
            }
            return string.Join("; ", items);
        }

        /// <summary>
        /// Edits the points setting of one capacity of the selected project in the points dialog.
        /// </summary>
        protected void EditAmountSetting(Dictionary<string, AmountSetting> settings, string capacityNumber, Action refresh)
        {
            if (settings == null)
            {
                throw new BizException("请先选择一个项目");
            }
            capacityNumber = capacityNumber?.Trim();
            if (string.IsNullOrEmpty(capacityNumber))
            {
                throw new BizException("请输入容量编号");
            }
            settings.TryGetValue(capacityNumber, out AmountSetting setting);
            using (var dialog = new GongLuPageCheckNumberEditDialog(setting))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    settings[capacityNumber] = dialog.AmountSetting;
                    refresh();
                }
            }
        }

        /// <summary>"col,row,sheet", the form link variables use (LinkUtils).</summary>
        protected static string FormatPosition(CellPosition position)
        {
            return position == null ? "" : $"{position.Col},{position.Row},{position.Sheet}";
        }

        protected static CellPosition ParsePosition(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return LinkUtils.GetLinkPositionFromVarName(text) ?? throw new BizException($"位置“{text}”应为 列,行,页");
        }

        /// <summary>"startCol,startRow,endCol,endRow,sheet".</summary>
        protected static string FormatArea(CellArea area)
        {
            return area == null ? "" : $"{area.StartCol},{area.StartRow},{area.EndCol},{area.EndRow},{area.Sheet}";
        }

        protected static CellArea ParseArea(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var parts = text.Split(',');
            var numbers = new int[5];
            if (parts.Length != 5 || !Array.TrueForAll(parts, p => int.TryParse(p.Trim(), out _)))
            {
                throw new BizException($"区域“{text}”应为 起始列,起始行,结束列,结束行,页");
            }
            for (int i = 0; i < 5; i++)
            {
                numbers[i] = int.Parse(parts[i].Trim());
            }
            return new CellArea { StartCol = numbers[0], StartRow = numbers[1], EndCol = numbers[2], EndRow = numbers[3], Sheet = numbers[4] };
        }

        protected CellPosition GetCurrentPosition()
        {
            return CellUtils.GetCurrentPosition(Cell);
        }

        /// <summary>
        /// The formulas kept on the link of one cell (an empty list when it has none).
        /// </summary>
        protected List<string> GetFormulas(CellPosition position)
        {
            return LinkUtils.GetCellLinkModel(Cell, position)?.Formula ?? new List<string>();
        }

        /// <summary>
        /// Replaces the formulas on the link of one cell; the link keeps its code and name. A link
        /// left with neither code nor formula is removed.
        /// </summary>
        protected void SetFormulas(CellPosition position, List<string> formulas)
        {
            var link = LinkUtils.GetCellLinkModel(Cell, position) ?? new LinkModel(position.Col, position.Row, position.Sheet, null, null);
            link.Formula = formulas;
            if (string.IsNullOrEmpty(link.Note) && formulas.Count == 0)
            {
                LinkUtils.DeleteCellLinkModel(Cell, position);
            }
            else
            {
                LinkUtils.SetLinkModel(Cell, position, link);
            }
        }
    }
}
