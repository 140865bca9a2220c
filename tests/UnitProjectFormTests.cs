using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AxCELL50LibU;
using BraroRia.Handlers;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Packages;
using GarroRa.Forms;
using GarroRa.Forms.Common;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using Newtonsoft.Json.Linq;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.UserControls;
using NYAppCommon.Commands.CenterForms.Cells;
using NYAppCommon.Forms.Centers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UnitProjectForm (a unit project's records and packages) created and registered as the start does, next to MbForm (the
    /// template tree it takes its nodes from) and CenterForm, with the handlers of 001 and 003 on the bus against the API
    /// replacement. Each job runs through the form's own command handlers or menu items; its dialogs are answered as a
    /// user would.
    /// </summary>
    [Collection("GarroRa local data")]
    public class UnitProjectFormTests : IDisposable
    {
        private const long ProjectId = 1, UnitProjectId = 11, FullUnitProjectId = 12, TablePackageId = 500;
        private const int TrialTimes = 4;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "UnitProjectFormTests_" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server _server;
        private readonly Bus _bus = new Bus();
        // One logger for all tests: the changed-cell queue of every test keeps running (and logging) after it.
        private static readonly ILogFactory _logFactory = new LogFactory(Path.Combine(Path.GetTempPath(), "unitprojectform-tests.log"));
        private readonly Doubles _doubles = new Doubles();
        private readonly Thread _uiThread;
        private readonly List<UnitProjectModel> _unitProjects = new List<UnitProjectModel>
        {
            new UnitProjectModel { Id = UnitProjectId, Name = "1#楼", PureName = "1#楼" },
            new UnitProjectModel { Id = FullUnitProjectId, Name = "2#楼", PureName = "2#楼" }
        };
        private MbForm _mbForm;
        private UnitProjectForm _form;
        private long _firstInfoId;

        public UnitProjectFormTests()
        {
            Directory.CreateDirectory(_dir);
            PathUtils.RootPath = Path.Combine(_dir, "local");
            var dataFile = Path.Combine(_dir, "data.json");
            File.WriteAllText(dataFile, Data(), Encoding.UTF8);
            _server = new ApiServer.Server(dataFile);
            var siteUrl = _server.Start(0);
            var session = _server.Session(ProjectId);
            var token = (string)session["Token"];
            ClientLoginType.ReadOnly = false;
            ClientLoginType.IsManager = true;

            _bus.Register(new ApiHandlers(ProjectId, _bus, _bus, _logFactory, siteUrl, token));
            _bus.Register(new PageUrlHandlers(ProjectId, siteUrl, siteUrl));
            _bus.Register(new AppSettingHandlers(_bus, _bus, _logFactory));
            _bus.Register(new AppDataHandlers());
            _bus.Register(new InfoCellHandlers());
            _bus.Register(new InfoChangedCellHandlers(_bus, _bus, _logFactory, ProjectId));
            _bus.Register(new MbCellHandlers());
            _bus.Register(new SelfMbCellHandlers());
            _bus.Register(new BaoYanDanMbCellHandlers());
            _bus.Register(new SystemTableHandlers(
                new List<SystemTableModel> { new SystemTableModel { Title = "国标原始记录GB50300-2013", CellInfoId = 904 } },
                new List<SystemTableModel> { new SystemTableModel { Title = "检验批报验单", CellInfoId = 903 } }));
            _bus.Register(new LinkHandlers(new List<BraroRia.Models.LinkNodeModel> { new BraroRia.Models.LinkNodeModel { Id = "a100", Name = "工程名称", Type = BraroRia.Models.LinkNodeType.Link } }));
            _bus.Register(new CommonHandlers());
            _bus.Register(new CollectHandlers());
            _bus.Register(new YuanHandlers());
            _bus.Register(new JianV41CommandHanlders(_bus, _logFactory));
            _bus.Register(new OtherHandlers(_bus));
            _bus.Register(_doubles);

            // The records the unit projects hold already: one inspection lot and a folder in 1#楼 (and a package
            // holding the lot), and as many records as the trial allows in 2#楼.
            _firstInfoId = AddInfo(UnitProjectId, "一层", 1);
            _bus.Send(new AddFolderCommand { UnitProjectId = UnitProjectId, OfficialMb = true, MbNodeId = 103, SortNo = 1, Name = "二段" });
            _bus.Send(new AddPackageCommand { UnitProjectId = UnitProjectId, TablePackageId = TablePackageId, Name = "基础工序", SortNo = 1, InfoIds = new List<long> { _firstInfoId } });
            for (var i = 1; i <= TrialTimes; i++)
            {
                AddInfo(FullUnitProjectId, "段" + i, i);
            }

            var created = new ManualResetEvent(false);
            _uiThread = new Thread(() =>
            {
                var centerForm = new CenterForm(false, _bus, _bus, _logFactory, () => new List<BraroRia.Models.LinkNodeModel>(), code => code);
                _bus.Register(centerForm);
                _mbForm = new MbForm(_bus, _bus, _logFactory);
                _bus.Register(_mbForm);
                // The records view sits in the main window beside the templates; it is not shown here.
                var host = new Panel { Visible = false };
                _mbForm.Controls.Add(host);
                _form = new UnitProjectForm(_bus, _bus, _logFactory, ProjectId, "1", _unitProjects[0], LinkContents(), _unitProjects,
                    (string)session["BuyPageUrl"], (bool)session["OnTrial"], (int)session["TrialTimes"], false)
                { TopLevel = false };
                host.Controls.Add(_form);
                var handle = _form.Handle;
                _bus.Register(_form);
                _mbForm.HandleCreated += (s, e) => created.Set();
                Application.Run(_mbForm);
            });
            _uiThread.IsBackground = true;
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.Start();
            Assert.True(created.WaitOne(20000), "MbForm did not open");
            WaitIdle(() => true);
        }

        public void Dispose()
        {
            try { Ui(() => _mbForm.Close()); } catch { }
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void OpeningAUnitProjectListsItsRecordsAndPackages()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Assert.Equal(new[] { "二段", "一层" }, Ui(() => Titles(InfoTree)));

            Ui(() => _bus.Send(new TurnViewModeCommand { Mode = TurnViewModeCommand.ViewMode.Package }));
            Ui(() => _bus.Publish(new ChangePackageNodeEvent { Package = TablePackage() }));
            WaitIdle(() => Ui(() => PackageTree.Nodes.Count) > 0);
            Assert.Equal(new[] { "基础工序", "土方开挖检验批(一层)" }, Ui(() => Titles(PackageTree)));
        }

        [Fact]
        public void SwitchingTheUnitProjectClosesItsOpenRecord()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Ui(() => InfoTree.SetCurrentNode(AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == "一层")));
            WaitIdle(() => Ui(() => _bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell)) != null);

            Open(FullUnitProjectId);
            Assert.Null(Ui(() => _bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell)));
        }

        [Fact]
        public void SetsThePlannedCompletionDateOfAProcess()
        {
            Open(UnitProjectId);
            Ui(() => _bus.Send(new TurnViewModeCommand { Mode = TurnViewModeCommand.ViewMode.Package }));
            Ui(() => _bus.Publish(new ChangePackageNodeEvent { Package = TablePackage() }));
            WaitIdle(() => Ui(() => PackageTree.Nodes.Count) > 0);
            Ui(() => PackageTree.SetCurrentNode(PackageTree.Nodes[0], false));

            Run(() => MenuItem("PackageSetPlannedCompletionDateMenuItem").PerformClick(), Answer<PlannedCompletionDateDialog>(f =>
            {
                var picker = AllControls(f).OfType<DateTimePicker>().Single();
                picker.Value = new DateTime(2026, 12, 31);
                picker.Checked = true;
                Click(f, "确定");
            }));

            var package = _bus.SendAndGetResult(new GetInfoPackagesCommand { UnitProjectId = UnitProjectId }, m => m.ReturnList).Single();
            Assert.Equal(new DateTime(2026, 12, 31), _bus.SendAndGetResult(new GarroRa.Commands.Apis.TablePackages.GetPlannedCompletionDateCommand { InfoPackageId = package.Id }, m => m.ReturnPlannedCompletionDate));
        }

        [Fact]
        public void AddsATableFromATemplateNodeAFolderAndAPackage()
        {
            Open(UnitProjectId);
            SelectTemplate(103);

            Run(() => _bus.Send(new ShowAddTableCommand()), Answer<PartBuilderDialog>(f => { Fill(f, "二层"); Click(f, "确定"); }));
            WaitIdle(() => Ui(() => Titles(InfoTree)).Contains("二层"));
            var added = Infos(UnitProjectId).Single(m => m.Title == "二层");
            Assert.Equal(2, added.SerialNumber);
            Assert.Equal(103, added.MbNodeId);
            Assert.NotNull(Download(added.TableCellFileId));

            Run(() => ToolButton("AddFolderToolButton").PerformClick(), Answer<EditTextDialog>(f => { Fill(f, "三段"); Click(f, "确定"); }));
            Assert.Contains("三段", Ui(() => Titles(InfoTree)));
            Assert.Contains("三段", _bus.SendAndGetResult(new GetFoldersCommand { UnitProjectId = UnitProjectId }, m => m.ReturnFolders).Select(m => m.Name));

            Ui(() => _bus.Send(new TurnViewModeCommand { Mode = TurnViewModeCommand.ViewMode.Package }));
            Ui(() => _bus.Publish(new ChangePackageNodeEvent { Package = TablePackage() }));
            Run(() => _bus.Send(new ShowAddPackageCommand { TablePackage = TablePackage() }),
                Answer<GarroRa.Forms.Common.Package.PartBuilderDialog4Package>(f => { Fill(f, "主体工序"); Click(f, "确定"); }));
            WaitIdle(() => Ui(() => Titles(PackageTree)).Contains("主体工序"));
            var package = _bus.SendAndGetResult(new GetInfoPackagesCommand { UnitProjectId = UnitProjectId }, m => m.ReturnList).Single(m => m.Name == "主体工序");
            Assert.Equal(TablePackageId, package.TablePackageId);
            Assert.Equal("主体工序", Infos(UnitProjectId).Single(m => m.Id == package.Items.Single().InfoId).Title);
        }

        [Fact]
        public void RenamesMovesRenumbersAndDeletesRecords()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Select("一层");

            Run(() => _bus.Send(new ShowCurrentNodePropertyEditCommand()), Answer<EditTextDialog>(f => { Fill(f, "首层"); Click(f, "确定"); }));
            WaitIdle(() => Ui(() => Titles(InfoTree)).Contains("首层"));
            Assert.Equal("首层", Info(_firstInfoId).Title);

            Select("首层");
            Ui(() => Menu("InfoMenu").Show(InfoTree, 0, 0));
            Run(() => ((ToolStripMenuItem)MenuItem("MoveInfoToolMenu")).DropDownItems.Cast<ToolStripItem>().Single(m => m.Text == "二段").PerformClick());
            WaitIdle(() => Ui(() => InfoTree.Nodes.Cast<TreeNode>().Single(m => m.Text == "二段").Nodes.Count) == 1);
            var folderId = _bus.SendAndGetResult(new GetFoldersCommand { UnitProjectId = UnitProjectId }, m => m.ReturnFolders).Single(m => m.Name == "二段").Id;
            Assert.Equal(folderId, Info(_firstInfoId).FolderId);

            Select("首层");
            Run(() => MenuItem("InfoNumberMenuItem").PerformClick(), Answer<EditTextDialog>(f => { Fill(f, "7"); Click(f, "确定"); }));
            WaitIdle(() => Info(_firstInfoId).SerialNumber == 7);

            Select("首层");
            Run(() => MenuItem("DeleteMenu").PerformClick(), AnswerMessageBox());
            WaitIdle(() => !Ui(() => Titles(InfoTree)).Contains("首层"));
            Assert.DoesNotContain(Infos(UnitProjectId), m => m.Id == _firstInfoId);
        }

        [Fact]
        public void TypingACapacityRebuildsTheProjectRows()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Run(() => InfoTree.SetCurrentNode(AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == "一层")));
            var cell = Ui(() => _bus.SendAndGetResult(new NYAppCommon.Commands.CenterForms.Cells.GetCurrentCellCommand(), m => m.ReturnCell));

            Ui(() =>
            {
                cell.StartEdit(2, 1);
                cell.Controls.OfType<TextBox>().Single().Text = "40";
                cell.SaveEdit();
            });

            WaitIdle(() => Ui(() => cell.GetCellString(2, 1, 0)) == "40m");
            Assert.Equal(new[] { "100", "4", "4" }, Enumerable.Range(2, 3).Select(c => Ui(() => cell.GetCellString(c, 3, 0))).ToArray());
        }

        [Fact]
        public void ReplacingTextInTheOpenRecordShowsItInTheEditor()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Run(() => InfoTree.SetCurrentNode(AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == "一层")));

            Run(() => MenuItem("ReplaceTextMenuItem").PerformClick(), Answer<ReplaceTextDialog>(f => { f.FindText = "全"; f.ReplaceText = "全数"; Click(f, "替换"); }));

            var cell = Ui(() => _bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell));
            Assert.Equal("全数", Ui(() => cell.GetCellString(4, 3, 0)));
        }

        [Fact]
        public void BuildsTheReportSheetAndTheOriginalRecordOfARecord()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Select("一层");

            Run(() => _bus.Send(new ShowBuildBaoYanCommand()), Answer<SelectTableForBYDDialog>(f => { Choose(f, "检验批报验单"); Click(f, "生成"); }));
            WaitIdle(() => Info(_firstInfoId).BaoYanCellFileId != null);
            Assert.Equal("测试工程", CellUtils.GetCell(Download(Info(_firstInfoId).BaoYanCellFileId.Value)).GetCellString(2, 2, 0));

            Select("一层");
            Run(() => _bus.Send(new ShowBuildYuanShiCommand()), Answer<SelectOriginalRecordInfoForm>(f => { Choose(f, "国标原始记录GB50300-2013"); Click(f, "确定"); }));
            WaitIdle(() => Info(_firstInfoId).YuanShiCellFileId != null);
            var yuan = CellUtils.GetCell(Download(Info(_firstInfoId).YuanShiCellFileId.Value));
            Assert.Equal("钢筋间距", yuan.GetCellString(2, 2, 0));
        }

        [Fact]
        public void ASubItemSummaryListsTheInspectionLotsOfTheSubItem()
        {
            Open(UnitProjectId);
            // a record clicked before is no longer current once its template is left
            SelectTemplate(103);
            Select("一层");
            SelectTemplate(106);

            Run(() => _bus.Send(new ShowBuildCollectionCommand()));
            WaitIdle(() => Infos(UnitProjectId).Any(m => m.MbNodeId == 106));
            var summary = Infos(UnitProjectId).Single(m => m.MbNodeId == 106);
            Assert.Equal("钢筋安装汇总表", summary.Title);
            var cell = CellUtils.GetCell(Download(summary.TableCellFileId));
            Assert.Equal(new[] { "1", "土方开挖检验批", "10m", "一层" }, Enumerable.Range(1, 4).Select(c => cell.GetCellString(c, 2, 0)).ToArray());
        }

        [Fact]
        public void ExportsASummaryOfTheCheckedRecords()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            var path = Path.Combine(_dir, "台账.xlsx");

            Run(() => _bus.Send(new ExportSummaryCommand()), Answer<ExportSummaryDialog>(f =>
            {
                foreach (var node in AllNodes(AllControls(f).OfType<TreeView>().Single().Nodes).Where(m => m.Text == "一层")) node.Checked = true;
                AnswerSaveFile(path);
                AnswerMessageBox();
                Click(f, "导出");
                f.Close();
            }));

            var ledger = CellUtils.GetCell();
            CellUtils.ImportExcel(ledger, path);
            Assert.Equal(new[] { "1", "一层" }, new[] { ledger.GetCellString(1, 2, 0), ledger.GetCellString(3, 2, 0) });
        }

        [Fact]
        public void SignSettingsKeepTheOrderTheCompaniesAreTicked()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Select("一层");

            Run(() => MenuItem("InfoSignatureSettingMenuItem").PerformClick(), Answer<GarroRa.Forms.Common.Signature.SignSettingDialog>(f =>
            {
                AllControls(f).OfType<ComboBox>().Single().SelectedIndex = 0;
                var companies = AllControls(f).OfType<CheckedListBox>().Single();
                companies.SetItemChecked(1, true);
                companies.SetItemChecked(0, true);
                Click(f, "确定");
            }));

            var setting = _bus.SendAndGetResult(new GarroRa.Commands.Apis.Signature.GetSignSettingCommand { InfoId = _firstInfoId }, m => m.ReturnSignSetting);
            Assert.Equal(new long[] { 52, 51 }, setting.SignList.OrderBy(m => m.SignOrder).Select(m => m.CompanyId));
        }

        [Fact]
        public void AContentChosenForALinkFillsTheClickedCell_AndOneUndoTakesBackOnlyIt()
        {
            Open(UnitProjectId);
            SelectTemplate(103);
            Ui(() => InfoTree.SetCurrentNode(AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == "一层")));
            AxCell cell = null;
            WaitIdle(() => (cell = Ui(() => _bus.SendAndGetResult(new NYAppCommon.Commands.CenterForms.Cells.GetCurrentCellCommand(), m => m.ReturnCell))) != null);
            Ui(() =>
            {
                BraroRia.Links.LinkUtils.SetLinkModel(cell, new CellPosition { Col = 1, Row = 5 }, "a100", null);
                cell.SelectRange(4, 3, 4, 3);
                _bus.Send(new DeleteTextCommand());
                cell.SelectRange(1, 5, 1, 5);
            });

            // a double click on the cell
            Run(() => typeof(Control).GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(cell, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }),
                Answer<GarroRa.Forms.Mains.UnitProjects.LinkContentSelectDialog>(f => { Choose(f, "测试工程"); Click(f, "确定"); }));

            Assert.Equal("测试工程", Ui(() => cell.GetCellString(1, 5, 0)));

            Run(() => _bus.Send(new UnDoCommand()));
            Assert.Equal(new[] { "", "" }, Ui(() => new[] { cell.GetCellString(1, 5, 0), cell.GetCellString(4, 3, 0) }));
        }

        [Fact]
        public void ClickingTheRecordMadeCurrentAtLoadOpensIt()
        {
            Open(FullUnitProjectId);
            SelectTemplate(103);
            var first = Ui(() => InfoTree.CurrentNode);
            AxCell Current() => Ui(() => _bus.SendAndGetResult(new NYAppCommon.Commands.CenterForms.Cells.GetCurrentCellCommand(), m => m.ReturnCell));
            Assert.Null(Current());

            Run(() => typeof(TreeView).GetMethod("OnNodeMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(InfoTree, new object[] { new TreeNodeMouseClickEventArgs(first, MouseButtons.Left, 1, first.Bounds.X, 0) }));

            Assert.NotNull(Current());
        }

        [Fact]
        public void ClickingARecordAfterAnotherWasMovedIntoAFolderOpensIt()
        {
            _bus.Send(new AddFolderCommand { UnitProjectId = FullUnitProjectId, OfficialMb = true, MbNodeId = 103, SortNo = 1, Name = "二段" });
            // the mouse finds the nodes only on screen
            Ui(() => { _form.Parent.Visible = true; _form.Show(); });
            Open(FullUnitProjectId);
            SelectTemplate(103);
            ClickRecord("段1");
            Ui(() => Menu("InfoMenu").Show(InfoTree, 0, 0));
            Run(() => ((ToolStripMenuItem)MenuItem("MoveInfoToolMenu")).DropDownItems.Cast<ToolStripItem>().Single(m => m.Text == "二段").PerformClick());
            WaitIdle(() => Ui(() => InfoTree.Nodes.Cast<TreeNode>().Single(m => m.Text == "二段").Nodes.Count) == 1);

            ClickRecord("段2");

            Assert.Equal("段2", Ui(() => ((TreeNode)typeof(UnitProjectForm).GetField("_centerFormOpenNode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_form)).Text.Trim()));
        }

        [Fact]
        public void ClosingTheUnitProjectEmptiesTheTrees()
        {
            Open(UnitProjectId);
            SelectTemplate(103);

            Run(() => _bus.Send(new CloseUnitProjectCommand()));

            Assert.Empty(Ui(() => Titles(InfoTree).Concat(Titles(PackageTree))));
        }

        [Fact]
        public void CopyingAProcessToAnotherUnitProjectFillsItsLinkedCellsWithThatUnitsInformation()
        {
            _bus.Send(new SaveLinkSettingsCommand { UnitProjectId = FullUnitProjectId, LinkAndSettings = new Dictionary<string, string> { { "a100", "二号楼工程" } } });
            Open(UnitProjectId);
            Ui(() => _bus.Send(new TurnViewModeCommand { Mode = TurnViewModeCommand.ViewMode.Package }));
            Ui(() => _bus.Publish(new ChangePackageNodeEvent { Package = TablePackage() }));
            WaitIdle(() => Ui(() => PackageTree.Nodes.Count) > 0);
            Ui(() => PackageTree.SetCurrentNode(PackageTree.Nodes[0], false));
            Ui(() => Menu("PackageMenu").Show(PackageTree, 0, 0));

            Run(() => ((ToolStripMenuItem)MenuItem("PackageCopyToUnitProjectMenuItem")).DropDownItems.Cast<ToolStripItem>().Single(m => m.Text == "2#楼").PerformClick());
            WaitIdle(() => Infos(FullUnitProjectId).Any(m => m.Title == "一层"));

            var cell = CellUtils.GetCell(Download(Infos(FullUnitProjectId).Single(m => m.Title == "一层").TableCellFileId));
            Assert.Equal("二号楼工程", cell.GetCellString(1, 8, 0));
        }

        [Fact]
        public void AContentChangedInTheUnitProjectInfoFillsANewTableWithItsFirstLine()
        {
            Open(UnitProjectId);
            SelectTemplate(103);

            Run(() => _bus.Send(new ShowUnitProjectInfoEditCommand()), Answer<UnitProjectLinksSettingDialog>(f => { Choose(f, "工程名称"); Fill(f, "新工程" + Environment.NewLine + "另一工程"); Click(f, "确定"); }));
            Run(() => _bus.Send(new ShowAddTableCommand()), Answer<PartBuilderDialog>(f => { Fill(f, "三层"); Click(f, "确定"); }));
            WaitIdle(() => Infos(UnitProjectId).Any(m => m.Title == "三层"));

            var cell = CellUtils.GetCell(Download(Infos(UnitProjectId).Single(m => m.Title == "三层").TableCellFileId));
            Assert.Equal("新工程", cell.GetCellString(1, 8, 0));
        }

        [Fact]
        public void TheTrialRefusesANewTableOnceTheCountIsReached()
        {
            Open(FullUnitProjectId);
            SelectTemplate(103);
            string message = null;

            Run(() => _bus.Send(new ShowAddTableCommand()), Answer<MessageDialog>(f =>
            {
                message = f.Controls.OfType<Label>().Single().Text;
                Click(f, "取消");
            }));

            Assert.Equal($"试用期间只能新建{TrialTimes}张表格！", message);
            Assert.False(Ui(() => Application.OpenForms.OfType<PartBuilderDialog>().Any()));
            Assert.Equal(TrialTimes, Infos(FullUnitProjectId).Count);
        }

        #region data

        /// <summary>A template with 部 > 子 > 分项 (its summary table) > 检验批 (the inspection-lot form), the system report sheet and original record.</summary>
        private string Data()
        {
            var files = new JArray
            {
                CellFile(901, JianCell()),
                CellFile(906, Cell(c =>
                {
                    CellUtils.DefineAreaVar(c, "序号[]", A(1, 2, 1, 3));
                    CellUtils.DefineAreaVar(c, "检验批名称[]", A(2, 2, 2, 3));
                    CellUtils.DefineAreaVar(c, "检验批容量[]", A(3, 2, 3, 3));
                    CellUtils.DefineAreaVar(c, "部位/区段[]", A(4, 2, 4, 3));
                })),
                CellFile(903, Cell(c =>
                {
                    c.SetCellString(1, 1, 0, "检验批报验单");
                    BraroRia.Links.LinkUtils.SetLinkModel(c, new CellPosition { Sheet = 0, Col = 2, Row = 2 }, "a100", null);
                })),
                CellFile(904, Cell(c =>
                {
                    CellUtils.DefineAreaVar(c, "编号[]", A(1, 2, 1, 3));
                    CellUtils.DefineAreaVar(c, "验收项目[]", A(2, 2, 2, 3));
                    CellUtils.DefineAreaVar(c, "验收部位[]", A(3, 2, 3, 3));
                    CellUtils.DefineAreaVar(c, "验收情况记录[]", A(4, 2, 4, 3));
                }))
            };
            var data = JObject.Parse(@"{
  ""NextId"": 1000,
  ""Session"": { ""TrialTimes"": " + TrialTimes + @", ""BuyPageUrl"": ""http://127.0.0.1:1/buy"", ""LoginType"": { ""IsManager"": true, ""ProvinceFilterConfig"": -1 } },
  ""Projects"": [ { ""Id"": 1, ""Name"": ""测试工程"", ""Section"": ""MyProjects"", ""ProjectInformationType"": ""1"" } ],
  ""Companies"": [ { ""Id"": 51, ""ProjectId"": 1, ""CompanyName"": ""施工单位"" }, { ""Id"": 52, ""ProjectId"": 1, ""CompanyName"": ""监理单位"" } ],
  ""ArchiveCategories"": [ [ { ""Id"": 61, ""Code"": ""C"", ""Name"": ""施工文件"" } ] ],
  ""UnitProjects"": [ { ""Id"": 11, ""ProjectId"": 1, ""Name"": ""1#楼"", ""PureName"": ""1#楼"", ""SortNo"": 1 },
                      { ""Id"": 12, ""ProjectId"": 1, ""Name"": ""2#楼"", ""PureName"": ""2#楼"", ""SortNo"": 2 } ],
  ""Mbs"": [ { ""MbId"": 1, ""Name"": ""建筑工程验收表格"", ""Province"": 0, ""Profession"": 1, ""SortNo"": 1, ""MbVersion"": 1 } ],
  ""MbNodes"": [
    { ""Id"": 101, ""MbId"": 1, ""ParentNodeId"": null, ""NodeType"": 3, ""Title"": ""主体结构"", ""TableName"": ""主体结构"", ""SortNo"": 1 },
    { ""Id"": 102, ""MbId"": 1, ""ParentNodeId"": 101, ""NodeType"": 4, ""Title"": ""混凝土结构"", ""TableName"": ""混凝土结构"", ""SortNo"": 1 },
    { ""Id"": 106, ""MbId"": 1, ""ParentNodeId"": 102, ""NodeType"": 5, ""Title"": ""钢筋安装"", ""TableName"": ""钢筋安装"", ""TableNumber"": ""0101"", ""SortNo"": 1, ""CellInfoId"": 906 },
    { ""Id"": 103, ""MbId"": 1, ""ParentNodeId"": 106, ""NodeType"": 2, ""Title"": ""土方开挖检验批"", ""TableName"": ""土方开挖检验批"", ""TableNumber"": ""0101"", ""SortNo"": 1, ""CellInfoId"": 901 }
  ]
}");
            data["Files"] = files;
            return data.ToString();
        }

        private static JObject CellFile(long id, byte[] data) => new JObject { ["Id"] = id, ["Name"] = id + ".cell", ["Data"] = Convert.ToBase64String(data) };

        private static byte[] Cell(Action<AxCell> build)
        {
            var cell = CellUtils.GetCell();
            build(cell);
            var content = CellUtils.GetContent(cell);
            CellUtils.Release(cell);
            return content;
        }

        /// <summary>BraroRia's inspection-lot form with a capacity of 10m, its check amount written as 全, and a cell linked to 工程名称 (a100).</summary>
        private static byte[] JianCell()
        {
            var cell = BraroRiaTests.JianCell("10m");
            cell.SetCellString(4, 3, 0, "全");
            BraroRia.Links.LinkUtils.SetLinkModel(cell, new CellPosition { Col = 1, Row = 8 }, "a100", null);
            return CellUtils.GetContent(cell);
        }

        private static CellArea A(int startCol, int startRow, int endCol, int endRow) =>
            new CellArea { Sheet = 0, StartCol = startCol, StartRow = startRow, EndCol = endCol, EndRow = endRow };

        private static Dictionary<string, string> LinkContents() => new Dictionary<string, string> { { "a100", "测试工程" }, { "a101", "1#楼" }, { "a122", "" }, { "a123", "" } };

        private static TablePackageModel TablePackage() => new TablePackageModel
        {
            Id = TablePackageId, Name = "基础", Items = new List<TablePackageItemModel> { new TablePackageItemModel { OfficialMb = true, MbNodeId = 103 } }
        };

        private long AddInfo(long unitProjectId, string title, int sortNo)
        {
            var slot = _bus.SendAndGetResult(new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = JianCell().Length }, m => m.ReturnResult);
            QCloudUtils.Put(slot.PutUrl, slot.Authorization, JianCell());
            return _bus.SendAndGetResult(new AddInfoCommand
            {
                UnitProjectId = unitProjectId, OfficialMb = true, MbId = 103, Title = title, SortNo = sortNo, SerialNumber = sortNo, TableCellFilePath = slot.FilePath
            }, m => m.ReturnResult).Id;
        }

        private List<InfoModel> Infos(long unitProjectId) => _bus.SendAndGetResult(new GetInfosCommand { UnitProjectId = unitProjectId }, m => m.ReturnInfos);

        private InfoModel Info(long id) => Infos(UnitProjectId).Single(m => m.Id == id);

        private byte[] Download(long fileId)
        {
            using (var web = new System.Net.WebClient())
                return web.DownloadData(_bus.SendAndGetResult(new GetFileUrlCommand { FileId = fileId }, m => m.ReturnFileUrl));
        }

        #endregion

        #region helpers

        private MyTreeView InfoTree => (MyTreeView)_form.Controls.Find("InfoTreeView", true).Single();

        private MyTreeView PackageTree => (MyTreeView)_form.Controls.Find("PackageTreeView", true).Single();

        private ToolStripItem ToolButton(string name) => ((ToolStrip)_form.Controls.Find("TopTool", true).Single()).Items[name];

        private ContextMenuStrip Menu(string name) => (ContextMenuStrip)typeof(UnitProjectForm).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_form);

        private ToolStripItem MenuItem(string name) => (ToolStripItem)typeof(UnitProjectForm).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_form);

        private void Open(long unitProjectId)
        {
            var unitProject = _unitProjects.Single(m => m.Id == unitProjectId);
            Ui(() => _bus.Send(new OpenUnitProjectCommand { UnitProject = unitProject, UnitProjectLinkContents = LinkContents() }));
            WaitIdle(() => true);
        }

        /// <summary>Selects a template node in MbForm's tree, which tells the records view (ChangeMbNodeEvent).</summary>
        private void SelectTemplate(long mbNodeId)
        {
            Ui(() => _bus.Send(new ShowMbNodeByIdCommand { NodeId = mbNodeId, IsSel = true }));
            WaitIdle(() => true);
        }

        private void Select(string title)
        {
            Ui(() => InfoTree.SetCurrentNode(AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == title), false));
        }

        /// <summary>Clicks the record's text in the records tree as the mouse does: pressed and released on it.</summary>
        private void ClickRecord(string title)
        {
            var node = Ui(() => AllNodes(InfoTree.Nodes).Single(m => m.Text.Trim() == title));
            var at = Ui(() => new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0));
            Run(() =>
            {
                foreach (var name in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(TreeView).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(InfoTree, new object[] { at });
            });
        }

        private T Ui<T>(Func<T> func) => (T)_mbForm.Invoke(func);

        private void Ui(Action action) => _mbForm.Invoke(action);

        /// <summary>Runs the action on the UI thread as a click would, answers the dialogs it opens, and waits for it.</summary>
        private void Run(Action action, params Task[] answers)
        {
            var task = Task.Run(() => Ui(action));
            if (!task.Wait(60000)) Assert.Fail("the job did not end; open: " + OpenForms());
            foreach (var answer in answers)
            {
                Assert.True(answer.Wait(1000), "a dialog was not answered");
            }
            WaitIdle(() => true);
        }

        /// <summary>Answers (on the UI thread) the first dialog of type T that opens.</summary>
        private Task Answer<T>(Action<T> answer) where T : Form => Answer(f => f is T, f => answer((T)f));

        /// <summary>Answers the save-file dialog of the job with the given path.</summary>
        private Task AnswerSaveFile(string path) => Answer(f => f.GetType().FullName.Contains("CommonDialog"), f =>
        {
            AllControls(f).OfType<ComboBox>().First(m => m.Text.EndsWith(Path.GetExtension(path))).Text = path;
            Click(f, "Save");
        });

        /// <summary>Clicks OK on the message box of the job.</summary>
        private Task AnswerMessageBox() => Answer(f => f.GetType().Name.Contains("MessageBox"),
            f => AllControls(f).OfType<Button>().First(b => b.DialogResult == DialogResult.OK || b.Text == "OK").PerformClick());

        private Task Answer(Func<Form, bool> match, Action<Form> answer) => Task.Run(() =>
        {
            for (var deadline = DateTime.Now.AddSeconds(60); DateTime.Now < deadline; Thread.Sleep(100))
            {
                var form = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f)));
                if (form != null)
                {
                    _mbForm.BeginInvoke((MethodInvoker)(() => answer(form)));
                    return;
                }
            }
            throw new TimeoutException("the dialog did not open; open: " + OpenForms());
        });

        private static string OpenForms() => string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "' " + string.Join("|", AllControls(f).OfType<Label>().Select(l => l.Text)) + f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f)));

        private static IEnumerable<Control> AllControls(Control root)
        {
            foreach (Control control in root.Controls)
            {
                yield return control;
                foreach (var child in AllControls(control)) yield return child;
            }
        }

        private static void Fill(Form form, string text) => AllControls(form).OfType<TextBox>().First(m => !m.ReadOnly).Text = text;

        private static void Click(Form form, string text) => AllControls(form).OfType<Button>().First(m => m.Text == text).PerformClick();

        /// <summary>Selects the table named text in the dialog's tree or list.</summary>
        private static void Choose(Form form, string text)
        {
            var tree = AllControls(form).OfType<TreeView>().FirstOrDefault();
            if (tree != null)
            {
                tree.SelectedNode = AllNodes(tree.Nodes).First(m => m.Text == text);
                return;
            }
            var list = AllControls(form).OfType<ListBox>().First();
            list.SelectedIndex = Enumerable.Range(0, list.Items.Count).First(i => list.GetItemText(list.Items[i]) == text);
        }

        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in AllNodes(node.Nodes)) yield return child;
            }
        }

        private static List<string> Titles(TreeView tree) => AllNodes(tree.Nodes).Select(m => m.Text.Trim()).ToList();

        /// <summary>Waits until the condition holds and no progress form has been open for a second.</summary>
        private void WaitIdle(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            var quiet = 0;
            while (quiet < 8)
            {
                // the open forms are listed (off the UI thread) only when the wait fails
                if (DateTime.Now >= deadline) Assert.Fail("the job did not finish; open: " + OpenForms());
                Thread.Sleep(150);
                var busy = Ui(() => Application.OpenForms.Cast<Form>().Any(f => f is NY.Common.WinForm.Forms.ProgressTaskForm)) || !condition();
                quiet = busy ? 0 : quiet + 1;
            }
        }

        /// <summary>
        /// The parts of the main window that are not in the program yet: the table-package tree (its current package items,
        /// its add switch) and the side panels.
        /// </summary>
        private class Doubles :
            ICommandHandler<GetCurrentPackageItemsCommand>,
            ICommandHandler<GarroRa.Commands.TablePackage.StartAddingPackageCommand>,
            ICommandHandler<GarroRa.Commands.GuiFans.LoadDataCommand>,
            ICommandHandler<GarroRa.Commands.Lis.LoadDataCommand>,
            ICommandHandler<GarroRa.Commands.Remark.LoadDataCommand>
        {
            public void Handle(GetCurrentPackageItemsCommand command) => command.ReturnCurrentPackageItems = new List<UniteMbNodeModel>
            {
                new UniteMbNodeModel { Id = 103, OfficialMb = true, NodeType = MbNodeType.Jian, Title = "土方开挖检验批", TableName = "土方开挖检验批", TableNumber = "0101", ParentNodeId = 106 }
            };
            public void Handle(GarroRa.Commands.TablePackage.StartAddingPackageCommand command) { }
            public void Handle(GarroRa.Commands.GuiFans.LoadDataCommand command) { }
            public void Handle(GarroRa.Commands.Lis.LoadDataCommand command) { }
            public void Handle(GarroRa.Commands.Remark.LoadDataCommand command) { }
        }

        #endregion
    }
}
