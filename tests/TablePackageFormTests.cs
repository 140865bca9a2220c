using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.WinForm.UserControls;
using Xunit;
using TablePackage = GarroRa.Commands.TablePackage;

namespace Tests
{
    /// <summary>
    /// The table-package tree (TablePackageForm) on its own UI thread, with ApiHandlers against the API replacement
    /// (a copy of its demo data). Doubles stand in for the record tree's answers (used packages and counts) and the
    /// template tree's node lookup.
    /// </summary>
    [Collection("GarroRa local data")]
    public class TablePackageFormTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "TablePackageFormTests_" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server _server;
        private readonly Bus _bus = new Bus();
        private readonly Doubles _doubles = new Doubles();
        private TablePackageForm _form;

        public TablePackageFormTests()
        {
            Directory.CreateDirectory(_dir);
            var dataFile = Path.Combine(_dir, "data.json");
            File.Copy(Path.Combine(Path.GetDirectoryName(SourcePath()), "../stubs/ApiServer/demo-data.json"), dataFile);
            _server = new ApiServer.Server(dataFile);
            var url = _server.Start(0);
            var token = (string)_server.Session(1)["Token"];
            ClientLoginType.ReadOnly = false;
            _bus.Register(new ApiHandlers(1, _bus, _bus, new LogFactory(Path.Combine(_dir, "log.txt")), url, token));
            _bus.Register(_doubles);
        }

        public void Dispose()
        {
            try { Ui(() => _form.Close()); } catch { }
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void PackagesAreListedOnceAndAddedRenamedMovedAndDeletedThroughTheServer()
        {
            var first = AddOnServer("基础工程");
            var second = AddOnServer("主体工程");
            StartForm();
            WaitFor(() => Ui(() => Texts(Tree.Nodes)).SequenceEqual(new[] { "基础工程", "主体工程" }));

            // Loaded on showing: LoadDataIfNot leaves the tree as it is, RefreshData reloads it.
            AddOnServer("装饰工程");
            _bus.Send(new TablePackage.LoadDataIfNotCommand());
            Assert.Equal(new[] { "基础工程", "主体工程" }, Ui(() => Texts(Tree.Nodes)));
            _bus.Send(new TablePackage.RefreshDataCommand());
            Assert.Equal(new[] { "基础工程", "主体工程", "装饰工程" }, Ui(() => Texts(Tree.Nodes)));

            // A sub-package with two tables becomes current; its tables come from the template tree.
            var child = _form.AddPackage(first, "土方", new List<AddTablePackageCommand.ItemModel>
            {
                new AddTablePackageCommand.ItemModel { OfficialMb = true, MbNodeId = 103 },
                new AddTablePackageCommand.ItemModel { OfficialMb = false, MbNodeId = 7 }
            });
            Assert.Equal("土方", Current().Name);
            Assert.Equal(first, Current().ParentId);
            Assert.Equal(new[] { "表103", "表7" }, _bus.SendAndGetResult(new GetCurrentPackageItemsCommand(), m => m.ReturnCurrentPackageItems).Select(m => m.Title));
            Assert.Equal(child, _doubles.ChangedPackages.Last().Id);

            _form.RenamePackage(Current(), "土方开挖");
            Assert.Equal("土方开挖", Current().Name);

            _form.UpPackage(_bus.SendAndGetResult(new GetAllTablePackageCommand(), m => m.ReturnList).Single(m => m.Id == second));
            Assert.Equal(second, Current().Id);
            _bus.Send(new TablePackage.RefreshDataCommand());
            Assert.Equal(new[] { "主体工程", "基础工程", "装饰工程" }, Ui(() => Texts(Tree.Nodes)));

            // Deleting a package takes its sub-packages with it and leaves no package current.
            _form.DeletePackage(_bus.SendAndGetResult(new GetAllTablePackageCommand(), m => m.ReturnList).Single(m => m.Id == first));
            Assert.Equal(new[] { "主体工程", "装饰工程" }, _bus.SendAndGetResult(new GetAllTablePackageCommand(), m => m.ReturnList).Select(m => m.Name));
            _form.DeletePackage(Current());
            Assert.Equal(new[] { "装饰工程" }, Ui(() => Texts(Tree.Nodes)));
            Assert.Null(Current());
            Assert.Null(_doubles.ChangedPackages.Last());
        }

        [Fact]
        public void UsedPackagesComeWithTheirAncestorsAndShowTheirCount()
        {
            var root = AddOnServer("基础工程");
            AddOnServer("主体工程");
            StartForm();
            WaitFor(() => Ui(() => Tree.Nodes.Count) == 2);
            var child = _form.AddPackage(root, "土方", null);
            _doubles.UsedIds.Add(child);

            var used = _bus.SendAndGetResult(new GetTablePackageHasTableCommand(), m => m.ReturnTablePackages);
            Assert.Equal(new[] { "基础工程", "土方" }, used.Select(m => m.Name));

            _doubles.Counts[child] = 2;
            _bus.Publish(new ChangeTablePackageUsedCountEvent { Id = child });
            _bus.Send(new TablePackage.ShowPackageNodeByIdCommand { IsPackage = true, NodeId = child });
            Assert.Equal("土方(2)", Ui(() => Tree.CurrentNode.Text));
            Assert.Equal(child, _doubles.ChangedPackages.Last().Id);
        }

        #region helpers

        private static string SourcePath([CallerFilePath] string path = null) => path;

        private long AddOnServer(string name) =>
            _bus.SendAndGetResult(new AddTablePackageCommand { Name = name, Items = new List<AddTablePackageCommand.ItemModel>() }, m => m.ReturnId);

        private TablePackageModel Current() => _bus.SendAndGetResult(new TablePackage.GetCurrentTablePackageCommand(), m => m.ReturnValue);

        private MyTreeView Tree => (MyTreeView)_form.Controls.Find("PackageTreeView", true).Single();

        private void StartForm()
        {
            var created = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _form = new TablePackageForm(_bus, _bus, new LogFactory(Path.Combine(_dir, "log.txt")));
                _bus.Register(_form);
                _form.Shown += (s, e) => created.Set();
                Application.Run(_form);
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(created.WaitOne(20000), "TablePackageForm did not open");
        }

        private T Ui<T>(Func<T> func) => (T)_form.Invoke(func);

        private void Ui(Action action) => _form.Invoke(action);

        private static List<string> Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(m => m.Text).ToList();

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>The record tree's answers (packages used by records, their counts) and the template tree's node lookup.</summary>
        internal class Doubles : ICommandHandler<GetInfoTablePackageIdsCommand>, ICommandHandler<GetTablePackageUsedCountCommand>,
            ICommandHandler<GetMbNodeInfoCommand>, IEventHandler<ChangePackageNodeEvent>
        {
            public readonly List<long> UsedIds = new List<long>();
            public readonly Dictionary<long, int> Counts = new Dictionary<long, int>();
            public readonly List<TablePackageModel> ChangedPackages = new List<TablePackageModel>();

            public void Handle(GetInfoTablePackageIdsCommand command) => command.ReturnTablePackageIds = UsedIds;

            public void Handle(GetTablePackageUsedCountCommand command) => command.ReturnCount = Counts.TryGetValue(command.TablePackeageId, out var n) ? n : 0;

            public void Handle(GetMbNodeInfoCommand command) =>
                command.ReturnInfo = new UniteMbNodeModel { Id = command.MbNodeId, OfficialMb = command.OfficialMb, Title = "表" + command.MbNodeId, NodeType = MbNodeType.Jian };

            public void Handle(ChangePackageNodeEvent @event) => ChangedPackages.Add(@event.Package);
        }

        #endregion
    }
}
