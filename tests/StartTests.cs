using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BraroRia.Commands.Collects;
using BraroRia.Commands.Common;
using BraroRia.Commands.GongLus;
using BraroRia.Commands.Jians;
using BraroRia.Commands.Links;
using BraroRia.Commands.Others;
using BraroRia.Commands.Yuans;
using GarroRa;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Master;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.InfoChangedCells;
using GarroRa.Commands.Links;
using GarroRa.Commands.Mains;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.PageUrls;
using GarroRa.Commands.SystemTables;
using GarroRa.Forms;
using GarroRa.Utils;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.WinForm.Dialogs;
using NYAppCommon.Commands.CenterForms.Cells;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start's composition (what Program.Main runs, without showing the window) against the API stand-in.
    /// </summary>
    [Collection("GarroRa local data")]
    public class StartTests : StartTestsBase
    {
        // The command reached a handler: it may refuse the blank input, but the bus knows where it goes.
        static void Reaches(Bus bus, Command command)
        {
            try { bus.Send(command); }
            catch (InvalidOperationException e) when (e.Message == "No handler registered for command " + command.GetType().FullName) { throw; }
            catch (Exception) { }
        }

        [Fact]
        public void TheSessionIsOnTrialAndEveryHandlerClassIsRegistered()
        {
            var session = Program.SignIn(_url, 1);
            Assert.True(session.OnTrial);
            Assert.True(session.TrialTimes > 0);

            var bus = Program.Compose(session, _url, _url, new LogFactory(Path.Combine(Path.GetTempPath(), "StartTests.log")), out var mainForm);
            Assert.True(ClientLoginType.IsManager);

            // 001
            var links = bus.SendAndGetResult(new GetLinksCommand(), m => m.ReturnLinks);
            Assert.Equal(12, links.Count);
            // UnitProjectForm reads the link contents by the codes of the link tree without checking
            Assert.All(links, l => Assert.True(session.UnitProjects[0].LinkSettings.ContainsKey(l.Id), l.Id));
            Assert.Single(bus.SendAndGetResult(new GetBaoYanTablesCommand(), m => m.ReturnTables));
            Assert.DoesNotContain(bus.SendAndGetResult(new GetProjectsWithJoinedCommand(), m => m.ReturnProjects).JoinedProjects, m => m.Id == 1);
            Assert.StartsWith(_url, bus.SendAndGetResult(new GetCenterPageCommand(), m => m.ReturnUrl));
            Assert.NotNull(bus.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting));
            bus.Send(new AppendSearchKeywordCommand { Keywords = "土方" });
            Assert.Equal("土方", bus.SendAndGetResult(new GetSearchKeywordsCommand(), m => m.ReturnKeywordList).First());
            Assert.Empty(bus.SendAndGetResult(new GetUnSyncFilesCommand(), m => m.ReturnUnSyncFiles));
            Assert.Null(bus.SendAndGetResult(new GarroRa.Commands.InfoCells.GetFileDataCommand { FileId = 404 }, m => m.ReturnFileData));
            Assert.Null(bus.SendAndGetResult(new GarroRa.Commands.MbCells.GetCellCommand { CellInfoId = 404 }, m => m.ReturnCellData));
            Assert.Null(bus.SendAndGetResult(new GarroRa.Commands.MbCellCache.SelfMbCells.GetCellCommand { CellFileId = 404 }, m => m.ReturnCellData));
            Assert.Null(bus.SendAndGetResult(new GarroRa.Commands.MbCellCache.BaoYanDanMbCells.GetBaoYanDanMbCellCommand { CellFileId = 404 }, m => m.ReturnCellData));

            // 003, on a blank sheet
            var cell = CellUtils.GetCell();
            Reaches(bus, new FillSerialNumberCommand { Cell = cell });
            Reaches(bus, new XiangCollectCommand { Cell = cell });
            Reaches(bus, new HandleBaoGaoDangCommand { Cell = cell });
            Reaches(bus, new JianV4CellChangeCommand { Cell = cell });
            Reaches(bus, new JianTFCellChangeCommand { Cell = cell });
            Reaches(bus, new ClearAllLinkToCellCommand { Cell = cell });
            Reaches(bus, new CapationUpdateCommand { Cell = cell });
            Reaches(bus, new ClearYuanCheckSituationCommand { Cell = cell });

            // the forms
            Assert.Null(bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell));
            Reaches(bus, new GarroRa.Commands.Mbs.GetMbIdsCommand());
            Reaches(bus, new GarroRa.Commands.TablePackage.GetCurrentTablePackageCommand());
            Reaches(bus, new GarroRa.Commands.UnitProjects.GetCurrentViewModeCommand());
            Reaches(bus, new GarroRa.Commands.GuiFans.LoadDataCommand());
            bus.Send(new ShowNotifyCommand("已保存"));
            mainForm.Dispose();
        }

        [Fact]
        public void TheStartAppliesTheSavedPassRateDecimals()
        {
            var session = Program.SignIn(_url, 1);
            var logFactory = new LogFactory(Path.Combine(Path.GetTempPath(), "StartTests.log"));
            var first = Program.Compose(session, _url, _url, logFactory, out _);
            first.Send(new SaveSettingsCommand { DecimalPoint = 2 });
            // the next start, with the pass-rate format a new process has
            first.Send(new InitialDecimalPoint());
            var bus = Program.Compose(session, _url, _url, logFactory, out _);
            try
            {
                var cell = BraroRiaTests.JianCell("45");
                bus.Send(new JianV4CellChangeCommand { Cell = cell, ChangePosition = new NY.Cell.Models.CellPosition { Col = 2, Row = 1 }, BuildRandom = true, GetPassPercentFunc = () => 80 });
                Assert.Equal("80.00%", cell.GetCellString(6, 3, 0));
            }
            finally
            {
                bus.Send(new InitialDecimalPoint());
            }
        }

        [Fact]
        public void ABizExceptionOfAClickHandler_IsShownAsTips_AndTheProgramRunsOn()
        {
            MainForm mainForm = null;
            Exception ended = null;
            var ui = new Thread(() =>
            {
                var bus = Program.Compose(Program.SignIn(_url, 1), _url, _url, new LogFactory(Path.Combine(Path.GetTempPath(), "StartTests.log")), out mainForm);
                var menuItem = typeof(UnitProjectForm).GetField("PackageSetPlannedCompletionDateMenuItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // 计划完成日期 with no 工序 selected; Mono hands what a Load or click handler throws to Application.ThreadException
                mainForm.Load += (s, e) => ((ToolStripItem)menuItem.GetValue(mainForm.Controls.Find("UnitProjectForm", true).Single())).PerformClick();
                try { Program.Run(bus, mainForm); }
                catch (Exception e) { ended = e; }
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            Form box = null;
            for (var deadline = DateTime.Now.AddSeconds(30); box == null && ui.IsAlive && DateTime.Now < deadline; Thread.Sleep(100))
            {
                box = mainForm?.IsHandleCreated == true ? (Form)mainForm.Invoke((Func<Form>)(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "提示"))) : null;
            }
            try
            {
                Assert.Null(ended);
                Assert.Equal("请选择工序", box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                mainForm.Invoke((MethodInvoker)box.Close);
                Assert.True(ui.IsAlive);
            }
            finally
            {
                // a failed test leaves no window behind to block the next test's UI thread
                if (ui.IsAlive) mainForm.Invoke((MethodInvoker)(() => Application.OpenForms.Cast<Form>().Reverse().ToList().ForEach(f => f.Close())));
                ui.Join();
            }
        }

        [Fact]
        public void TheMenusFastAddTable_AtTheTrialLimit_ShowsTheTrialMessage_AndAddsNoTable()
        {
            MainForm mainForm = null;
            Bus bus = null;
            var shown = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                bus = Program.Compose(Program.SignIn(_url, 1), _url, _url, new LogFactory(Path.Combine(Path.GetTempPath(), "StartTests.log")), out mainForm);
                // the trial's 5 tables in the first unit project, 1#住宅楼
                for (var i = 1; i <= 5; i++)
                {
                    var slot = bus.SendAndGetResult(new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = 1 }, m => m.ReturnResult);
                    QCloudUtils.Put(slot.PutUrl, slot.Authorization, new byte[1]);
                    bus.Send(new AddInfoCommand { UnitProjectId = 11, OfficialMb = true, MbId = 105, Title = i.ToString("D3"), SortNo = i, SerialNumber = i, TableCellFilePath = slot.FilePath });
                }
                mainForm.Shown += (s, e) => shown.Set();
                // not Program.Run: its ThreadException handler would outlive this test and send to this bus
                Application.Run(mainForm);
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            int Tables() => bus.SendAndGetResult(new GetInfosCommand { UnitProjectId = 11 }, m => m.ReturnInfos).Count;
            try
            {
                // shown: the templates loaded and the unit project opened; then the template 施工现场质量管理检查记录 selected in the templates' tree
                Assert.True(shown.WaitOne(60000), "the main window did not show");
                mainForm.Invoke((MethodInvoker)(() => bus.Send(new ShowMbNodeByIdCommand { NodeId = 105, IsSel = true })));
                // 单位工程 → 快速添加表格 clicked; the message it shows is modal
                var fastAddTable = mainForm.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "单位工程").DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == "快速添加表格");
                mainForm.BeginInvoke((MethodInvoker)fastAddTable.PerformClick);
                MessageDialog box = null;
                for (var deadline = DateTime.Now.AddSeconds(20); box == null && DateTime.Now < deadline; Thread.Sleep(200))
                {
                    box = (MessageDialog)mainForm.Invoke((Func<MessageDialog>)(() => Application.OpenForms.OfType<MessageDialog>().FirstOrDefault()));
                }
                Assert.Equal(5, Tables());
                Assert.Equal("试用期间只能新建5张表格！", box?.Controls.OfType<Label>().Single().Text);
                mainForm.Invoke((MethodInvoker)box.Close);
            }
            finally
            {
                if (ui.IsAlive) mainForm.Invoke((MethodInvoker)(() => Application.OpenForms.Cast<Form>().Reverse().ToList().ForEach(f => f.Close())));
                ui.Join();
            }
        }
    }

    /// <summary>
    /// A copy of the demo data served by the API stand-in, and the local data in a folder of the test's own.
    /// </summary>
    public abstract class StartTestsBase : IDisposable
    {
        protected readonly string _dir;
        protected readonly ApiServer.Server _server;
        protected readonly string _url;

        protected StartTestsBase()
        {
            _dir = Path.Combine(Path.GetTempPath(), GetType().Name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            var dataFile = Path.Combine(_dir, "data.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo-data.json"), dataFile);
            _server = new ApiServer.Server(dataFile);
            _url = _server.Start(0);
            PathUtils.RootPath = Path.Combine(_dir, "local");
        }

        public void Dispose()
        {
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
