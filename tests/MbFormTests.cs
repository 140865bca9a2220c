using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Forms;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MbForm (the template tree) and its manager forms, shown on their own UI thread, with the handlers registered on
    /// the bus against the API replacement.
    /// </summary>
    [Collection("GarroRa local data")]
    public class MbFormTests : IDisposable
    {
        // A small catalogue: one template with a division (部) > sub-division (子) > inspection lot (检) chain and a
        // folder with a construction table (施).
        private const string Data = @"{
  ""NextId"": 1000,
  ""Session"": { ""TrialTimes"": 5, ""LoginType"": { ""IsManager"": true, ""ProvinceFilterConfig"": -1 } },
  ""Projects"": [ { ""Id"": 1, ""Name"": ""测试工程"", ""Section"": ""MyProjects"", ""ProjectInformationType"": ""1"" } ],
  ""UnitProjects"": [ { ""Id"": 11, ""ProjectId"": 1, ""Name"": ""1#楼"", ""PureName"": ""1#楼"", ""SortNo"": 1 } ],
  ""Mbs"": [ { ""MbId"": 101, ""Name"": ""建筑工程验收表格"", ""Province"": 0, ""Profession"": 1, ""SortNo"": 1, ""MbVersion"": 1 } ],
  ""MbNodes"": [
    { ""Id"": 101, ""MbId"": 101, ""ParentNodeId"": null, ""NodeType"": 3, ""Title"": ""地基与基础"", ""TableName"": ""地基与基础"", ""SortNo"": 1 },
    { ""Id"": 102, ""MbId"": 101, ""ParentNodeId"": 101, ""NodeType"": 4, ""Title"": ""土方"", ""TableName"": ""土方"", ""SortNo"": 1 },
    { ""Id"": 103, ""MbId"": 101, ""ParentNodeId"": 102, ""NodeType"": 2, ""Title"": ""土方开挖检验批"", ""TableName"": ""土方开挖检验批"", ""SortNo"": 1, ""CellInfoId"": 901 },
    { ""Id"": 104, ""MbId"": 101, ""ParentNodeId"": null, ""NodeType"": 0, ""Title"": ""施工管理"", ""TableName"": ""施工管理"", ""SortNo"": 2 },
    { ""Id"": 105, ""MbId"": 101, ""ParentNodeId"": 104, ""NodeType"": 1, ""Title"": ""施工现场检查记录"", ""TableName"": ""施工现场检查记录"", ""SortNo"": 1, ""CellInfoId"": 902 }
  ],
  ""Files"": [ { ""Id"": 901, ""Name"": ""a.cell"", ""Data"": ""Q0VMTCA5MDE="" }, { ""Id"": 902, ""Name"": ""b.cell"", ""Data"": ""Q0VMTCA5MDI="" } ]
}";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "MbFormTests_" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server _server;
        private readonly Bus _bus = new Bus();
        private readonly LogFactory _logFactory;
        private readonly Doubles _doubles = new Doubles();
        private readonly Thread _uiThread;
        private MbForm _form;

        public MbFormTests()
        {
            Directory.CreateDirectory(_dir);
            var dataFile = Path.Combine(_dir, "data.json");
            File.WriteAllText(dataFile, Data, Encoding.UTF8);
            PathUtils.RootPath = Path.Combine(_dir, "local");
            _logFactory = new LogFactory(Path.Combine(_dir, "log.txt"));
            _server = new ApiServer.Server(dataFile);
            var siteUrl = _server.Start(0);
            var token = (string)_server.Session(1)["Token"];
            ClientLoginType.IsManager = true;
            ClientLoginType.ReadOnly = false;

            _bus.Register(new ApiHandlers(1, _bus, _bus, _logFactory, siteUrl, token));
            _bus.Register(new PageUrlHandlers(1, siteUrl, siteUrl));
            _bus.Register(new MbCellHandlers());
            _bus.Register(new SelfMbCellHandlers());
            _bus.Register(new BaoYanDanMbCellHandlers());
            _bus.Register(_doubles);

            var created = new ManualResetEvent(false);
            _uiThread = new Thread(() =>
            {
                _form = new MbForm(_bus, _bus, _logFactory);
                _bus.Register(_form);
                _form.HandleCreated += (s, e) => created.Set();
                Application.Run(_form);
            });
            _uiThread.IsBackground = true;
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.Start();
            Assert.True(created.WaitOne(20000), "MbForm did not open");
            WaitIdle(() => Titles(Tree("MbTreeView")).Contains("施工现场检查记录"));
        }

        public void Dispose()
        {
            try { Ui(() => _form.Close()); } catch { }
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void TemplateTreeListsTheCatalogueNodes()
        {
            var mbNode = Ui(() => Tree("MbTreeView").Nodes[0].Nodes[0].Nodes[0]);
            Assert.Equal("建筑工程验收表格", Ui(() => mbNode.Text));
            Assert.Equal(new[] { "地基与基础", "土方", "土方开挖检验批", "施工管理", "施工现场检查记录" }, Ui(() => Titles(mbNode.Nodes)));
            Assert.Equal("土方", Ui(() => mbNode.Nodes[0].Nodes[0].Text));
        }

        [Fact]
        public void HasTableViewListsOnlyNodesUsedByRecords()
        {
            _doubles.UsedMbNodeIds.Add(103);
            Ui(() => ToolButton("HadTableToolButton").PerformClick());

            var titles = Ui(() => Titles(Tree("MBForHasTableTreeView")));
            Assert.Contains("地基与基础", titles);
            Assert.Contains("土方", titles);
            Assert.Contains("土方开挖检验批(1)", titles);
            Assert.DoesNotContain("施工管理", titles);
            Assert.DoesNotContain("施工现场检查记录", titles);

            // picking a node there shows that node in the template tree, not the template whose id is the same
            var hasTable = (NY.Common.WinForm.UserControls.MyTreeView)Tree("MBForHasTableTreeView");
            Ui(() => hasTable.SetCurrentNode(NY.Common.Utils.TreeNodeUtils.GetAllNodes(hasTable).First(m => m.Text == "地基与基础"), true));
            Assert.Equal(101L, Ui(() => (((NY.Common.WinForm.UserControls.MyTreeView)Tree("MbTreeView")).CurrentNode.Tag as MbNodeModel)?.Id));
        }

        [Fact]
        public void SearchFindsANodeByTitleAndShowsIt()
        {
            var found = new List<long>();
            Ui(() => _bus.Send(new SearchMbCommand { Keywords = "开挖", ReceiveSearchedMbCallback = m => found.Add(m.Id) }));
            Assert.Equal(new long[] { 103 }, found);

            Ui(() => _bus.Send(new ShowMbNodeByIdCommand { NodeId = 103, IsSel = true }));
            Assert.Equal(103, Ui(() => ((MbNodeModel)((NY.Common.WinForm.UserControls.MyTreeView)Tree("MbTreeView")).CurrentNode.Tag).Id));
            Assert.Equal("模板表格:土方开挖检验批", ((NYAppCommon.Commands.CenterForms.OpenInfoCommand.CellInfoModel)_doubles.Opened.Last().Infos[0]).Title);
        }

        [Fact]
        public void SelfTemplateAddedWithACellIsListedAndItsCellReadsBack()
        {
            var cell = Encoding.UTF8.GetBytes("自建表格内容");
            var manager = Ui(() => new SelfMbManagerForm(_bus, _bus, _logFactory));
            var id = Ui(() => manager.AddTable(null, "自建检验批", MbNodeType.Jian, cell));
            var node = manager.Nodes.Single(m => m.Id == id);
            Assert.Equal("自建检验批", node.Title);

            Ui(() => _bus.Send(new ReloadSelfMbCommand()));
            Assert.Contains("自建检验批", Ui(() => Titles(Tree("MbTreeView"))));
            // The local copy is dropped, so the cell comes back from the server.
            _bus.Send(new GarroRa.Commands.MbCellCache.SelfMbCells.DeleteCellCommand { CellFileId = node.CellFileId.Value });
            var read = Ui(() => _bus.SendAndGetResult<byte[], GetMbNodeCellDataCommand>(new GetMbNodeCellDataCommand { OfficialMb = false, MbNodeId = id }, m => m.ReturnCellData));
            Assert.Equal(cell, read);
        }

        [Fact]
        public void ReportSheetTemplatesMoveUpAndIndent()
        {
            var manager = Ui(() => new BaoYanDanMbManagerForm(_bus, _bus, _logFactory));
            var first = Ui(() => manager.AddTable(null, "报验单甲", BaoYanDanType.BaoYanDan, new byte[] { 1, 2, 3 }));
            var second = Ui(() => manager.AddTable(null, "报验单乙", BaoYanDanType.BaoYanDan, new byte[] { 4, 5, 6 }));

            Ui(() => manager.MoveUp(manager.Nodes.Single(m => m.Id == second)));
            Ui(() => manager.DownGrade(manager.Nodes.Single(m => m.Id == first)));

            var list = _bus.SendAndGetResult<List<BaoYanDanModel>, GetBaoYanDanListCommand>(new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList);
            Assert.Null(list.Single(m => m.Id == second).ParentId);
            Assert.Equal(second, list.Single(m => m.Id == first).ParentId);
        }

        #region helpers

        private T Ui<T>(Func<T> func) => (T)_form.Invoke(func);

        private void Ui(Action action) => _form.Invoke(action);

        private TreeView Tree(string name) => (TreeView)_form.Controls.Find(name, true).Single();

        private ToolStripItem ToolButton(string name) => ((ToolStrip)_form.Controls.Find("TopTool", true).Single()).Items[name];

        private static List<string> Titles(TreeView tree) => Titles(tree.Nodes);

        private static List<string> Titles(TreeNodeCollection nodes)
        {
            var titles = new List<string>();
            foreach (TreeNode node in nodes)
            {
                titles.Add(node.Text);
                titles.AddRange(Titles(node.Nodes));
            }
            return titles;
        }

        /// <summary>Waits for the first load (run from Shown with progress forms) to end: the condition holds and no progress form has been open for a second.</summary>
        private void WaitIdle(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            var quiet = 0;
            while (quiet < 8)
            {
                Assert.True(DateTime.Now < deadline, "MbForm did not finish loading");
                Thread.Sleep(150);
                var busy = Ui(() => Application.OpenForms.Cast<Form>().Any(f => f is NY.Common.WinForm.Forms.ProgressTaskForm) || !condition());
                quiet = busy ? 0 : quiet + 1;
            }
        }

        /// <summary>
        /// The parts of the program outside this area that MbForm sends to: the centre area (CenterForm), the unit
        /// project's records (UnitProjectForm: which template nodes records use) and the main window's side panels.
        /// </summary>
        private class Doubles :
            ICommandHandler<NYAppCommon.Commands.CenterForms.OpenInfoCommand>,
            ICommandHandler<NYAppCommon.Commands.CenterForms.CloseInfoCommand>,
            ICommandHandler<GetInfoMbNodeIdsCommand>,
            ICommandHandler<GetMbUsedCountCommand>,
            ICommandHandler<GarroRa.Commands.Mains.ShowHasTableCommand>,
            ICommandHandler<GarroRa.Commands.GuiFans.LoadDataCommand>,
            ICommandHandler<GarroRa.Commands.Lis.LoadDataCommand>,
            ICommandHandler<GarroRa.Commands.Remark.LoadDataCommand>
        {
            public readonly List<long> UsedMbNodeIds = new List<long>();
            public readonly List<NYAppCommon.Commands.CenterForms.OpenInfoCommand> Opened = new List<NYAppCommon.Commands.CenterForms.OpenInfoCommand>();

            public void Handle(NYAppCommon.Commands.CenterForms.OpenInfoCommand command) => Opened.Add(command);
            public void Handle(NYAppCommon.Commands.CenterForms.CloseInfoCommand command) { }
            public void Handle(GetInfoMbNodeIdsCommand command) => command.ReturnMbNodeIds = new List<long>(UsedMbNodeIds);
            public void Handle(GetMbUsedCountCommand command) => command.ReturnCount = UsedMbNodeIds.Count(m => m == command.MbNodeId);
            public void Handle(GarroRa.Commands.Mains.ShowHasTableCommand command) { }
            public void Handle(GarroRa.Commands.GuiFans.LoadDataCommand command) { }
            public void Handle(GarroRa.Commands.Lis.LoadDataCommand command) { }
            public void Handle(GarroRa.Commands.Remark.LoadDataCommand command) { }
        }

        #endregion
    }
}
