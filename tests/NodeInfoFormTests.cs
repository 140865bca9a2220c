using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Events.Lis;
using GarroRa.Events.UnitProjects;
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
    /// NodeInfoForm (规范 / 例表 / 备注) on its own UI thread, registered on the bus with ApiHandlers and
    /// PageUrlHandlers against the API replacement on a copy of the demo data.
    /// </summary>
    [Collection("GarroRa local data")]
    public class NodeInfoFormTests : IDisposable, IEventHandler<LoadLiEvent>
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "NodeInfoFormTests_" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server _server;
        private readonly Bus _bus = new Bus();
        private readonly BlockingCollection<int> _liAmounts = new BlockingCollection<int>();
        private NodeInfoForm _form;

        public NodeInfoFormTests()
        {
            Directory.CreateDirectory(_dir);
            var dataFile = Path.Combine(_dir, "data.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo-data.json"), dataFile);
            PathUtils.RootPath = Path.Combine(_dir, "local");
            ClientLoginType.ReadOnly = false;
            _server = new ApiServer.Server(dataFile);
            var url = _server.Start(0);
            var token = (string)_server.Session(1)["Token"];
            var logFactory = new LogFactory(Path.Combine(_dir, "log.txt"));
            _bus.Register(new ApiHandlers(1, _bus, _bus, logFactory, url, token));
            _bus.Register(new PageUrlHandlers(1, url, url));
            _bus.Register(this);

            var created = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                _form = new NodeInfoForm(_bus, _bus, logFactory);
                _bus.Register(_form);
                _form.HandleCreated += (s, e) => created.Set();
                Application.Run(_form);
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(created.WaitOne(20000), "NodeInfoForm did not open");
        }

        public void Dispose()
        {
            try { _form.Invoke((Action)(() => _form.Close())); } catch { }
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        void IEventHandler<LoadLiEvent>.Handle(LoadLiEvent @event) => _liAmounts.Add(@event.LiAmount);

        private int NextLiAmount()
        {
            Assert.True(_liAmounts.TryTake(out var amount, 20000), "no LoadLiEvent");
            return amount;
        }

        [Fact]
        public void RecordUploadedAsExampleIsListedForItsNodeAndImportsItsCell()
        {
            var cell = new byte[] { 3, 1, 4, 1, 5 };
            var slot = _bus.SendAndGetResult(new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = cell.Length }, m => m.ReturnResult);
            QCloudUtils.Put(slot.PutUrl, slot.Authorization, cell);
            var added = _bus.SendAndGetResult(new AddInfoCommand { UnitProjectId = 11, OfficialMb = true, MbId = 103, Title = "土方开挖", SortNo = 1, SerialNumber = 1, TableCellFilePath = slot.FilePath }, m => m.ReturnResult);
            _bus.Publish(new OpenUnitProjectEvent { UnitProjectId = 11 });
            var node = new UniteMbNodeModel { Id = 103, OfficialMb = true, Title = "土方开挖检验批质量验收记录" };

            _bus.Send(new GarroRa.Commands.Lis.AddSpaceSelfExampleCommand { Infos = new[] { new InfoModel { Id = added.Id, MbNodeId = 103 } }.ToList() });
            Assert.Equal(0, NextLiAmount());
            var received = new BlockingCollection<byte[]>();
            _bus.Send(new GarroRa.Commands.Lis.LoadDataCommand { MbNode = node, ReceiveLiCellAction = received.Add });
            Assert.Equal(1, NextLiAmount());
            _bus.Send(new GarroRa.Commands.GuiFans.LoadDataCommand { MbNode = node });

            var list = (ListBox)_form.Controls.Find("LiListBox", true).Single();
            _form.Invoke((Action)(() =>
            {
                Assert.Equal("土方开挖", ((SpaceSelfExampleModel)list.SelectedItem).Title);
                Assert.EndsWith("/home/specification/103", _form.Controls.OfType<TabControl>().Single().TabPages[0].Controls.OfType<LinkLabel>().Single().Text);
                list.ContextMenuStrip.Items[0].PerformClick();
            }));
            Assert.True(received.TryTake(out var data, 20000), "no cell imported");
            Assert.Equal(cell, data);
        }
    }
}
