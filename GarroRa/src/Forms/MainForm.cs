/*
 * Builds the main window from a menu and a tool strip, whose items only send commands or publish
 * events, and from split panels. When the window loads, the template, package, unit project,
 * center and node info forms are embedded in those panels. The window also handles commands sent
 * to it through the bus: status-bar notices, web pop-ups, error prompts, tab switching and
 * parameter design windows. After it is shown, a thread-pool timer reports to the server every
 * minute and turns the returned instructions into notices. On closing it asks about unsynced
 * files, stops the timer and logs out.
 */
using BraroRia.Formulas;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.InfoChangedCells;
using GarroRa.Commands.Mains;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NYAppCommon.Commands.CenterForms.Cells;
using NYAppCommon.Commands.CenterForms.CellSettings;
using NYAppCommon.Forms.CellSetting;
using NYAppCommon.Forms.Centers;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 主窗体：左侧为模板、表格包和资料，中间为工作表。<br />
    /// </summary>
    internal class MainForm : Form,
        ICommandHandler<ShowHasTableCommand>,
        ICommandHandler<ShowNotifyCommand>,
        ICommandHandler<ShowPopUpWindowsCommand>,
        ICommandHandler<TipsExceptionCommand>,
        ICommandHandler<Commands.Mains.ShowProjectSettingFormCommand>,
        ICommandHandler<ShowGongLuBaoGaoDangParameterDesignFormCommand>,
        ICommandHandler<ShowGongLuPingDingBiaoParameterDesignFormCommand>,
        ICommandHandler<CloseParameterDesignFormCommand>
    {
        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;
        private readonly ILog _log;
        private readonly SplitContainer _mainSplit = new SplitContainer { Dock = DockStyle.Fill };
        private readonly SplitContainer _leftSplit = new SplitContainer { Dock = DockStyle.Fill };
        private readonly SplitContainer _centerSplit = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2 };
        private readonly TabControl _leftTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel _notifyLabel = new ToolStripStatusLabel();
        /// <summary>
        /// Runs on the UI thread and clears the status notice once it expires.
        /// </summary>
        private readonly System.Windows.Forms.Timer _notifyTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Runs on the thread pool, so Report must marshal UI work back with Invoke.
        /// </summary>
        private readonly System.Threading.Timer _reportTimer;
        /// <summary>
        /// Sent with each report and raised by one for every instruction returned. Example:
        /// starting at 0, a report that returns 3 instructions leaves 3 for the next report.
        /// </summary>
        private long _clientRequestIndex;
        /// <summary>
        /// At most one parameter design window is tracked, and showing another disposes the
        /// previous one.
        /// </summary>
        private Form _parameterDesignForm;

        public MainForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, string projectName,
            Form mbForm, Form tablePackageForm, Form unitProjectForm, Form centerForm, Form nodeInfoForm)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _log = logFactory.Create<MainForm>();

            Text = "云上资料编制软件 - " + projectName;
            Size = new Size(1280, 800);
            StartPosition = FormStartPosition.CenterScreen;

            var tool = new ToolStrip();
            // Refresh and search both carry the current left-tab mode.
            tool.Items.Add("刷新", null, (s, e) => _eventPublisher.Publish(new RefreshDataEvent { DateTime = DateTime.Now, Mode = IsMbMode ? RefreshDataEvent.ViewMode.Mb : RefreshDataEvent.ViewMode.Package }));
            tool.Items.Add("搜索", null, (s, e) => _eventPublisher.Publish(new OpenSearchFormEvent { DateTime = DateTime.Now, Mode = IsMbMode ? OpenSearchFormEvent.ViewMode.Mb : OpenSearchFormEvent.ViewMode.Package }));
            // 菜单：每项只发送其命令，由工作表和单位工程窗体处理
            var menu = new MenuStrip();
            menu.Items.Add(Menu("编辑", Item("撤销", () => new UnDoCommand()), Item("重做", () => new ReDoCommand()),
                Item("剪切", () => new CutCommand()), Item("复制", () => new CopyCommand()), Item("粘贴", () => new PasteCommand()),
                Item("选择性粘贴", () => new PasteWhatCommand()), Item("全选", () => new SelectAllCommand()), Item("删除文字", () => new DeleteTextCommand()),
                Item("清除格式", () => new ClearFormatCommand()), Item("清除所有", () => new ClearAllCommand()), Item("清除关联Excel", () => new DeleteExcelFormulaCommand())));
            menu.Items.Add(Menu("插入", Item("从文件插入图片", () => new InsertImageFromFileCommand()), Item("从截屏插入图片", () => new InsertImageFromCutScreenCommand()),
                Menu("插入默认图片", Item("三角形", () => new InsertDefaultImageCommand { Image = InsertDefaultImageCommand.ImageType.Sjx }),
                    Item("圆形", () => new InsertDefaultImageCommand { Image = InsertDefaultImageCommand.ImageType.Yx }),
                    Item("方形", () => new InsertDefaultImageCommand { Image = InsertDefaultImageCommand.ImageType.Fx })),
                Item("删除图片", () => new DeleteImageCommand()), Item("插入特殊字符", () => new ShowInsertSpecialCharCommand()),
                Item("设置复选框", () => new SetCheckBoxCommand()), Item("清除复选框", () => new RemoveCheckboxCommand())));
            menu.Items.Add(Menu("单元格", Item("单元格属性设置", () => new EditCellPropertyCommand()), Item("编辑单元格备注", () => new EditCellRemarkCommand()),
                Item("锁定/取消锁定", () => new SetLockOrUnlockCommand()), Item("添加日期链接", () => new AddDateLinkCommand()),
                Item("范围取消链接", () => new ClearSelectCellsLinkCommand()), Item("更新当前单元格标识名", () => new UpdateCurrentCellTagNameCommand()),
                Item("变量管理", () => new ShowCellVarManageCommand())));
            menu.Items.Add(Menu("填充与设置", Item("随机生成", () =>
                {
                    // Settings are fetched on every click, so the latest random settings are used.
                    var s = GetSettings();
                    return new BuildRandomCommand(RandomFillingRangeType.All, s.RandomDecimalDigits, s.RandomLess2DecimalDigits, s.RandomPassPercentStart, s.RandomPassPercentEnd,
                        s.PassRateDecimalDigits, s.JianCheckRecordFormat, s.JianTFCheckRecordFormat, s.TFPrimaryProjectRandomQualifiedPercentStart, s.TFPrimaryProjectRandomQualifiedPercentEnd,
                        s.TFCommonProjectRandomQualifiedPercentStart, s.TFCommonProjectRandomQualifiedPercentEnd, UnitProjectForm.GetRandomFailNumberIcon(s.FailNumberIcon), s.NoPassMultiple,
                        s.JianCheckRecordAllCapacityFormat, s.JianCheckResultFormat);
                }), Item("生成试验数据", () => new BuildTestCommand()),
                Item("随机设置", () => new ShowRandomSettngCommand()), Item("高级随机设置", () => new ShowMultipleRandomSettingCommand()),
                Item("合格率设置", () => new ShowHglSettingCommand()), Item("检验批设置", () => new ShowJianSettingCommand()),
                Item("结构实验室检验批设置", () => new ShowJianTFSettingCommand()), Item("报告单设置", () => new ShowBaoGaoDangSettingCommand()),
                Item("评定表设置", () => new ShowPingDingBiaoSettingCommand())));
            menu.Items.Add(Menu("文件", Item("导入Excel", () => new ShowImportExcelCommand()), Item("导入表格文件", () =>
                {
                    // Cancelling the file dialog returns null, and Item then sends nothing.
                    using (var dialog = new OpenFileDialog { Filter = "表格文件|*.cll|所有文件|*.*" })
                        return dialog.ShowDialog(this) == DialogResult.OK ? new ImportCellFileCommand { FilePath = dialog.FileName } : null;
                }),
                Item("导出PDF", () => new ShowExportPdfCommand { SigleColor = GetSettings().SigleColorPrint, QrCodeContent = GetQrCodeContent(false) }),
                Item("导出Excel", () => new ShowExportExcelCommand()),
                Item("导出当前页PDF", () => new ShowExportCurrentTabPdfCommand { SigleColor = GetSettings().SigleColorPrint }),
                Item("导出当前页Excel", () => new ShowExportCurrentTabExcelCommand()),
                Item("打印", () => new NYAppCommon.Commands.CenterForms.Cells.PrintCommand()),
                Item("打印预览", () => new PrintViewCommand { SigleColorPrint = GetSettings().SigleColorPrint, QrCodeContent = GetQrCodeContent(true) }),
                Item("打印设置", () => new PrintPageSetupCommand())));
            menu.Items.Add(Menu("单位工程", Item("关闭单位工程", () => new CloseUnitProjectCommand()), Item("单位工程信息", () => new ShowUnitProjectInfoEditCommand()),
                Item("快速添加表格", () => new FastAddTableCommand()), Item("快速新增包", () => new FastAddPackageCommand()),
                Item("生成报验单", () => new ShowBuildBaoYanCommand()), Item("生成原始记录", () => new ShowBuildYuanShiCommand()),
                Item("打印表格", () => new Commands.UnitProjects.PrintCommand()), Item("导出组卷", () => new ExportCommand()),
                Item("导出汇总", () => new ExportSummaryCommand()), Item("重新加载", () => new ReloadDataCommand())));
            MainMenuStrip = menu;
            var status = new StatusStrip();
            status.Items.Add(_notifyLabel);
            // Works as a one-shot timer: it stops itself before clearing the text.
            _notifyTimer.Tick += (s, e) => { _notifyTimer.Stop(); _notifyLabel.Text = ""; };

            _leftSplit.Panel1.Controls.Add(_leftTabs);
            // 资料树随左侧所选的模板或表格包切换显示方式
            _leftTabs.SelectedIndexChanged += (s, e) => _commandSender.Send(new TurnViewModeCommand
            {
                Mode = IsMbMode ? TurnViewModeCommand.ViewMode.Mb : TurnViewModeCommand.ViewMode.Package
            });
            _mainSplit.Panel1.Controls.Add(_leftSplit);
            _mainSplit.Panel2.Controls.Add(_centerSplit);
            // The Fill split is added first because docking lays out from the last added control
            // back. The status strip takes the bottom, the menu takes the top, the tool strip sits
            // under the menu, and the split fills the rest.
            Controls.Add(_mainSplit);
            Controls.Add(tool);
            Controls.Add(menu);
            Controls.Add(status);

            // 各窗体在主窗体载入时才嵌入，它们的 Load、Shown 在主窗体句柄建好之后发生
            Load += (s, e) =>
            {
                AddTab("模板", mbForm);
                AddTab("表格包", tablePackageForm);
                Host(_leftSplit.Panel2, unitProjectForm);
                Host(_centerSplit.Panel1, centerForm);
                Host(_centerSplit.Panel2, nodeInfoForm);
            };

            // 显示后定时向服务端报到，取回给客户端的指令
            _reportTimer = new System.Threading.Timer(_ => Report());
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Example: a client width of 1264 gives a 632-pixel left half, 316 pixels of it for
            // the tabs, and a 240-pixel node info panel that FixedPanel keeps when the window is
            // resized.
            _mainSplit.SplitterDistance = ClientSize.Width / 2;
            _leftSplit.SplitterDistance = _mainSplit.SplitterDistance / 2;
            _centerSplit.SplitterDistance = _centerSplit.Width - 240;
            // The first report comes after one second, then one every 60 seconds.
            _reportTimer.Change(1000, 60000);
        }

        /// <summary>
        /// Index 0, or -1 when there are no tabs, counts as template mode. If only one tab was
        /// added, that tab counts as template mode whatever form it holds.
        /// </summary>
        private bool IsMbMode => _leftTabs.SelectedIndex <= 0;

        private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
        {
            var menu = new ToolStripMenuItem(text);
            menu.DropDownItems.AddRange(items);
            return menu;
        }

        /// <summary>
        /// 菜单项：点击时发送命令（为 null 则不发送），命令的类型记在 Tag 中。<br />
        /// </summary>
        private ToolStripMenuItem Item<T>(string text, Func<T> command) where T : Command
        {
            var item = new ToolStripMenuItem(text) { Tag = typeof(T) };
            item.Click += (s, e) =>
            {
                // The command is built at click time, so each click sends a new instance that
                // reflects the current state.
                var c = command();
                if (c != null) _commandSender.Send(c);
            };
            return item;
        }

        private GetSettingsCommand.Setting GetSettings() => _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);

        private string GetQrCodeContent(bool isPrintModal) => _commandSender.SendAndGetResult(new GetQrCodeContentCommand { IsPrintModal = isPrintModal }, m => m.ReturnContent);

        private void AddTab(string title, Form form)
        {
            // A null form adds no tab, which moves the package tab to index 0.
            if (form == null) return;
            var page = new TabPage(title);
            _leftTabs.TabPages.Add(page);
            Host(page, form);
        }

        private static void Host(Control parent, Form form)
        {
            if (form == null) return;
            // A form must stop being top level before it can be added as a child control. It is
            // then shown without a border, filling its parent.
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            parent.Controls.Add(form);
            form.Show();
        }

        private void Report()
        {
            try
            {
                var command = new ReportCommand { ClientRequestIndex = _clientRequestIndex };
                _commandSender.Send(command);
                // A report with no instructions leaves the index unchanged.
                if (command.ReturnCommandInfos == null) return;
                foreach (var info in command.ReturnCommandInfos)
                {
                    _clientRequestIndex++;
                    // Invoke blocks the timer thread until the UI thread has shown the notice. The
                    // notice shows the parameter when there is one, otherwise the code.
                    this.Invoke(() => _commandSender.Send(new ShowNotifyCommand(info.CommandParameter ?? info.CommandCode)));
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, since an exception escaping a thread-pool
                // timer callback ends the process.
                _log.Error("report", e);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            var unSyncFiles = _commandSender.SendAndGetResult<System.Collections.Generic.List<string>, GetUnSyncFilesCommand>(new GetUnSyncFilesCommand(), m => m.ReturnUnSyncFiles);
            // Only a non-empty list asks the user. Any answer but Yes cancels closing before the
            // timer or the session is touched.
            if (unSyncFiles?.Count > 0 && MessageBox.Show(this, $"还有{unSyncFiles.Count}个表格未同步到服务器，确定要退出吗？", "退出",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            // Disposing the timer stops further reports before logging out.
            _reportTimer.Dispose();
            try
            {
                // A failed logout is only logged, so the window still closes.
                _commandSender.Send(new LogoutCommand());
            }
            catch (Exception ex)
            {
                _log.Error("logout", ex);
            }
            base.OnFormClosing(e);
        }

        public void Handle(ShowHasTableCommand command)
        {
            // Template mode, or fewer than two tabs, selects the first tab. Setting a different
            // index raises SelectedIndexChanged, which sends TurnViewModeCommand.
            _leftTabs.SelectedIndex = command.IsMbMode || _leftTabs.TabCount < 2 ? 0 : 1;
            // Makes sure the lower-left panel holding the unit project form is visible.
            _leftSplit.Panel2Collapsed = false;
        }

        public void Handle(ShowNotifyCommand command)
        {
            _notifyLabel.Text = command.Content;
            _notifyTimer.Stop();
            // The duration is in seconds, defaults to 5 and is at least 1. Null gives 5000 ms, and
            // 0 or a negative value gives 1000 ms. Each new notice restarts the countdown.
            _notifyTimer.Interval = Math.Max(1, command.DurationSecond ?? 5) * 1000;
            _notifyTimer.Start();
        }

        public void Handle(ShowPopUpWindowsCommand command)
        {
            var form = new PageForm
            {
                Text = command.Title,
                TopMost = command.TopMost,
                FormBorderStyle = command.Resizeable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog,
                StartPosition = command.Position.HasValue ? FormStartPosition.Manual : FormStartPosition.CenterParent
            };
            // Unless both width and height are positive, the page form keeps its own size.
            if (command.Width > 0 && command.Height > 0) form.Size = new Size(command.Width, command.Height);
            // The Manual start position lets the computed Location take effect. Corners come from
            // the working area of the screen that holds the main window. Example: for a 1920 by
            // 1040 area at the origin, a 400-wide form at TopRight is placed at (1520, 0).
            if (command.Position.HasValue)
            {
                var area = Screen.FromControl(this).WorkingArea;
                switch (command.Position.Value)
                {
                    case ShowPopUpWindowsCommand.PositionType.TopLeft: form.Location = area.Location; break;
                    case ShowPopUpWindowsCommand.PositionType.TopRight: form.Location = new Point(area.Right - form.Width, area.Top); break;
                    case ShowPopUpWindowsCommand.PositionType.BottomLeft: form.Location = new Point(area.Left, area.Bottom - form.Height); break;
                    case ShowPopUpWindowsCommand.PositionType.BottomRight: form.Location = new Point(area.Right - form.Width, area.Bottom - form.Height); break;
                    // Any other position value centers the form in the working area.
                    default: form.Location = new Point(area.Left + (area.Width - form.Width) / 2, area.Top + (area.Height - form.Height) / 2); break;
                }
            }
            form.OpenUrl(command.Url, null);
            // With IsDialog, this call blocks until the pop-up closes. Otherwise the pop-up stays
            // open alongside the main window that owns it.
            if (command.IsDialog) form.ShowDialog(this);
            else form.Show(this);
        }

        public void Handle(TipsExceptionCommand command)
        {
            // A BizException counts as an expected message: it is shown with an information icon
            // and is not logged. Any other exception is logged and shown as an error.
            if (!(command.Exception is BizException)) _log.Error(command.Exception);
            MessageBox.Show(this, command.Exception.Message, "提示", MessageBoxButtons.OK,
                command.Exception is BizException ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        public void Handle(Commands.Mains.ShowProjectSettingFormCommand command)
        {
            // Forwards to the unit projects command of the same name.
            _commandSender.Send(new Commands.UnitProjects.ShowProjectSettingFormCommand());
        }

        public void Handle(ShowGongLuBaoGaoDangParameterDesignFormCommand command)
        {
            // Cell data for the template node is fetched through the delegate when the form calls
            // it, not while the form is built.
            var form = new GongLuBaoGaoDangParameterDesignForm(_commandSender, () => _commandSender.SendAndGetResult(new Commands.Mbs.GetMbNodeCellDataCommand
            {
                MbNodeId = command.Info.MbNodeId,
                OfficialMb = command.Info.OfficialMb
            }, m => m.ReturnCellData), command.FillInfoAction);
            form.SetCell(command.Cell);
            ShowParameterDesignForm(form);
        }

        public void Handle(ShowGongLuPingDingBiaoParameterDesignFormCommand command)
        {
            var form = new GongLuPingDingBiaoParameterDesignForm(_commandSender);
            form.SetCell(command.Cell);
            ShowParameterDesignForm(form);
        }

        public void Handle(CloseParameterDesignFormCommand command)
        {
            // Dispose, not Close: a record opens and closes under the modal progress window, and a form does not close while another is modal
            _parameterDesignForm?.Dispose();
        }

        private void ShowParameterDesignForm(Form form)
        {
            _parameterDesignForm?.Dispose();
            _parameterDesignForm = form;
            // The check keeps a late close of an older form from clearing a newer one.
            form.FormClosed += (s, e) => { if (_parameterDesignForm == form) _parameterDesignForm = null; };
            // Owner keeps the modeless form above the main window.
            form.Owner = this;
            form.Show();
        }
    }
}
