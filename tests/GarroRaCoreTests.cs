using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BraroRia.Handlers;
using LinkNodeModel = BraroRia.Models.LinkNodeModel;
using GarroRa.Commands.AppDatas;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Links;
using GarroRa.Commands.SystemTables;
using GarroRa.Events.Infos;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Logging;
using Xunit;
using InfoCells = GarroRa.Commands.InfoCells;
using Changed = GarroRa.Commands.InfoChangedCells;

namespace Tests
{
    /// <summary>
    /// 001's local handlers, registered on the framework's bus as the start registers them, over a temporary data folder.
    /// </summary>
    [Collection("GarroRa local data")]
    public class GarroRaCoreTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so no test reads files another test left behind;
        /// Dispose removes it.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "garrora_core_" + Guid.NewGuid().ToString("N"));
        readonly Bus _bus = new Bus();
        readonly ILogFactory _logFactory = new LogFactory(Path.Combine(Path.GetTempPath(), "garrora-tests.log"));

        public GarroRaCoreTests()
        {
            // PathUtils.RootPath is static and the handlers write under it. That is why these
            // tests share the "GarroRa local data" collection, which xUnit does not run in
            // parallel with itself.
            PathUtils.RootPath = _root;
            // ClientLoginType.ReadOnly is static too, so it is reset here and a value left by
            // another test in the collection does not carry over.
            ClientLoginType.ReadOnly = false;
        }

        public void Dispose()
        {
            // DirectoryNotFoundException is an IOException, so a test that never wrote anything
            // does not fail here.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        [Fact]
        public void KeywordHistoryKeepsNewestFirstAndEachOnce()
        {
            _bus.Register(new AppDataHandlers());
            // The repeated "b" moves to the front instead of being stored twice, and the empty
            // keyword is not kept, so the list reads b, c, a.
            foreach (var k in new[] { "a", "b", "c", "b", "" })
                _bus.Send(new AppendSearchKeywordCommand { Keywords = k });
            // Replace keywords and replace texts are kept in their own lists, apart from the
            // search history.
            _bus.Send(new AppendReplaceKeywordCommand { Keywords = "x" });
            _bus.Send(new AppendReplaceTextCommand { Text = "y" });

            Assert.Equal(new[] { "b", "c", "a" }, _bus.SendAndGetResult(new GetSearchKeywordsCommand(), m => m.ReturnKeywordList));
            Assert.Equal(new[] { "x" }, _bus.SendAndGetResult(new GetReplaceKeywordsCommand(), m => m.ReturnKeywordList));
            Assert.Equal(new[] { "y" }, _bus.SendAndGetResult(new GetReplaceTextsCommand(), m => m.ReturnTextList));

            _bus.Send(new SetDefaultBydCommand { TableId = "报验单A" });
            Assert.Equal("报验单A", _bus.SendAndGetResult(new GetDefaultBydCommand(), m => m.ReturnTableId));
        }

        [Fact]
        public void CellFileIsSavedReadAndDeleted()
        {
            _bus.Register(new InfoCellHandlers());
            var data = new byte[] { 1, 2, 3 };
            _bus.Send(new InfoCells.SaveFileDataCommand { FileId = 7, FileData = data });
            Assert.Equal(data, _bus.SendAndGetResult(new InfoCells.GetFileDataCommand { FileId = 7 }, m => m.ReturnFileData));

            _bus.Send(new InfoCells.DeleteFileDataCommand { FileId = 7 });
            Assert.Null(_bus.SendAndGetResult(new InfoCells.GetFileDataCommand { FileId = 7 }, m => m.ReturnFileData));
            // An empty array is refused with ArgumentNullException, the same as a missing one.
            Assert.Throws<ArgumentNullException>(() => _bus.Send(new InfoCells.SaveFileDataCommand { FileId = 7, FileData = new byte[0] }));
        }

        [Fact]
        public void AppSettingsSavedAreReadBackOnTheNextStart()
        {
            _bus.Register(new JianV41CommandHanlders(_bus, _logFactory));
            _bus.Register(new AppSettingHandlers(_bus, _bus, _logFactory));
            _bus.Send(new SaveSettingsCommand { AutoFillRandom = false, JianCheckRecordFormat = "抽查{总数}处", TFPrimaryProjectRandomQualifiedPercentStart = 96 });
            // This second save sets only CenterPrint. The asserts below expect the values from the
            // first save to survive it.
            _bus.Send(new SaveSettingsCommand { CenterPrint = false });

            // A new bus and a new handler hold nothing in memory, so everything read here comes
            // from the saved files, as on the next start.
            var next = new Bus();
            next.Register(new AppSettingHandlers(next, next, _logFactory));
            var setting = next.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
            Assert.False(setting.AutoFillRandom);
            Assert.False(setting.CenterPrint);
            Assert.Equal("抽查{总数}处", setting.JianCheckRecordFormat);
            Assert.Equal(96, setting.TFPrimaryProjectRandomQualifiedPercentStart);
            // Never saved, so this checks that the default still applies.
            Assert.True(setting.AutoFillTableNumber);
        }

        [Fact]
        public void OutOfRangePassPercentsArePulledBackOnLoad()
        {
            _bus.Register(new JianV41CommandHanlders(_bus, _logFactory));
            _bus.Register(new AppSettingHandlers(_bus, _bus, _logFactory));
            // Stored out of range on purpose. On load, primary 90..99 comes back as 95..98, and
            // common 94..86, whose start is above its end, comes back as 86..86.
            _bus.Send(new SaveSettingsCommand { TFPrimaryProjectRandomQualifiedPercentStart = 90, TFPrimaryProjectRandomQualifiedPercentEnd = 99, TFCommonProjectRandomQualifiedPercentStart = 94, TFCommonProjectRandomQualifiedPercentEnd = 86 });

            var next = new Bus();
            next.Register(new AppSettingHandlers(next, next, _logFactory));
            var setting = next.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
            Assert.Equal(new[] { 95, 98, 86, 86 }, new[] { setting.TFPrimaryProjectRandomQualifiedPercentStart, setting.TFPrimaryProjectRandomQualifiedPercentEnd,
                setting.TFCommonProjectRandomQualifiedPercentStart, setting.TFCommonProjectRandomQualifiedPercentEnd });
        }

        [Fact]
        public void LinkPathStringFollowsTheTreeUnderItsSectionLabel()
        {
            // "x1" points to a parent that is not in the list, so its path has no section label,
            // only ":其他".
            var links = new List<LinkNodeModel>
            {
                new LinkNodeModel { Id = "a1", Name = "工程" },
                new LinkNodeModel { Id = "a101", ParentId = "a1", Name = "工程名称" },
                new LinkNodeModel { Id = "x1", ParentId = "gone", Name = "其他" },
            };
            _bus.Register(new LinkHandlers(links));
            // The label before ':' is chosen by the node, not taken from the tree: "a1" gives
            // "工程概况".
            Assert.Equal("工程概况:工程/工程名称", _bus.SendAndGetResult(new GetLinkPathStringCommand { LinkId = "a101", SplitChar = "/" }, m => m.ReturnPathString));
            Assert.Equal(":其他", _bus.SendAndGetResult(new GetLinkPathStringCommand { LinkId = "x1", SplitChar = "/" }, m => m.ReturnPathString));
            // An id that is not in the list gives null rather than an empty string.
            Assert.Null(_bus.SendAndGetResult(new GetLinkPathStringCommand { LinkId = "a9", SplitChar = "/" }, m => m.ReturnPathString));

            var replaced = new List<LinkNodeModel> { new LinkNodeModel { Id = "b1", Name = "验收" } };
            _bus.Send(new SetLinksCommand { Links = replaced });
            // SetLinks keeps the list it was given; it is not copied.
            Assert.Same(replaced, _bus.SendAndGetResult(new GetLinksCommand(), m => m.ReturnLinks));
            Assert.Equal("验收结论:验收", _bus.SendAndGetResult(new GetLinkPathStringCommand { LinkId = "b1", SplitChar = "/" }, m => m.ReturnPathString));
        }

        [Fact]
        public void SystemTablesComeFromTheStartAndAreReplaced()
        {
            var yuan = new List<SystemTableModel> { new SystemTableModel { Title = "原始记录", CellInfoId = 1 } };
            // No report-sheet list is given at the start, yet the getter below answers with an
            // empty list.
            _bus.Register(new SystemTableHandlers(yuan, null));
            Assert.Same(yuan, _bus.SendAndGetResult(new GetYuanShiTablesCommand(), m => m.ReturnTables));
            Assert.Empty(_bus.SendAndGetResult(new GetBaoYanTablesCommand(), m => m.ReturnTables));

            var byd = new List<SystemTableModel> { new SystemTableModel { Title = "报验单", CellInfoId = 2 } };
            _bus.Send(new SetBaoYanTablesCommand { Tables = byd });
            Assert.Equal(2, _bus.SendAndGetResult(new GetBaoYanTablesCommand(), m => m.ReturnTables)[0].CellInfoId);
        }

        [Fact]
        public void ChangedCellIsUploadedThenReportedSynced()
        {
            using (var api = new GarroRaApi())
            {
                var bus = api.Bus;
                var events = new UpdateCellEvents();
                bus.Register(events);
                bus.Register(new InfoChangedCellHandlers(bus, bus, api.LogFactory, GarroRaApi.ProjectId));
                var info = api.AddInfo("土方开挖", new byte[] { 1 });
                var edited = new byte[] { 5, 6, 7 };
                // The key is built before the save and reused at the end, to read the local copy
                // after the upload.
                var key = new Changed.GetFileDataCommand { UnitProjectId = GarroRaApi.UnitProjectId, InfoId = info.Id, CellFileType = InfoCellFileType.Table };
                bus.Send(new Changed.SaveFileDataCommand { UnitProjectId = GarroRaApi.UnitProjectId, InfoId = info.Id, CellFileType = InfoCellFileType.Table, FileData = edited });
                Assert.Single(bus.SendAndGetResult(new Changed.GetUnSyncFilesCommand(), m => m.ReturnUnSyncFiles));

                // The upload runs in the background. This polls for up to 200 × 100 ms = 20 s
                // until no changed file is pending; if time runs out, the asserts below fail.
                for (int i = 0; i < 200 && bus.SendAndGetResult(new Changed.GetFileCountCommand(), m => m.ReturnAmount) > 0; i++)
                    Thread.Sleep(100);

                Assert.Empty(bus.SendAndGetResult(new Changed.GetUnSyncFilesCommand(), m => m.ReturnUnSyncFiles));
                var newFileId = api.Infos()[0].TableCellFileId;
                // A successful upload gives the table a new cell file id, and UpdateCellEvent
                // reports that same id.
                Assert.NotEqual(info.TableCellFileId, newFileId);
                Assert.Equal(edited, api.Download(newFileId));
                Assert.Equal(newFileId, events.Received.NewCellFileId);
                // still served locally during the cooling period after the upload
                Assert.Equal(edited, bus.SendAndGetResult(key, m => m.ReturnFileData));
            }
        }

        class UpdateCellEvents : IEventHandler<UpdateCellEvent>
        {
            public UpdateCellEvent Received;
            public void Handle(UpdateCellEvent @event) => Received = @event;
        }
    }
}
