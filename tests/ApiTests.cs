using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GarroRa.Commands.Apis.Axis;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Master;
using GarroRa.Commands.Apis.Signature;
using GarroRa.Commands.Apis.Wbs;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Logging;
using Xunit;
using SelfMbs = GarroRa.Commands.Apis.SelfMbs;

namespace Tests
{
    /// <summary>
    /// The web API replacement (stubs/ApiServer) on 127.0.0.1 with a small data file, and ApiHandlers /
    /// MasterApiHandlers registered on the bus as the start registers them, signed in as project 1.
    /// </summary>
    internal sealed class GarroRaApi : IDisposable
    {
        /// <summary>
        /// These ids match the Id fields in Data: project 1 is the signed-in project, and unit
        /// project 11 belongs to it.
        /// </summary>
        public const long ProjectId = 1, UnitProjectId = 11;
        /// <summary>
        /// Project 1 is listed under MyProjects and project 2 under JoinedProjects with Memo "二期";
        /// OtherProjectListsLeaveOutTheCurrentProject depends on both.
        /// </summary>
        const string Data = @"{ ""NextId"": 1000, ""Session"": { ""TrialTimes"": 5, ""LoginType"": {} },
  ""Projects"": [ { ""Id"": 1, ""Name"": ""本工程"", ""Memo"": """", ""Section"": ""MyProjects"", ""IsSigned"": true },
                { ""Id"": 2, ""Name"": ""厂房"", ""Memo"": ""二期"", ""Section"": ""JoinedProjects"" } ],
  ""UnitProjects"": [ { ""Id"": 11, ""ProjectId"": 1, ""Name"": ""1#楼"", ""LinkSettings"": {} } ] }";

        /// <summary>
        /// A fresh folder per instance, so no fixture sees files left by another.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "garrora_api_" + Guid.NewGuid().ToString("N"));
        public readonly Bus Bus = new Bus();
        public readonly ILogFactory LogFactory = new LogFactory(Path.Combine(Path.GetTempPath(), "garrora-tests.log"));
        readonly ApiServer.Server _server;

        public GarroRaApi()
        {
            Directory.CreateDirectory(Root);
            // PathUtils.RootPath is static, so two fixtures alive at once would overwrite it; the
            // Collection attribute keeps these tests from running side by side.
            PathUtils.RootPath = Path.Combine(Root, "local");
            var dataFile = Path.Combine(Root, "data.json");
            File.WriteAllText(dataFile, Data);
            _server = new ApiServer.Server(dataFile);
            var siteUrl = _server.Start(0);
            // The token of project 1's session, so every command sent on the bus acts for project
            // 1.
            var token = (string)_server.Session(ProjectId)["Token"];
            // Both handler sets must be registered before the first Send. Project id comes first
            // here but last for MasterApiHandlers.
            Bus.Register(new ApiHandlers(ProjectId, Bus, Bus, LogFactory, siteUrl, token));
            Bus.Register(new MasterApiHandlers(Bus, Bus, LogFactory, siteUrl, token, ProjectId));
        }

        public void Dispose() => _server.Dispose();

        /// <summary>The two-step upload the program makes: an upload slot from the server, then the PUT.</summary>
        public string Upload(byte[] data)
        {
            // FileLength must equal the length of the bytes put to the slot.
            var slot = Bus.SendAndGetResult(new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = data.Length }, m => m.ReturnResult);
            QCloudUtils.Put(slot.PutUrl, slot.Authorization, data);
            // Commands take this server-side path, not the put URL, as TableCellFilePath or
            // CellFilePath.
            return slot.FilePath;
        }

        /// <summary>
        /// sortNo also serves as SerialNumber; the template id 103 and OfficialMb are fixed for
        /// every record.
        /// </summary>
        public AddInfoCommand.ResultModel AddInfo(string title, byte[] cell, int sortNo = 1) =>
            Bus.SendAndGetResult(new AddInfoCommand
            {
                UnitProjectId = UnitProjectId, OfficialMb = true, MbId = 103, Title = title, SortNo = sortNo, SerialNumber = sortNo,
                TableCellFilePath = Upload(cell)
            }, m => m.ReturnResult);

        public List<InfoModel> Infos() => Bus.SendAndGetResult(new GetInfosCommand { UnitProjectId = UnitProjectId }, m => m.ReturnInfos);

        public byte[] Download(long fileId)
        {
            using (var web = new WebClient())
                return web.DownloadData(Bus.SendAndGetResult(new GetFileUrlCommand { FileId = fileId }, m => m.ReturnFileUrl));
        }
    }

    /// <summary>
    /// Every test class that touches PathUtils.RootPath needs this same collection name.
    /// </summary>
    [Collection("GarroRa local data")]
    public class ApiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own server and data file,
        /// and Dispose stops that server.
        /// </summary>
        readonly GarroRaApi _api = new GarroRaApi();
        Bus Bus => _api.Bus;

        public void Dispose() => _api.Dispose();

        [Fact]
        public void RecordsAreAddedListedRenamedMovedSortedAndTrashed()
        {
            var a = _api.AddInfo("基槽", new byte[] { 1 }, 1);
            var b = _api.AddInfo("基坑", new byte[] { 2 }, 2);
            var folderId = Bus.SendAndGetResult(new AddFolderCommand { UnitProjectId = GarroRaApi.UnitProjectId, OfficialMb = true, MbNodeId = 103, Name = "一区", SortNo = 1 }, m => m.ReturnId);
            Bus.Send(new UpdateFolderNameCommand { Id = folderId, Name = "二区" });
            Assert.Equal("二区", Bus.SendAndGetResult(new GetFoldersCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnFolders).Single().Name);

            Bus.Send(new UpdateTitleCommand { Id = a.Id, Title = "基槽-1" });
            // b moves with sort number 5 and a is then given 9, so the list below expects b before
            // a.
            Bus.Send(new MoveInfoCommand { Id = b.Id, FolderId = folderId, NewSortNo = 5 });
            Bus.Send(new UpdateInfoSortNosCommand { UnitProjectId = GarroRaApi.UnitProjectId, InfoIdAndSortNos = new Dictionary<long, int> { { a.Id, 9 } } });
            var infos = _api.Infos();
            Assert.Equal(new[] { b.Id, a.Id }, infos.Select(m => m.Id));
            Assert.Equal("基槽-1", infos[1].Title);
            Assert.Equal(folderId, infos[0].FolderId);

            Bus.Send(new TrashCommand { Id = a.Id });
            // Deleting the folder must not take b with it: b stays listed and only the trashed a
            // is gone.
            Bus.Send(new DeleteFolderCommand { Id = folderId });
            Assert.Equal(new[] { b.Id }, _api.Infos().Select(m => m.Id));
            Assert.Empty(Bus.SendAndGetResult(new GetFoldersCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnFolders));
        }

        [Fact]
        public void CellFileUploadedWithARecordDownloadsBack()
        {
            var cell = new byte[] { 10, 20, 30, 40 };
            var added = _api.AddInfo("土方开挖", cell);
            // The file id returned when adding must be the one the list reports, and the bytes
            // must come back unchanged.
            Assert.Equal(added.TableCellFileId, _api.Infos().Single().TableCellFileId);
            Assert.Equal(cell, _api.Download(added.TableCellFileId));
        }

        [Fact]
        public void PackagesKeepTheirItems()
        {
            var a = _api.AddInfo("a", new byte[] { 1 }).Id;
            var b = _api.AddInfo("b", new byte[] { 2 }, 2).Id;
            // The package starts with a only; after adding b and removing a, only b is left.
            var packageId = Bus.SendAndGetResult(new AddPackageCommand { UnitProjectId = GarroRaApi.UnitProjectId, TablePackageId = 5, Name = "基础工序", SortNo = 1, InfoIds = new List<long> { a } }, m => m.ReturnId);
            Bus.Send(new AddPackageItemCommand { PackageId = packageId, InfoId = b, SortNo = 2 });
            Bus.Send(new RemovePackageItemCommand { PackageId = packageId, InfoId = a });

            var package = Bus.SendAndGetResult(new GetInfoPackagesCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnList).Single();
            Assert.Equal("基础工序", package.Name);
            Assert.Equal(5, package.TablePackageId);
            Assert.Equal(new[] { b }, package.Items.Select(m => m.InfoId));
        }

        [Fact]
        public void TemplateTreesMoveUpAndIndent()
        {
            long AddSelf(string title) => Bus.SendAndGetResult(new SelfMbs.AddNodeCommand { NodeType = MbNodeType.Shi, Title = title, SortNo = 1, CellFilePath = _api.Upload(new byte[] { 7 }) }, m => m.ReturnResult.Id);
            var first = AddSelf("自建一");
            var second = AddSelf("自建二");
            // Downgrading the second node makes the node above it, the first, its parent.
            Bus.Send(new SelfMbs.DownGradeSelfMbCommand { SelfMbId = second });
            var nodes = Bus.SendAndGetResult(new SelfMbs.GetNodesCommand(), m => m.ReturnNodes);
            Assert.Equal(first, nodes.Single(m => m.Id == second).ParentNodeId);
            Assert.Equal(MbNodeType.Shi, nodes[0].NodeType);

            long AddByd(string title, int sortNo) => Bus.SendAndGetResult(new AddBaoYanDanCommand { Title = title, SortNo = sortNo, Type = BaoYanDanType.BaoYanDan }, m => m.ReturnResult.Id);
            var x = AddByd("报验一", 1);
            var y = AddByd("报验二", 2);
            // Moving y up puts it ahead of x, although x has the lower sort number.
            Bus.Send(new UpBaoYanDanCommand { BaoYanDanId = y });
            Assert.Equal(new[] { y, x }, Bus.SendAndGetResult(new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList).Select(m => m.Id));
        }

        [Fact]
        public void AxesAreAddedFilledAndDeleted()
        {
            var axisId = Bus.SendAndGetResult(new AddAxisCommand { UnitProjectId = GarroRaApi.UnitProjectId, AxisName = "A轴" }, m => m.ReturnId);
            Bus.Send(new UpdateAxisItemsCommand { AxisId = axisId, AxisItemNames = new List<string> { "1", "2" } });
            var axis = Bus.SendAndGetResult(new GetAxesCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnAxisModelList).Single();
            Assert.Equal("A轴", axis.Name);
            Assert.Equal(new[] { "1", "2" }, axis.AxisItems);

            Bus.Send(new DeleteAxisCommand { AxisId = axisId });
            Assert.Empty(Bus.SendAndGetResult(new GetAxesCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnAxisModelList));
        }

        [Fact]
        public void WbsNodesAreAddedRenamedAndRaiseTheVersion()
        {
            var added = Bus.SendAndGetResult(new AddFolderNodesCommand { UnitProjectId = GarroRaApi.UnitProjectId, Names = new List<string> { "基础", "主体" } }, m => m.ReturnNodes);
            // The version is read after adding the nodes, so only the rename can raise it.
            var version = Bus.SendAndGetResult(new GetWbsVersionCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnVersion);
            Bus.Send(new UpdateNodeNameCommand { UnitProjectId = GarroRaApi.UnitProjectId, Id = added[1].Id, Name = "主体结构" });

            var data = Bus.SendAndGetResult(new GetWbsNodesCommand { UnitProjectId = GarroRaApi.UnitProjectId }, m => m.ReturnWbsDatas);
            Assert.Equal(new[] { "基础", "主体结构" }, data.List.Select(m => m.Name));
            Assert.True(data.List.All(m => m.IsFolder));
            Assert.True(data.Version > version);
        }

        [Fact]
        public void SignSettingIsSavedAndReadBack()
        {
            var infoId = _api.AddInfo("签章表", new byte[] { 1 }).Id;
            var status = Bus.SendAndGetResult(new SetSignSettingCommand
            {
                InfoId = infoId,
                SignSetting = new SignSettingModel
                {
                    ArchiveCategory = new SignSettingModel.ArchiveCategoryModel { Code = "C1", Name = "施工文件", Path = "施工/施工文件" },
                    SignList = new List<SignSettingModel.SignFlowItemModel> { new SignSettingModel.SignFlowItemModel { CompanyId = 3, SignOrder = 1 } }
                }
            }, m => m.ReturnStatus);
            Assert.Equal(SetSignSettingCommand.StatusModel.SUCCESSED, status.Code);

            var setting = Bus.SendAndGetResult(new GetSignSettingCommand { InfoId = infoId }, m => m.ReturnSignSetting);
            Assert.Equal("施工/施工文件", setting.ArchiveCategory.Path);
            Assert.Equal(3, setting.SignList.Single().CompanyId);
        }

        [Fact]
        public void OtherProjectListsLeaveOutTheCurrentProject()
        {
            var projects = Bus.SendAndGetResult(new GetProjectsWithJoinedCommand(), m => m.ReturnProjects);
            // MyProjects holds project 1 only, which is the current project, so the list is empty.
            // The joined project shows as Name(Memo).
            Assert.Empty(projects.MyProjects);
            Assert.Equal("厂房(二期)", projects.JoinedProjects.Single().Name);
        }

        [Fact]
        public void ServerFailureReachesTheSenderAsBizException()
        {
            // No node has id 999, so the server fails and the error surfaces from Send as a
            // BizException naming the id.
            var ex = Assert.Throws<BizException>(() => Bus.Send(new GarroRa.Commands.Apis.Mb.GetNodeCommand { Id = 999 }));
            Assert.Contains("999", ex.Message);
        }
    }
}
