/*
 * Turns bus commands into calls on one project's HTTP client API and writes the replies back onto
 * the same command objects for the sender to read. Most Handle methods follow the same path: build
 * a new token-bearing ApiRequest, form the URL from the per-project base plus a route constant
 * from ApiPaths, and either send a GET with ids in the query string or POST a JSON body built from
 * one of the private ApiModels shapes. Replies are deserialized into ApiModels or client models,
 * then copied field by field into the command's Return* properties, with enum fields cast between
 * int and the client enums. The archive-category list is the only server data kept between calls.
 * Every other command goes to the server each time. The constructor fixes the base URL and token
 * that every later call uses, so it must complete before any handler runs.
 */
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using GarroRa.Commands.Apis.Axis;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Mb;
using GarroRa.Commands.Apis.Signature;
using GarroRa.Commands.Apis.SelfMbs;
using GarroRa.Commands.Apis.SpaceSelfExample;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Apis.Wbs;
using GarroRa.Commands.TablePackage;
using GarroRa.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace GarroRa.Handlers
{
    /// <summary>
    /// One class implements ICommandHandler for every command listed, so a single instance, bound
    /// to one project, site and token, serves all of them. Supporting a new command means adding it
    /// to this list and writing a matching Handle overload, usually with a route in ApiPaths and a
    /// request shape in ApiModels.
    /// </summary>
    internal class ApiHandlers : ICommandHandler<LogoutCommand>, 
        ICommandHandler<SaveLinkSettingsCommand>,
        ICommandHandler<GetLinkSettingsCommand>,
        ICommandHandler<GetTempFileUploadInfoCommand>,
        ICommandHandler<GetFileUrlCommand>,
        ICommandHandler<GetFileUrl2Command>,
        ICommandHandler<ReportCommand>,
        ICommandHandler<GetGlobalSettingsCommand>,
        ICommandHandler<DeleteLoginLogCommand>,
        ICommandHandler<AddInfoCommand>,
        ICommandHandler<AddAttachmentCommand>,
        ICommandHandler<AddFolderCommand>,
        ICommandHandler<GetInfosCommand>,
        ICommandHandler<GetFoldersCommand>,
        ICommandHandler<TrashCommand>,
        ICommandHandler<DeleteFolderCommand>,
        ICommandHandler<UpdateCellCommand>,
        ICommandHandler<UpdateTitleCommand>,
        ICommandHandler<UpdatePrintStateCommand>,
        ICommandHandler<UpdateCellStateCommand>,
        ICommandHandler<UpdateFolderNameCommand>,
        ICommandHandler<RemoveCellCommand>,
        ICommandHandler<AddPackageCommand>,
        ICommandHandler<DeletePackageCommand>,
        ICommandHandler<GetInfoPackagesCommand>,
        ICommandHandler<UpdatePackageNameCommand>,
        ICommandHandler<MoveInfoCommand>,
        ICommandHandler<UpdateFolderSortNosCommand>,
        ICommandHandler<RemovePackageItemCommand>,
        ICommandHandler<AddPackageItemCommand>,
        ICommandHandler<UpdateInfoSortNosCommand>,
        ICommandHandler<UpdateInfoSerialNumbersCommand>,
        ICommandHandler<UpdateInfoSerialNumberCommand>,
        ICommandHandler<UpdatePackageItemSortNosCommand>,
        ICommandHandler<UpdatePackageSortNosCommand>,
        ICommandHandler<GetProjectMbsCommand>,
        ICommandHandler<GetNodeCommand>,
        ICommandHandler<GetMbCellFileUrlCommand>,
        ICommandHandler<GetXmlTemplateCommand>,
        ICommandHandler<GetAllowStructedCommand>,
        ICommandHandler<AddNodeCommand>,
        ICommandHandler<DeleteNodeCommand>,
        ICommandHandler<GetNodesCommand>,
        ICommandHandler<UpdateNodeCellCommand>,
        ICommandHandler<UpdateNodeInfoCommand>,
        ICommandHandler<UpdateNodeSortCommand>,
        ICommandHandler<GetBaoYanDanListCommand>,
        ICommandHandler<AddBaoYanDanCommand>,
        ICommandHandler<UpdateBaoYanDanCellCommand>,
        ICommandHandler<UpdateBaoYanDanSortCommand>,
        ICommandHandler<UpdateBaoYanDanInfoCommand>,
        ICommandHandler<DeleteBaoYanDanCommand>,
        ICommandHandler<GetAxesCommand>,
        ICommandHandler<AddAxisCommand>,
        ICommandHandler<DeleteAxisCommand>,
        ICommandHandler<UpdateAxisItemsCommand>,
        ICommandHandler<AddTablePackageCommand>,
        ICommandHandler<BatchAddTablePackageCommand>,
        ICommandHandler<DeleteTablePackageCommand>,
        ICommandHandler<GetAllTablePackageCommand>,
        ICommandHandler<UpdateTablePackageNameCommand>,
        ICommandHandler<UpdateTablePackageSortNosCommand>,
        ICommandHandler<UpdateBaoYanDateCommand>,
        ICommandHandler<SubmitInfoCommand>,
        ICommandHandler<CompareTablePackageCommand>,
        ICommandHandler<GetSignatureAuthCommand>,
        ICommandHandler<GetCompanysCommand>,
        ICommandHandler<GetSignSettingCommand>,
        ICommandHandler<GetArchiveCategoriesCommand>,
        ICommandHandler<SetSignSettingCommand>,
        ICommandHandler<GetSubmittableStatusCommand>,
        ICommandHandler<SubmitSignCommand>,
        ICommandHandler<GetPlannedCompletionDateCommand>,
        ICommandHandler<UpdatePlannedCompletionDateCommand>,
        ICommandHandler<GetOtherProjectSelfMbNodesCommand>,
        ICommandHandler<CopySeletedSelfMbsCommand>,
        ICommandHandler<UpTablePackageCommand>,
        ICommandHandler<DownTablePackageCommand>,
        ICommandHandler<UpGradeTablePackageCommand>,
        ICommandHandler<DownGradeTablePackageCommand>,
        ICommandHandler<TurnRootHiddenCommand>,
        ICommandHandler<GetMbPackageInfoCommand>,
        ICommandHandler<GetSpaceSelfExampleListCommand>,
        ICommandHandler<AddSpaceSelfExampleCommand>,
        ICommandHandler<DeleteSpaceSelfExampleCommand>,
        ICommandHandler<SetBatchPlannedCompletionDateCommand>,
        ICommandHandler<GetTablePackageVersionCommand>,
        ICommandHandler<UpSelfMbCommand>,
        ICommandHandler<DownSelfMbCommand>,
        ICommandHandler<UpGradeSelfMbCommand>,
        ICommandHandler<DownGradeSelfMbCommand>,
        ICommandHandler<UpBaoYanDanCommand>,
        ICommandHandler<DownBaoYanDanCommand>,
        ICommandHandler<UpGradeBaoYanDanCommand>,
        ICommandHandler<DownGradeBaoYanDanCommand>,
        ICommandHandler<GetOtherProjectBaoYanDanNodesCommand>,
        ICommandHandler<CopySeletedBanYanDansCommand>,
        ICommandHandler<GetWbsNodesCommand>,
        ICommandHandler<GetWbsVersionCommand>,
        ICommandHandler<DeleteNodesCommand>,
        ICommandHandler<AddInfoNodesCommand>,
        ICommandHandler<AddFolderNodesCommand>,
        ICommandHandler<UpdateNodeNameCommand>,
        ICommandHandler<UpdateSortNosCommand>,
        ICommandHandler<UpdateNodesGradeCommand>
    {
        // Base URL that always ends in '/', built once in the constructor; route constants carry
        // no leading slash and are appended directly. Example: siteUrl S and projectId 42 give
        // S/clientApi/42/, so LogoutCommand targets S/clientApi/42/common/logout.
        private readonly string _apiUrl;
        private ICommandSender _commandSender;
        private IEventPublisher _eventPublisher;
        private ILogFactory _logFactory;
        private ILog _log;
        // Token handed to every ApiRequest. Nothing in this class assigns it after the
        // constructor, so all calls made by one instance use the same token.
        private string _tokenId;

        // Every handler builds a fresh request that carries the token captured at construction. A
        // token change therefore needs a new ApiHandlers instance.
        private ApiRequest CreateApiRequestWithToken()
        {
            // A new ApiRequest is built per call, so handlers never share request state with one
            // another.
            return new ApiRequest(_tokenId);
        }

        // Cache for GetArchiveCategoriesCommand. Null means the list has not been fetched yet.
        // Once the field is assigned, this class never sets it back to null, so the cache lasts as
        // long as the instance.
        private List<GarroRa.Models.ArchiveCategoryModel> _archiveCategories = null;

        // projectId is fixed into the base URL here, so every route this instance calls is scoped
        // to that project. Commands that name another project, such as GetFileUrl2Command or
        // GetOtherProjectSelfMbNodesCommand, pass that id as an extra query value on top of this
        // route.
        public ApiHandlers(long projectId, ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory, string siteUrl, string tokenId)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _logFactory = logFactory;
            _log = logFactory.Create<ApiHandlers>();
            // The format inserts its own '/' between siteUrl and "clientApi", so a siteUrl that
            // already ends in '/' produces '//' in every URL this instance builds.
            _apiUrl = $"{siteUrl}/clientApi/{projectId}/";
            _tokenId = tokenId;
        }

        // Sends a GET with no query values and reads no reply body. The command itself carries no
        // data.
        public void Handle(LogoutCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.Get(_apiUrl + ApiPaths.Commons.Logout, null);
        }

        // Posts the whole LinkAndSettings dictionary for one unit project in a single body. No
        // reply is read, so the command receives no result and only an exception from the request
        // would signal a failure.
        public void Handle(SaveLinkSettingsCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.Commons.SaveLinkSettings,
                new ApiModels.Commons.SaveLinkSettingsModel
                {
                    UnitProjectId = command.UnitProjectId,
                    LinkAndSettings = command.LinkAndSettings
                });
        }

        // Reads back the same string-to-string dictionary shape that SaveLinkSettingsCommand
        // posts. The unit project id is formatted into the query string as is, without encoding.
        public void Handle(GetLinkSettingsCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Commons.GetLinkSettings, command.UnitProjectId);
            command.ReturnLinkAndSettings = req.Get<Dictionary<string, string>>(apiUrl, null);
        }
        // No query values are sent. The reply is deserialized straight into the command's own
        // nested model, so that model's property names must match the server's JSON fields.
        public void Handle(GetGlobalSettingsCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Commons.GetGlobalSettings;
            command.ReturnSettings = req.Get<GetGlobalSettingsCommand.GetGlobalSettingsModel>(apiUrl, null);
        }
        // A GET with no query values. Nothing is read from the reply, so the caller only learns of
        // a failure through an exception from the request.
        public void Handle(DeleteLoginLogCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.Get(_apiUrl + ApiPaths.Commons.DeleteLoginLog, null);
        }

        // Asks the server for upload details for one file, identified by name and byte length.
        // Example: FileName "a b.txt" is encoded by UrlEncode as "a+b.txt" before it is placed in
        // the query string.
        public void Handle(GetTempFileUploadInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The file name is URL-encoded as UTF-8 because it may hold spaces, '&' or non-ASCII
            // characters that would otherwise break the query string. The length is numeric and is
            // sent as is.
            var apiUrl = string.Format("{0}{1}?fileName={2}&fileLength={3}", _apiUrl, ApiPaths.Commons.GetTempFileUploadInfo, System.Web.HttpUtility.UrlEncode(command.FileName,System.Text.Encoding.UTF8), command.FileLength);
            // The reply model lives in ApiModels.Commons; its three string fields are the only
            // data the command receives.
            var m = req.Get<ApiModels.Commons.GetTempFileUploadInfoModel>(apiUrl, null);
            // Only the three upload fields are copied across, so the caller never sees the API
            // model type.
            command.ReturnResult = new GetTempFileUploadInfoCommand.ResultModel
            {
                Authorization = m.Authorization,
                PutUrl = m.PutUrl,
                FilePath = m.FilePath,
            };
        }

        // The reply body is deserialized as a plain string and stored unchanged as the file URL.
        // fileId is formatted into the query without encoding.
        public void Handle(GetFileUrlCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?fileId={2}", _apiUrl, ApiPaths.Commons.GetFileUrl, command.FileId);
            var url = req.Get<string>(apiUrl, null);
            command.ReturnFileUrl = url;
        }

        // Works like GetFileUrlCommand, but also sends the file's own project id as fileProjectId.
        // That id comes from the command and can differ from the project fixed in _apiUrl.
        public void Handle(GetFileUrl2Command command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?fileId={2}&fileProjectId={3}", _apiUrl, ApiPaths.Commons.GetFileUrl2, command.FileId, command.ProjectId);
            var url = req.Get<string>(apiUrl, null);
            command.ReturnFileUrl = url;
        }

        // Sends the client's request index and receives a list of commands, each with a code and a
        // parameter string, which are copied into ReportCommand.CommandInfo items.
        public void Handle(ReportCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Commons.ReportUrl;
            var dict = new Dictionary<string, string>();
            // The index is sent as a query value built from the dictionary, not spliced into the
            // URL by hand.
            dict.Add("clientRequestIndex", command.ClientRequestIndex.ToString());
            // Here the query value is passed as a dictionary through ApiRequest.Get, while the
            // other GET handlers in this class build their query strings by hand.
            var list = req.Get<List<ApiModels.Commons.ClientCommand>>(apiUrl, dict);
            // When the server returns null, ReturnCommandInfos keeps its previous value instead of
            // being set to null or empty.
            if (list != null)
            {
                // Items keep the server's order. CommandCode and CommandParameter are copied as
                // raw strings; nothing here parses or checks them.
                command.ReturnCommandInfos = list?.Mapping(m => new ReportCommand.CommandInfo
                {
                    CommandCode = m.CommandCode,
                    CommandParameter = m.CommandParameter
                });
            }
        }

        // Same pattern as GetFileUrlCommand, keyed by cellInfoId. The reply string is stored
        // without any change.
        public void Handle(GetMbCellFileUrlCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?cellInfoId={2}", _apiUrl, ApiPaths.Commons.GetMbCellFileUrl, command.CellInfoId);
            var url = req.Get<string>(apiUrl, null);
            command.ReturnCellFileUrl = url;
        }

        // The reply string goes to ReturnTemplate unchanged. The local name url does not affect
        // what is stored.
        public void Handle(GetXmlTemplateCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?xmlTemplateId={2}", _apiUrl, ApiPaths.Commons.GetXmlTemplate, command.TemplateId);
            var url = req.Get<string>(apiUrl, null);
            command.ReturnTemplate = url;
        }

        // Unwraps the single AllowStructed flag from the reply model, so the command receives a
        // bool rather than the wrapper.
        public void Handle(GetAllowStructedCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Commons.GetAllowStructed;
            var m = req.Get<ApiModels.Commons.GetAllowStructedModel>(apiUrl, null);
            command.ReturnResult = m.AllowStructed;
        }

        // Unlike most readers here, the reply is deserialized straight into the client's
        // MbNodeModel, so that model's property names must match the server's JSON.
        public void Handle(GetNodeCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The node is deserialized straight into MbNodeModel, and the id goes into the query
            // string.
            command.ReturnNode =
                req.Get<MbNodeModel>($"{_apiUrl}{ApiPaths.Commons.GetNode}" + $"?nodeId={command.Id}", null);
        }
        // No query values are sent. The reply list is deserialized straight into client MbModel
        // objects, with no mapping step.
        public void Handle(GetProjectMbsCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Commons.GetProjectMbs;
            command.ReturnMbs = req.Get<List<MbModel>>(apiUrl, null);
        }

        // The route constant GetMbPackageInfo points at "mb/getMbInfo". The reply goes straight
        // into the command's nested MbPackageInfoModel.
        public void Handle(GetMbPackageInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            command.ReturnMbPackageInfo =
                req.Get<GetMbPackageInfoCommand.MbPackageInfoModel>(
                    $"{_apiUrl}{ApiPaths.Commons.GetMbPackageInfo}" + $"?mbNodeId={command.MbNodeId}", null);
        }

        // Creates one info record in a single post. The request carries up to three cell file
        // paths, plus the folder, template id, order and serial number chosen by the caller.
        public void Handle(AddInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The reply's TableCellFileId is a non-nullable long, so a reply that omits it would
            // deserialize as 0 rather than null.
            var m = req.PostAsJson<ApiModels.Infos.AddInfoModel, ApiModels.Infos.AddResultModel>(_apiUrl + ApiPaths.Infos.AddInfo, new ApiModels.Infos.AddInfoModel
            {
                BaoYanCellFilePath = command.BaoYanCellFilePath,
                Title = command.Title,
                FolderId = command.FolderId,
                MbId = command.MbId,
                OfficialMb = command.OfficialMb,
                UnitProjectId = command.UnitProjectId,
                SortNo = command.SortNo,
                SerialNumber = command.SerialNumber,
                TableCellFilePath = command.TableCellFilePath,
                YuanShiCellFilePath = command.YuanShiCellFilePath,
            });
            // The nullable BaoYan and YuanShi file ids pass through unchanged. Null means that
            // cell file was not created.
            command.ReturnResult = new AddInfoCommand.ResultModel
            {
                BaoYanCellFileId = m.BaoYanCellFileId,
                Id = m.Id,
                TableCellFileId = m.TableCellFileId,
                YuanShiCellFileId = m.YuanShiCellFileId,
            };
        }

        // No reply is read, so the caller gets no attachment id back. Type is an int in the
        // request model and is assigned from the command without a cast.
        public void Handle(AddAttachmentCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.AddAttachmentModel>(_apiUrl + ApiPaths.Infos.AddAttachment, new ApiModels.Infos.AddAttachmentModel
            {
                InfoId = command.InfoId,
                FileName = command.FileName,
                FilePath = command.FilePath,
                Title = command.Title,
                Type = command.Type,
            });
        }

        // Only the new folder's Id is taken from the reply. The caller picks SortNo; nothing here
        // checks whether it clashes with an existing folder's number.
        public void Handle(AddFolderCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Infos.AddFolderModel, ApiModels.Infos.AddFolderResultModel>(_apiUrl + ApiPaths.Infos.AddFolder, new ApiModels.Infos.AddFolderModel
            {
                Name = command.Name,
                MbNodeId = command.MbNodeId,
                OfficialMb = command.OfficialMb,
                UnitProjectId = command.UnitProjectId,
                SortNo = command.SortNo
            });
            command.ReturnId = m.Id;
        }

        // Maps every field of each info into InfoModel in server order, including Printed, State
        // and HasAttachment. The reply list is passed to Mapping directly, without the '?.' that
        // GetFoldersCommand uses.
        public void Handle(GetInfosCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Infos.GetInfos, command.UnitProjectId);
            var list = req.Get<List<ApiModels.Infos.GetInfosModel>>(apiUrl, null);
            command.ReturnInfos = list.Mapping(m => new InfoModel
            {
                Id = m.Id,
                BaoYanCellFileId = m.BaoYanCellFileId,
                FolderId = m.FolderId,
                MbNodeId = m.MbNodeId,
                OfficialMb = m.OfficialMb,
                SortNo = m.SortNo,
                TableCellFileId = m.TableCellFileId,
                Title = m.Title,
                YuanShiCellFileId = m.YuanShiCellFileId,
                SerialNumber = m.SerialNumber,
                Printed = m.Printed,
                State = m.State,
                HasAttachment = m.HasAttachment,
            });
        }

        // Same query shape as GetInfosCommand. The folders come back as a separate list, so
        // callers match infos to folders through each info's FolderId.
        public void Handle(GetFoldersCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Infos.GetFolders, command.UnitProjectId);
            var list = req.Get<List<ApiModels.Infos.FolderModel>>(apiUrl, null);
            // A null list from the server yields null ReturnFolders rather than an empty list.
            command.ReturnFolders = list?.Mapping(m => new FolderModel
            {
                Id = m.Id,
                MbNodeId = m.MbNodeId,
                OfficialMb = m.OfficialMb,
                Name = m.Name,
                SortNo = m.SortNo
            });
        }

        // Sends only the info id as a query value on a GET; TrashModel is not used for this
        // request. No reply is read.
        public void Handle(TrashCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?id={2}", _apiUrl, ApiPaths.Infos.Trash, command.Id);
            req.Get(apiUrl, null);
        }

        // Same GET-with-id pattern as TrashCommand, but on the folder route. What happens to infos
        // inside the folder is decided by the server.
        public void Handle(DeleteFolderCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?id={2}", _apiUrl, ApiPaths.Infos.DeleteFolder, command.Id);
            req.Get(apiUrl, null);
        }

        // Sends the info id, the new cell file path and the InfoCellFileType value together. The
        // server returns the id of the stored cell file, which becomes ReturnCellFileId.
        public void Handle(UpdateCellCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Infos.UpdateCellModel, ApiModels.Infos.UpdateCellResultModel>(_apiUrl + ApiPaths.Infos.UpdateCell, new ApiModels.Infos.UpdateCellModel
            {
                InfoId = command.InfoId,
                CellFilePath = command.CellFilePath,
                CellFileType = command.CellFileType
            });
            command.ReturnCellFileId = m.CellFileId;
        }

        // Uses the same InfoId and CellFileType pair as UpdateCellCommand, but sends no path and
        // reads no reply.
        public void Handle(RemoveCellCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.RemoveCellModel>(_apiUrl + ApiPaths.Infos.RemoveCell, new ApiModels.Infos.RemoveCellModel
            {
                InfoId = command.InfoId,
                CellFileType = command.CellFileType,
            });
        }

        // Sends only the id and the new title; no other info field is touched by this post.
        public void Handle(UpdateTitleCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateTitleModel>(_apiUrl + ApiPaths.Infos.UpdateTitle, new ApiModels.Infos.UpdateTitleModel
            {
                Id = command.Id,
                Title = command.Title,
            });
        }

        // The Printed flag is sent as the caller gives it, so this call can set the flag either to
        // true or to false.
        public void Handle(UpdatePrintStateCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdatePrintStateModel>(_apiUrl + ApiPaths.Infos.UpdatePrintState, new ApiModels.Infos.UpdatePrintStateModel
            {
                Id = command.Id,
                Printed = command.Printed,
            });
        }

        // State uses the client's InfoState enum in both the request here and the GetInfos reply,
        // so both directions serialize the same way.
        public void Handle(UpdateCellStateCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateCellStateModel>(_apiUrl + ApiPaths.Infos.UpdateCellState, new ApiModels.Infos.UpdateCellStateModel
            {
                Id = command.Id,
                State = command.State,
            });
        }

        // Renames one folder by id; no reply is read.
        public void Handle(UpdateFolderNameCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateFolderNameModel>(_apiUrl + ApiPaths.Infos.UpdateFolderName, new ApiModels.Infos.UpdateFolderNameModel
            {
                Id = command.Id,
                Name = command.Name,
            });
        }

        // Creates a package together with its initial InfoIds in one request. Only the new package
        // Id comes back; ids for the package's items are not returned, unlike
        // AddPackageItemCommand.
        public void Handle(AddPackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Infos.AddPackageModel, ApiModels.Infos.AddPackageResultModel>(_apiUrl + ApiPaths.Infos.AddPackage, new ApiModels.Infos.AddPackageModel
            {
                Name = command.Name,
                InfoIds = command.InfoIds,
                TablePackageId = command.TablePackageId,
                UnitProjectId = command.UnitProjectId,
                SortNo = command.SortNo
            });
            command.ReturnId = m.Id;
        }

        // Deletes by id through a GET query. The command receives no result.
        public void Handle(DeletePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?id={2}", _apiUrl, ApiPaths.Infos.DeletePackage, command.Id);
            req.Get(apiUrl, null);
        }

        // Produces a two-level result: packages in server order, each with its own mapped list of
        // (InfoId, SortNo) items.
        public void Handle(GetInfoPackagesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Infos.GetInfoPackages, command.UnitProjectId);
            var list = req.Get<List<ApiModels.Infos.GetInfoPackagesModel>>(apiUrl, null);
            // m.Items is mapped without '?.', unlike the Items mapping in
            // GetAllTablePackageCommand.
            command.ReturnList = list.Mapping(m => new InfoPackageModel
            {
                Id = m.Id,
                Name = m.Name,
                TablePackageId = m.TablePackageId,
                SortNo = m.SortNo,
                Items = m.Items.Mapping(s => new InfoPackageModel.ItemModel
                {
                    InfoId = s.InfoId,
                    SortNo = s.SortNo
                })
            });
        }

        // Renames one package by id; no reply is read.
        public void Handle(UpdatePackageNameCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdatePackageNameModel>(_apiUrl + ApiPaths.Infos.UpdatePackageName, new ApiModels.Infos.UpdatePackageNameModel
            {
                Id = command.Id,
                Name = command.Name,
            });
        }

        // The route comes from the TablePackages group, while the request shape is
        // ApiModels.Infos.UpdateBaoYanDateModel. BaoYanDate is nullable, so a null date is posted
        // as is.
        public void Handle(UpdateBaoYanDateCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateBaoYanDateModel>(_apiUrl + ApiPaths.TablePackages.UpdateBaoYanDate, new ApiModels.Infos.UpdateBaoYanDateModel
            {
                InfoId = command.InfoId,
                BaoYanDate=command.BaoYanDate,
            });
        }

        // Sends the info id, the target FolderId (which may be null) and NewSortNo together in one
        // post; no reply is read.
        public void Handle(MoveInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.MoveInfoModel>(_apiUrl + ApiPaths.Infos.MoveInfo, new ApiModels.Infos.MoveInfoModel
            {
                Id = command.Id,
                FolderId = command.FolderId,
                NewSortNo = command.NewSortNo,
            });
        }

        // FolderIdAndSortNos maps folder id to sort number, for example {5: 1, 9: 2}. The
        // dictionary is sent whole with the unit project id, so only the folders it lists are
        // included in the request.
        public void Handle(UpdateFolderSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateFolderSortNosModel>(_apiUrl + ApiPaths.Infos.UpdateFolderSortNos, new ApiModels.Infos.UpdateFolderSortNosModel
            {
                FolderIdAndSortNos = command.FolderIdAndSortNos,
                UnitProjectId = command.UnitProjectId,
            });
        }

        public void Handle(RemovePackageItemCommand command)
        {
            var req = CreateApiRequestWithToken();
            // Both ids are sent as query values on a GET. They are numeric, so they are not
            // encoded.
            var apiUrl = _apiUrl + ApiPaths.Infos.RemovePackageItem + $"?packageId={command.PackageId}&infoId={command.InfoId}";
            req.Get(apiUrl, null);
        }

        // The returned Id is the new item's own id, separate from InfoId.
        // UpdatePackageItemSortNosCommand keys its dictionary by item id, as its ItemIdAndSortNos
        // name shows.
        public void Handle(AddPackageItemCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Infos.AddPackageItemModel, ApiModels.Infos.AddPackageItemResultModel>(_apiUrl + ApiPaths.Infos.AddPackageItem, new ApiModels.Infos.AddPackageItemModel
            {
                PackageId = command.PackageId,
                InfoId = command.InfoId,
                SortNo = command.SortNo
            });
            command.ReturnItemId = m.Id;
        }

        // Same dictionary shape as the folder sort update, keyed by info id instead of folder id.
        public void Handle(UpdateInfoSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateInfoSortNosModel>(_apiUrl + ApiPaths.Infos.UpdateInfoSortNos, new ApiModels.Infos.UpdateInfoSortNosModel
            {
                InfoIdAndSortNos = command.InfoIdAndSortNos,
                UnitProjectId = command.UnitProjectId,
            });
        }

        // Batch form of the serial-number update: InfoIdAndSerialNumbers maps info id to serial
        // number and is posted with the unit project id.
        public void Handle(UpdateInfoSerialNumbersCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdateInfoSerialNumbersModel>(_apiUrl + ApiPaths.Infos.UpdateInfoSerialNumbers, new ApiModels.Infos.UpdateInfoSerialNumbersModel
            {
                InfoIdAndSerialNumbers = command.InfoIdAndSerialNumbers,
                UnitProjectId = command.UnitProjectId
            });
        }

        public void Handle(UpdateInfoSerialNumberCommand command)
        {
            // A single serial-number change is sent through the batch endpoint as a one-entry
            // dictionary, so both commands share one server route and one payload shape.
            var c = new UpdateInfoSerialNumbersCommand
            {
                UnitProjectId = command.UnitProjectId,
                InfoIdAndSerialNumbers =
                new Dictionary<long, int>()
            };
            // Dictionary.Add is safe here because the dictionary was just created and holds only
            // this one key.
            c.InfoIdAndSerialNumbers.Add(command.InfoId, command.SerialNumber);
            // The batch handler creates its own ApiRequest, so this method does not build one
            // itself.
            this.Handle(c);
        }

        // Keys are item ids within the given package, and values are the new sort numbers.
        public void Handle(UpdatePackageItemSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdatePackageItemSortNosModel>(_apiUrl + ApiPaths.Infos.UpdatePackageItemSortNos, new ApiModels.Infos.UpdatePackageItemSortNosModel
            {
                ItemIdAndSortNos = command.ItemIdAndSortNos,
                PackageId = command.PackageId
            });
        }

        // Reorders whole packages within the unit project; the key is a package id, not an item
        // id.
        public void Handle(UpdatePackageSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Infos.UpdatePackageSortNosModel>(_apiUrl + ApiPaths.Infos.UpdatePackageSortNos, new ApiModels.Infos.UpdatePackageSortNosModel
            {
                PackageIdAndSortNos = command.PackageIdAndSortNos,
                UnitProjectId = command.UnitProjectId
            });
        }

        // Submits several infos in one post by id list; no reply is read, so the caller cannot
        // tell which ids were accepted.
        public void Handle(SubmitInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.Infos.SubmitInfo, new ApiModels.Infos.SubmitInfoModel
            {
                InfoIds = command.InfoIds,
                UnitProjectId = command.UnitProjectId
            });
        }

        // NodeType is sent as the int value of its enum and ParentNodeId may be null. The reply
        // gives the node id and a cell file id, which is nullable.
        public void Handle(AddNodeCommand command)
        {
            var req = CreateApiRequestWithToken();
            var resultModel = req.PostAsJson<ApiModels.SelfMbs.AddNodeModel, ApiModels.SelfMbs.AddNodeResultModel>(
                _apiUrl + ApiPaths.SelfMb.AddNode, new ApiModels.SelfMbs.AddNodeModel
                {
                    Title = command.Title,
                    TableName = command.TableName,
                    TableNumber = command.TableNumber,
                    NodeType = (int)command.NodeType,
                    ParentNodeId = command.ParentNodeId,
                    SortNo = command.SortNo,
                    CellFilePath = command.CellFilePath
                });
            // A null reply is turned into a BizException, so callers get a business error instead
            // of a NullReferenceException when reading Id.
            if (resultModel == null)
            {
                throw new BizException("新增节点返回数据为空");
            }
            command.ReturnResult = new AddNodeCommand.ResultModel
            {
                Id = resultModel.Id,
                CellFileId = resultModel.CellFileId
            };
        }

        // Deletes one node by id through a GET query. What happens to its children is decided by
        // the server.
        public void Handle(DeleteNodeCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.SelfMb.DeleteNode + $"?id={command.NodeId}";
            req.Get(apiUrl, null);
        }

        // Reads every node in one list with no query values, so any tree structure has to be
        // rebuilt by callers from ParentNodeId and SortNo.
        public void Handle(GetNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var list = req.Get<List<ApiModels.SelfMbs.NodeModel>>(_apiUrl + ApiPaths.SelfMb.GetNodes, null);
            // A null list from the server yields null ReturnNodes rather than an empty list.
            // NodeType is cast from the server's int to the enum.
            command.ReturnNodes = list?.Mapping(m => new SelfMbNodeModel
            {
                Id = m.Id,
                CellFileId = m.CellFileId,
                NodeType = (MbNodeType)m.NodeType,
                ParentNodeId = m.ParentNodeId,
                SortNo = m.SortNo,
                TableName = m.TableName,
                TableNumber = m.TableNumber,
                Title = m.Title,
            });
        }

        // Replaces a node's cell file by uploading a new path and returns the new cell file id.
        public void Handle(UpdateNodeCellCommand command)
        {
            var req = CreateApiRequestWithToken();
            var resultModel = req.PostAsJson<ApiModels.SelfMbs.UpdateNodeCellModel, ApiModels.SelfMbs.UpdateNodeCellResultModel>(
                _apiUrl + ApiPaths.SelfMb.UpdateNodeCell, new ApiModels.SelfMbs.UpdateNodeCellModel
                {
                    Id = command.Id,
                    CellFilePath = command.CellFilePath
                });
            // A null reply is turned into a BizException before CellFileId is read.
            if (resultModel == null)
            {
                throw new BizException("更新表格返回数据为空");
            }
            command.ReturnCellFileId = resultModel.CellFileId;
        }

        // Changes title, table name, table number and node type in one post. Parent and sort
        // number are not part of this model, so they are left as they were.
        public void Handle(UpdateNodeInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.UpdateNodeInfoModel>(_apiUrl + ApiPaths.SelfMb.UpdateNodeInfo,
                new ApiModels.SelfMbs.UpdateNodeInfoModel
                {
                    Id = command.Id,
                    Title = command.Title,
                    TableName = command.TableName,
                    TableNumber = command.TableNumber,
                    NodeType = (int)command.NodeType
                });
        }

        // Only the ids listed in IdAndSortNos are sent. Unlike the Infos sort updates, no unit
        // project id goes with them.
        public void Handle(UpdateNodeSortCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.UpdateNodeSortModel>(_apiUrl + ApiPaths.SelfMb.UpdateNodeSort,
                new ApiModels.SelfMbs.UpdateNodeSortModel
                {
                    IdAndSortNos = command.IdAndSortNos
                });
        }

        // UpSelfMb, DownSelfMb, UpGradeSelfMb and DownGradeSelfMb each post only the node id to
        // their own route. Because no target position is sent, the server works out the new
        // position, and nothing is read back.
        public void Handle(UpSelfMbCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.UpSelfMbModel>(_apiUrl + ApiPaths.SelfMb.UpSelfMb,
                new ApiModels.SelfMbs.UpSelfMbModel
                {
                    SelfMbId = command.SelfMbId
                });
        }

        public void Handle(DownSelfMbCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.DownSelfMbModel>(_apiUrl + ApiPaths.SelfMb.DownSelfMb,
                new ApiModels.SelfMbs.DownSelfMbModel
                {
                    SelfMbId = command.SelfMbId
                });
        }

        public void Handle(UpGradeSelfMbCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.UpGradeSelfMbModel>(_apiUrl + ApiPaths.SelfMb.UpGradeSelfMb,
                new ApiModels.SelfMbs.UpGradeSelfMbModel
                {
                    SelfMbId = command.SelfMbId
                });
        }

        public void Handle(DownGradeSelfMbCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.SelfMbs.DownGradeSelfMbModel>(_apiUrl + ApiPaths.SelfMb.DownGradeSelfMb,
                new ApiModels.SelfMbs.DownGradeSelfMbModel
                {
                    SelfMbId = command.SelfMbId
                });
        }

        // Command items are mapped one by one into the request's ItemModel. TBTablePackageId and
        // ParentId are nullable and sent as given, and only the new Id is read from the reply.
        public void Handle(AddTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.TablePackages.AddModel, ApiModels.TablePackages.AddResultModel>(_apiUrl + ApiPaths.TablePackages.Add, new ApiModels.TablePackages.AddModel
            {
                TBTablePackageId = command.TBTablePackageId,
                ParentId = command.ParentId,
                Descript = command.Descript,
                Name = command.Name,
                Items = command.Items.Mapping(s => new ApiModels.TablePackages.AddModel.ItemModel
                {
                    MbFolderName = s.MbFolderName,
                    MbNodeId = s.MbNodeId,
                    OfficialMb = s.OfficialMb,
                }),
                SortNo = command.SortNo
            });
            command.ReturnId = m.Id;
        }

        // The whole package tree is built in memory before the single post, so an exception during
        // mapping means nothing is sent at all.
        public void Handle(BatchAddTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            var model = new ApiModels.TablePackages.BatchAddModel
            {
                Packages = new List<ApiModels.TablePackages.BatchAddModel.PackageModel>()
            };
            // The delegate is declared as null first so the lambda can call itself for child
            // packages. A single combined declaration could not refer to itself.
            XFunc<ApiModels.TablePackages.BatchAddModel.PackageModel, GarroRa.Commands.Apis.TablePackages.BatchAddTablePackageCommand.PackageModel> itemMappingFunc = null;
            // XFunc's type arguments list the result type first and the input type second, as this
            // lambda shows: it takes a command PackageModel and returns an API PackageModel.
            itemMappingFunc = (item) =>
            {
                // Each package's Items are mapped as a flat list; nesting is carried only through
                // ChildPackages.
                var m = new ApiModels.TablePackages.BatchAddModel.PackageModel
                {
                    Descript = item.Descript,
                    Name = item.Name,
                    TBTablePackageId = item.TBTablePackageId,
                    Items = item.Items.Mapping(s => new ApiModels.TablePackages.BatchAddModel.ItemModel
                    {
                        MbFolderName = s.MbFolderName,
                        MbNodeId = s.MbNodeId,
                        OfficialMb = s.OfficialMb,
                    })
                };
                // A null or empty ChildPackages leaves m.ChildPackages null rather than an empty
                // list, so leaf packages serialize without children. The recursion is depth-first
                // and keeps the caller's child order.
                if (item.ChildPackages?.Count > 0)
                {
                    m.ChildPackages = new List<ApiModels.TablePackages.BatchAddModel.PackageModel>();
                    foreach (var i in item.ChildPackages)
                    {
                        // Example: A with child B, and B with child C, maps to A'.ChildPackages =
                        // [B'] and B'.ChildPackages = [C']. C'.ChildPackages stays null because C
                        // has no children.
                        m.ChildPackages.Add(itemMappingFunc(i));
                    }
                }
                return m;
            };
            // Top-level packages keep the caller's order. Unlike AddTablePackageCommand, no SortNo
            // is sent, so any ordering is left to the server.
            foreach (var p in command.Packages)
            {
                model.Packages.Add(itemMappingFunc(p));
            }

            // The whole tree is posted in one request, and no ids come back to the caller.
            req.PostAsJson<ApiModels.TablePackages.BatchAddModel>(_apiUrl + ApiPaths.TablePackages.BatchAdd, model);
        }

        // Both the package id and UserId travel in the JSON body rather than in a query string; no
        // reply is read.
        public void Handle(DeleteTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.TablePackages.DeleteModel>(_apiUrl + ApiPaths.TablePackages.Delete, new ApiModels.TablePackages.DeleteModel
            {
                Id = command.Id,
                UserId = command.UserId,
            });
        }

        // Returns all packages as one flat list. ParentId links each package to its parent, so
        // callers rebuild the hierarchy themselves.
        public void Handle(GetAllTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.TablePackages.GetAll;
            var list = req.Get<List<ApiModels.TablePackages.GetAllModel>>(apiUrl, null);
            command.ReturnList = list.Mapping(m => new TablePackageModel
            {
                Id = m.Id,
                Name = m.Name,
                Descript = m.Descript,
                DBTablePackageId = m.DBTablePackageId,
                ParentId = m.ParentId,
                SortNo = m.SortNo,
                IsHidden = m.IsHidden,
                Items = m.Items?.Mapping(m2 => new TablePackageItemModel
                {
                    OfficialMb = m2.OfficialMb,
                    MbNodeId = m2.MbNodeId,
                    MbFolderName = m2.MbFolderName
                }),
                PlannedCompletionDate=m.PlannedCompletionDate,
            });
        }

        // Renames one table package by id; no reply is read.
        public void Handle(UpdateTablePackageNameCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.TablePackages.UpdateNameModel>(_apiUrl + ApiPaths.TablePackages.UpdateName, new ApiModels.TablePackages.UpdateNameModel
            {
                Id = command.Id,
                Name = command.Name,
            });
        }

        // Reorders table packages with a package-id-to-sort-number dictionary. No unit project id
        // is sent with it.
        public void Handle(UpdateTablePackageSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.TablePackages.UpdateSortNosModel>(_apiUrl + ApiPaths.TablePackages.UpdateSortNos, new ApiModels.TablePackages.UpdateSortNosModel
            {
                IdAndSortNos = command.IdAndSortNos,
            });
        }

        // Sends a template-side package id, an info package id and a node id list. Any comparison
        // result stays on the server, since the reply is not read.
        public void Handle(CompareTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();

            req.PostAsJson<ApiModels.TablePackages.CompareTablePackageModel>(_apiUrl + ApiPaths.TablePackages.CompareTablePackage, new ApiModels.TablePackages.CompareTablePackageModel
            {
                TBTablePackageId = command.TBTablePackageId,
                InfoPackageId = command.InfoPackageId,
                MbNodeIds = command.MbNodeIds
            });
        }

        // UpTablePackage, DownTablePackage, UpGradeTablePackage and DownGradeTablePackage each
        // post only InfoPackageId to their own route, so the server works out the move. The reply
        // is not read and nothing is returned to the caller.
        public void Handle(UpTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.TablePackages.UpTablePackage, new ApiModels.TablePackages.UpTablePackageModel
            {
                InfoPackageId = command.InfoPackageId,
            });
        }

        public void Handle(DownTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.TablePackages.DownTablePackage, new ApiModels.TablePackages.DownTablePackageModel
            {
                InfoPackageId = command.InfoPackageId,
            });
        }

        public void Handle(UpGradeTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.TablePackages.UpGradeTablePackage, new ApiModels.TablePackages.UpGradeTablePackageModel
            {
                InfoPackageId = command.InfoPackageId,
            });
        }

        public void Handle(DownGradeTablePackageCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.TablePackages.DownGradeTablePackage, new ApiModels.TablePackages.DownGradeTablePackageModel
            {
                InfoPackageId = command.InfoPackageId,
            });
        }

        public void Handle(TurnRootHiddenCommand command)
        {
            var req = CreateApiRequestWithToken();
            // Toggling is done with a GET that carries only the package id.
            req.Get(_apiUrl + ApiPaths.TablePackages.TurnRootHidden + $"?tablePackageId={command.Id}", null);
        }

        // Ids is a list of package ids that all receive the same nullable PlannedCompletionDate in
        // one post.
        public void Handle(SetBatchPlannedCompletionDateCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The status reply is deserialized but not passed back to the caller.
            var m = req.PostAsJson<ApiModels.TablePackages.SetBatchPlannedCompletionDateModel, ApiModels.StatusModel>(_apiUrl + ApiPaths.TablePackages.SetBatchPlannedCompletionDate, new ApiModels.TablePackages.SetBatchPlannedCompletionDateModel
            {
                Ids = command.Ids,
                PlannedCompletionDate = command.PlannedCompletionDate,
            });
        }

        // projectId comes from the command, not from the project fixed in _apiUrl. Only the
        // IsSigned flag is returned.
        public void Handle(GetSignatureAuthCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?projectId={2}", _apiUrl, ApiPaths.Signature.GetSignatureAuth, command.ProjectId);
            var m = req.Get<ApiModels.Signature.GetSignatureAuthModel>(apiUrl, null);
            command.ReturnIsSigned = m.IsSigned;
        }

        // CompanyType is deserialized straight into the client enum and copied across with Id and
        // name.
        public void Handle(GetCompanysCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?projectId={2}", _apiUrl, ApiPaths.Signature.GetCompanys, command.ProjectId);
            var list = req.Get<List<ApiModels.Signature.GetCompanysModel>>(apiUrl, null);
            command.ReturnCompanys = list.Mapping(m => new CompanyModel
            {
                Id = m.Id,
                CompanyType = m.CompanyType,
                CompanyName = m.CompanyName,
            });
        }

        // Reads the archive category and sign flow for one info. SetSignSettingCommand sends the
        // same data back in a flattened form.
        public void Handle(GetSignSettingCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?infoId={2}", _apiUrl, ApiPaths.Signature.GetSignSetting, command.InfoId);
            var m = req.Get<ApiModels.Signature.GetSignSettingModel>(apiUrl, null);
            // Both ArchiveCategory and SignList are read directly, so the reply is expected to
            // contain them.
            command.ReturnSignSetting = new SignSettingModel
            {
                ArchiveCategory = new SignSettingModel.ArchiveCategoryModel
                {
                    Code = m.ArchiveCategory.Code,
                    Name = m.ArchiveCategory.Name,
                    Path = m.ArchiveCategory.Path
                },
                SignList = m.SignList.Mapping(s => new SignSettingModel.SignFlowItemModel
                {
                    CompanyId = s.CompanyId,
                    SignOrder = s.SignOrder
                })
            };
        }

        public void Handle(GetArchiveCategoriesCommand command)
        {
            // The categories are fetched once per handler instance and then served from memory.
            // Later calls never see server-side changes, and every caller gets the same list
            // object, so a caller that edits it changes what all later callers receive.
            if (_archiveCategories == null)
            {
                var req = CreateApiRequestWithToken();
                var apiUrl = _apiUrl + ApiPaths.Signature.GetArchiveCategory;
                // The server returns the categories grouped as a list of lists. They are flattened
                // in server order into one list, and each item keeps its ParentId so callers can
                // rebuild the tree.
                var categories = req.Get<List<List<ApiModels.Signature.GetArchiveCategoriesModel>>>(apiUrl, null);
                // The field is assigned before the loop, so if enumerating "categories" throws,
                // the field is already non-null and later calls return the partial list without
                // refetching.
                _archiveCategories = new List<Models.ArchiveCategoryModel>();
                // Example: a reply of [[A, B], [C]] becomes [A, B, C], each item keeping its Id,
                // Code, Name and ParentId.
                foreach (var list in categories)
                {
                    foreach (var m in list)
                    {
                        _archiveCategories.Add(new Models.ArchiveCategoryModel
                        {
                            Id = m.Id,
                            Code = m.Code,
                            Name = m.Name,
                            ParentId = m.ParentId
                        });
                    }
                }
            }
            command.ReturnArchiveCategories = _archiveCategories;
        }
        // command.SignSetting, its ArchiveCategory and its SignList are all dereferenced directly,
        // so each must be non-null before this command is sent.
        public void Handle(SetSignSettingCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The sign setting is sent flattened: the archive category's Code, Name and Path
            // become the separate AC* fields.
            var m = req.PostAsJson<ApiModels.Signature.SetSignSettingModel, ApiModels.StatusModel>(
                _apiUrl + ApiPaths.Signature.SetSignSetting,
                new ApiModels.Signature.SetSignSettingModel
                {
                    InfoId = command.InfoId,
                    ACCode = command.SignSetting.ArchiveCategory.Code,
                    ACName = command.SignSetting.ArchiveCategory.Name,
                    ACPath = command.SignSetting.ArchiveCategory.Path,
                    SignList = command.SignSetting.SignList.Mapping(s => new ApiModels.Signature.SetSignSettingModel.SignFlowItemModel
                    {
                        CompanyId = s.CompanyId,
                        SignOrder = s.SignOrder
                    })
                });
            // Only Code and Message are copied. Compare Code with ApiModels.StatusModel.SUCCESSED
            // (1) or FAILED (0) to judge the outcome.
            command.ReturnStatus = new SetSignSettingCommand.StatusModel();
            command.ReturnStatus.Code = m.Code;
            command.ReturnStatus.Message = m.Message;
        }

        // Both UnitProjectId and MbNodeId go into the query string. Only the Submittable flag is
        // returned.
        public void Handle(GetSubmittableStatusCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}&mbNodeId={3}", _apiUrl, ApiPaths.Signature.GetSubmittableStatus, command.UnitProjectId, command.MbNodeId);
            var m = req.Get<ApiModels.Signature.GetSubmittableStatusModel>(apiUrl, null);
            command.ReturnSubmittable = m.Submittable;
        }

        // Xml, Json and TbXml are passed as opaque strings; nothing here checks or parses them.
        // IsSubmitFlow is passed through unchanged.
        public void Handle(SubmitSignCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Signature.SubmitSignFlowModel, ApiModels.StatusModel>(
                _apiUrl + ApiPaths.Signature.SubmitSignFlow,
                new ApiModels.Signature.SubmitSignFlowModel
                {
                    InfoId = command.InfoId,
                    IsSubmitFlow = command.IsSubmitFlow,
                    Xml = command.Xml,
                    Json = command.Json,
                    TbXml = command.TbXml,
                });
            // Only Code and Message are copied from the server's status reply.
            command.ReturnStatus = new SubmitSignCommand.StatusModel();
            command.ReturnStatus.Code = m.Code;
            command.ReturnStatus.Message = m.Message;
        }

        // Example: a reply holding DateTime.MinValue leaves ReturnPlannedCompletionDate as it was,
        // while any other date overwrites it.
        public void Handle(GetPlannedCompletionDateCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?infoPackageId={2}", _apiUrl, ApiPaths.TablePackages.GetPlannedCompletionDate, command.InfoPackageId);
            var m = req.Get<ApiModels.TablePackages.PlannedCompletionDateDisplayModel>(apiUrl, null);
            // The display model uses a non-nullable DateTime, so a missing date arrives as
            // DateTime.MinValue. In that case ReturnPlannedCompletionDate is left untouched, so
            // the caller keeps whatever value the command already held.
            if (m.PlannedCompletionDate != DateTime.MinValue)
                command.ReturnPlannedCompletionDate = m.PlannedCompletionDate;
        }

        // PlannedCompletionDate is nullable in the request model, so a null from the command is
        // posted as null.
        public void Handle(UpdatePlannedCompletionDateCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.TablePackages.UpdatePlannedCompletionDate, new ApiModels.TablePackages.UpdatePlannedCompletionDateModel
            {
                InfoPackageId = command.InfoPackageId,
                PlannedCompletionDate = command.PlannedCompletionDate,
            });
        }

        // The reply uses the same NodeModel shape as GetNodesCommand and is mapped the same way,
        // including the int-to-MbNodeType cast.
        public void Handle(GetOtherProjectSelfMbNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The project queried here is taken from the command. It can differ from the project
            // in _apiUrl, which only selects the route.
            var apiUrl = string.Format("{0}{1}?selectedProjectId={2}", _apiUrl, ApiPaths.SelfMb.GetOtherProjectSelfMbList, command.ProjectId);
            var list = req.Get<List<ApiModels.SelfMbs.NodeModel>>(apiUrl, null);
            command.ReturnNodes = list?.Mapping(m => new SelfMbNodeModel
            {
                Id = m.Id,
                CellFileId = m.CellFileId,
                NodeType = (MbNodeType)m.NodeType,
                ParentNodeId = m.ParentNodeId,
                SortNo = m.SortNo,
                TableName = m.TableName,
                TableNumber = m.TableNumber,
                Title = m.Title,
            });
        }
        // Each node is converted back to the API NodeModel, with NodeType cast from enum to int,
        // and stamped with command.ProjectId. The same id is also sent once as CopiedProjectId.
        public void Handle(CopySeletedSelfMbsCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.SelfMb.CopySeletedSelfMbs, new ApiModels.SelfMbs.CopySeletedSelfMbsModel
            {
                CopiedProjectId = command.ProjectId,
                NodeModelList = command.NodeModelList.Mapping(m => new ApiModels.SelfMbs.NodeModel
                {
                    CellFileId = m.CellFileId,
                    Id = m.Id,
                    NodeType = (int)m.NodeType,
                    ParentNodeId = m.ParentNodeId,
                    SortNo = m.SortNo,
                    TableName = m.TableName,
                    TableNumber = m.TableNumber,
                    Title = m.Title,
                    ProjectId = command.ProjectId,
                })
            });
            // The status is set to 1 only after the post returns, so an exception from the request
            // leaves ReturnStatus unchanged.
            command.ReturnStatus = 1;
        }


        // Reads no query values and returns only the integer version number.
        public void Handle(GetTablePackageVersionCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.TablePackages.GetTablePackageVersion;
            var m = req.Get<ApiModels.TablePackages.TablePackageVersionModel>(
                apiUrl, null);
            command.ReturnTablePackageVersion = m.TablePackageVersion;
        }

        // Type is sent as the int value of the client enum, and ParentId may be null. The reply's
        // CellFileId is nullable, so ReturnResult may carry no cell file id.
        public void Handle(AddBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            var resultModel = req.PostAsJson<ApiModels.BaoYanDans.AddBaoYanDanModel, ApiModels.BaoYanDans.AddBaoYanDanResultModel>(
                _apiUrl + ApiPaths.BaoYanDan.AddBaoYanDan, new ApiModels.BaoYanDans.AddBaoYanDanModel
                {
                    Title = command.Title,
                    SortNo = command.SortNo,
                    CellFilePath = command.CellFilePath,
                    Type = (int)command.Type,
                    ParentId = command.ParentId,
                });
            // A null reply is turned into a BizException before the result is built.
            if (resultModel == null)
            {
                throw new BizException("新增节点返回数据为空");
            }
            command.ReturnResult = new AddBaoYanDanCommand.ResultModel
            {
                Id = resultModel.Id,
                CellFileId = resultModel.CellFileId
            };
        }

        // Deletes one item by id through a GET query; no reply is read.
        public void Handle(DeleteBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.BaoYanDan.DeleteBaoYanDan + $"?id={command.BaoYanDanId}";
            req.Get(apiUrl, null);
        }

        // Reads the whole list with no query values. Type is cast from the server's int to
        // BaoYanDanType, which, as with any C# enum cast, accepts values the enum does not define.
        public void Handle(GetBaoYanDanListCommand command)
        {
            var req = CreateApiRequestWithToken();
            var list = req.Get<List<ApiModels.BaoYanDans.BaoYanDanModel>>(_apiUrl + ApiPaths.BaoYanDan.GetBaoYanDanList, null);
            // A null list from the server yields null rather than an empty list. RowVer is passed
            // through as raw bytes.
            command.ReturnBaoYanDanList = list?.Mapping(m => new BaoYanDanModel
            {
                CellCloudFileId = m.CellCloudFileId,
                Id = m.Id,
                ParentId = m.ParentId,
                RowVer = m.RowVer,
                SortNo = m.SortNo,
                Title = m.Title,
                Type = (BaoYanDanType)m.Type
            });
        }

        // The command's CellCloudFilePath is sent as CellFilePath, and the reply's CellFileId
        // becomes ReturnCellCloudFileId.
        public void Handle(UpdateBaoYanDanCellCommand command)
        {
            var req = CreateApiRequestWithToken();
            var resultModel = req.PostAsJson<ApiModels.BaoYanDans.UpdateBaoYanDanCellModel, ApiModels.BaoYanDans.UpdateBaoYanCellResultModel>(
                _apiUrl + ApiPaths.BaoYanDan.UpdateBaoYanDanCell, new ApiModels.BaoYanDans.UpdateBaoYanDanCellModel
                {
                    Id = command.BaoYanDanId,
                    CellFilePath = command.CellCloudFilePath
                });
            // A null reply is turned into a BizException before CellFileId is read.
            if (resultModel == null)
            {
                throw new BizException("更新表格返回数据为空");
            }
            command.ReturnCellCloudFileId = resultModel.CellFileId;
        }

        // Only the title changes; the id is taken from BaoYanDanId.
        public void Handle(UpdateBaoYanDanInfoCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.UpdateBaoYanDanInfoModel>(_apiUrl + ApiPaths.BaoYanDan.UpdateBaoYanDanInfo,
                new ApiModels.BaoYanDans.UpdateBaoYanDanInfoModel
                {
                    Id = command.BaoYanDanId,
                    Title = command.Title,
                });
        }

        // Keys are item ids and values are the new sort numbers; the dictionary is sent whole.
        public void Handle(UpdateBaoYanDanSortCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.UpdateBaoYanDanSortModel>(_apiUrl + ApiPaths.BaoYanDan.UpdateBaoYanDanSort,
                new ApiModels.BaoYanDans.UpdateBaoYanDanSortModel
                {
                    BaoYanDanIdAndSortNos = command.BaoYanDanIdAndSortNos
                });
        }

        // UpBaoYanDan, DownBaoYanDan, UpGradeBaoYanDan and DownGradeBaoYanDan each post only the
        // item id to their own route, so the server works out the move and nothing is read back.
        public void Handle(UpBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.UpBaoYanDanModel>(_apiUrl + ApiPaths.BaoYanDan.UpBaoYanDan,
                new ApiModels.BaoYanDans.UpBaoYanDanModel
                {
                    BaoYanDanId = command.BaoYanDanId
                });
        }

        public void Handle(DownBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.DownBaoYanDanModel>(_apiUrl + ApiPaths.BaoYanDan.DownBaoYanDan,
                new ApiModels.BaoYanDans.DownBaoYanDanModel
                {
                    BaoYanDanId = command.BaoYanDanId
                });
        }

        public void Handle(UpGradeBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.UpGradeBaoYanDanModel>(_apiUrl + ApiPaths.BaoYanDan.UpGradeBaoYanDan,
                new ApiModels.BaoYanDans.UpGradeBaoYanDanModel
                {
                    BaoYanDanId = command.BaoYanDanId
                });
        }

        public void Handle(DownGradeBaoYanDanCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.BaoYanDans.DownGradeBaoYanDanModel>(_apiUrl + ApiPaths.BaoYanDan.DownGradeBaoYanDan,
                new ApiModels.BaoYanDans.DownGradeBaoYanDanModel
                {
                    BaoYanDanId = command.BaoYanDanId
                });
        }

        public void Handle(GetOtherProjectBaoYanDanNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The project queried here is taken from the command and can differ from the project
            // baked into _apiUrl.
            var apiUrl = string.Format("{0}{1}?selectedProjectId={2}", _apiUrl, ApiPaths.BaoYanDan.GetOtherProjectBaoYanDanList, command.ProjectId);
            var list = req.Get<List<ApiModels.BaoYanDans.BaoYanDanModel>>(apiUrl, null);
            // RowVer is not copied here, unlike in GetBaoYanDanListCommand, so the returned models
            // leave it at its default.
            command.ReturnNodes = list?.Mapping(m => new BaoYanDanModel
            {
                Id = m.Id,
                CellCloudFileId = m.CellCloudFileId,
                Type = (BaoYanDanType)m.Type,
                ParentId = m.ParentId,
                SortNo = m.SortNo,
                Title = m.Title,
            });
        }

        // Each copied item carries ProjectId from the command, and RowVer is not set. Unlike
        // CopySeletedSelfMbsModel, there is no separate copied-project field in the body.
        public void Handle(CopySeletedBanYanDansCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson(_apiUrl + ApiPaths.BaoYanDan.CopySeletedBaoYanDan, new ApiModels.BaoYanDans.CopySeletedBaoYanDansModel
            {
                BaoYanDanModelList = command.NodeModelList.Mapping(m => new ApiModels.BaoYanDans.BaoYanDanModel
                {
                    CellCloudFileId = m.CellCloudFileId,
                    Id = m.Id,
                    Type = (int)m.Type,
                    ParentId = m.ParentId,
                    SortNo = m.SortNo,
                    Title = m.Title,
                    ProjectId = command.ProjectId,
                })
            });
            // The status is set to 1 only after the post returns, so an exception from the request
            // leaves ReturnStatus unchanged.
            command.ReturnStatus = 1;
        }

        // The unit project id goes into the query string.
        public void Handle(GetAxesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var list = req.Get<List<ApiModels.Axis.AxisModel>>(_apiUrl + ApiPaths.Axis.GetAxes + $"?unitProjectId={command.UnitProjectId}", null);
            // A null list from the server yields a null ReturnAxisModelList.
            command.ReturnAxisModelList = list?.Mapping(m => new AxisModel
            {
                Id = m.Id,
                Name = m.Name,
                AxisItems = m.AxisItems,
            });
        }

        // The command's AxisName is sent as Name. The reply's AxisId becomes ReturnId.
        public void Handle(AddAxisCommand command)
        {
            var req = CreateApiRequestWithToken();
            var m = req.PostAsJson<ApiModels.Axis.AddAxisModel, ApiModels.Axis.AddAxisResultModel>(_apiUrl + ApiPaths.Axis.AddAxis, new ApiModels.Axis.AddAxisModel
            {
                Name = command.AxisName,
                UnitProjectId = command.UnitProjectId,
            });
            // A null reply is turned into a BizException before AxisId is read.
            if (m == null)
            {
                throw new BizException("新增轴线返回数据为空");
            }
            command.ReturnId = m.AxisId;
        }

        // Deletes one axis by id through a GET query; no reply is read.
        public void Handle(DeleteAxisCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Axis.DeleteAxis + $"?axisId={command.AxisId}";
            req.Get(apiUrl, null);
        }

        // The full AxisItemNames list is sent in one post together with the axis id; nothing is
        // read back.
        public void Handle(UpdateAxisItemsCommand command)
        {
            var req = CreateApiRequestWithToken();
            req.PostAsJson<ApiModels.Axis.UpdateAxisItemsModel>(
                _apiUrl + ApiPaths.Axis.UpdateAxisItems, new ApiModels.Axis.UpdateAxisItemsModel
                {
                    AxisItemNames = command.AxisItemNames,
                    AxisId = command.AxisId
                });
        }

        public void Handle(GetSpaceSelfExampleListCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The server reply is deserialized straight into the client model with no mapping
            // step.
            command.ReturnExamples = req.Get<List<SpaceSelfExampleModel>>(
                _apiUrl + ApiPaths.SpaceSelfExample.GetSpaceSelfExampleList +
                $"?nodeId={command.MbNodeId}", null);
        }

        // Posts only the info id; the created example comes back as the reply and is stored as is.
        public void Handle(AddSpaceSelfExampleCommand command)
        {
            var req = CreateApiRequestWithToken();
            // The server reply is deserialized straight into the client model with no mapping
            // step.
            command.ReturnExample = req.PostAsJson<ApiModels.SpaceSelfExample.AddSpaceSelfExampleModel, SpaceSelfExampleModel>(
                _apiUrl + ApiPaths.SpaceSelfExample.AddSpaceSelfExample, new ApiModels.SpaceSelfExample.AddSpaceSelfExampleModel
                {
                    InfoId = command.InfoId
                });
        }

        // Deletes one example by id through a GET query; no reply is read.
        public void Handle(DeleteSpaceSelfExampleCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.SpaceSelfExample.DeleteSpaceSelfExample + $"?id={command.ExampleId}";
            req.Get(apiUrl, null);
        }


        // WbsModel is a client type used inside the reply model, so the List reference is passed
        // straight through without mapping.
        public void Handle(GetWbsNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Wbs.GetList, command.UnitProjectId);
            // The list endpoint returns the WBS nodes together with their version in one reply, so
            // callers can store both from one call.
            var m = req.Get<ApiModels.Wbs.WbsDataModel>(apiUrl, null);
            command.ReturnWbsDatas = new GetWbsNodesCommand.WbsDataModel
            {
                Version = m.Version,
                List = m.List
            };
        }
        public void Handle(GetWbsVersionCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = string.Format("{0}{1}?unitProjectId={2}", _apiUrl, ApiPaths.Wbs.GetVersion, command.UnitProjectId);
            // The version endpoint reuses the full WBS data model, and only Version is read from
            // it.
            var m = req.Get<ApiModels.Wbs.WbsDataModel>(apiUrl, null);
            // Only Version is taken from the reply; any List it holds is ignored.
            command.ReturnVersion = m.Version;
        }

        // Sends the node ids and the unit project id in one body; no reply is read.
        public void Handle(DeleteNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.DeleteNodes;
            req.PostAsJson(apiUrl, new ApiModels.Wbs.DeleteNodesModel
            {
                Ids = command.Ids,
                UnitProjectId = command.UnitProjectId
            });
        }
        // ParentId may be null. The info ids are posted together and the reply list of nodes
        // becomes ReturnNodes.
        public void Handle(AddInfoNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.AddInfoNodes;
            // The server returns the created WBS nodes, which are handed back unchanged.
            var nodes = req.PostAsJson<ApiModels.Wbs.AddInfoNodesModel, List<WbsModel>>(apiUrl, new ApiModels.Wbs.AddInfoNodesModel
            {
                InfoIds = command.InfoIds,
                ParentId = command.ParentId,
                UnitProjectId = command.UnitProjectId
            });
            command.ReturnNodes = nodes;
        }
        // One folder node is requested per entry in Names, all under the same ParentId. The route
        // constant keeps the spelling the server expects.
        public void Handle(AddFolderNodesCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.AddFodlerNodes;
            // The created folder nodes from the server are handed back unchanged.
            var nodes = req.PostAsJson<ApiModels.Wbs.AddFodlerNodesModel, List<WbsModel>>(apiUrl, new ApiModels.Wbs.AddFodlerNodesModel
            {
                Names = command.Names,
                ParentId = command.ParentId,
                UnitProjectId = command.UnitProjectId,
            });
            command.ReturnNodes = nodes;
        }

        // Renames one node, scoped by the unit project id; no reply is read.
        public void Handle(UpdateNodeNameCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.UpdateNodeName;
            req.PostAsJson(apiUrl, new ApiModels.Wbs.UpdateNodeNameModel
            {
                Id = command.Id,
                Name = command.Name,
                UnitProjectId = command.UnitProjectId
            });
        }

        // Node-id-to-sort-number dictionary for the WBS tree, sent with the unit project id.
        public void Handle(UpdateSortNosCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.UpdateSortNos;
            req.PostAsJson(apiUrl, new ApiModels.Wbs.UpdateSortNosModel
            {
                IdAndSortNos = command.IdAndSortNos,
                UnitProjectId = command.UnitProjectId
            });
        }

        // Sends the node ids with a single ParentId, which may be null, for the whole batch; no
        // reply is read.
        public void Handle(UpdateNodesGradeCommand command)
        {
            var req = CreateApiRequestWithToken();
            var apiUrl = _apiUrl + ApiPaths.Wbs.UpdateNodesGrade;
            req.PostAsJson(apiUrl, new ApiModels.Wbs.UpdateNodesGradeModel
            {
                Ids = command.Ids,
                ParentId = command.ParentId,
                UnitProjectId = command.UnitProjectId
            });
        }

        /// <summary>
        /// 与服务端的数据交互的数据模型
        /// </summary>
        private class ApiModels
        {
            /// <summary>
            /// Request and reply shapes for the shared common endpoints. Property names must match
            /// the server's JSON fields.
            /// </summary>
            public class Commons
            {
                /// <summary>
                /// Reply for upload details. The three strings are copied into the command's own
                /// ResultModel.
                /// </summary>
                public class GetTempFileUploadInfoModel
                {
                    public string Authorization { get; set; }
                    public string PutUrl { get; set; }
                    public string FilePath { get; set; }
                }

                /// <summary>
                /// Request body for SaveLinkSettingsCommand; the dictionary goes out as a JSON
                /// object.
                /// </summary>
                public class SaveLinkSettingsModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<string, string> LinkAndSettings { get; set; }
                }

                /// <summary>
                /// One entry of the report reply. Both fields are plain strings that the handler
                /// copies without parsing.
                /// </summary>
                public class ClientCommand
                {
                    public string CommandCode { get; set; }

                    public string CommandParameter { get; set; }
                }

                /// <summary>
                /// Wrapper for a single flag; only AllowStructed is read.
                /// </summary>
                public class GetAllowStructedModel
                {
                    public bool AllowStructed { get; set; }
                }
            }

            public class Infos
            {
                /// <summary>
                /// Reply for AddInfo. TableCellFileId is a plain long, while the other two file ids
                /// are nullable, matching which cell files the handler treats as optional.
                /// </summary>
                public class AddResultModel
                {
                    public long Id { get; set; }
                    public long TableCellFileId { get; set; }
                    public long? BaoYanCellFileId { get; set; }
                    public long? YuanShiCellFileId { get; set; }
                }

                /// <summary>
                /// Request body for AddInfo. FolderId is nullable, and the three *CellFilePath
                /// strings are sent as the caller set them.
                /// </summary>
                public class AddInfoModel
                {
                    public bool OfficialMb { get; set; }
                    public long UnitProjectId { get; set; }
                    public long MbId { get; set; }
                    public long? FolderId { get; set; }
                    public string Title { get; set; }
                    public int SortNo { get; set; }
                    public int SerialNumber { get; set; }
                    public string TableCellFilePath { get; set; }
                    public string BaoYanCellFilePath { get; set; }
                    public string YuanShiCellFilePath { get; set; }
                }

                public class AddAttachmentModel
                {
                    public long InfoId { get; set; }
                    public string FilePath { get; set; }
                    public string FileName { get; set; }
                    public string Title { get; set; }
                    public int Type { get; set; }
                }

                public class AddFolderModel
                {
                    public bool OfficialMb { get; set; }
                    public long MbNodeId { get; set; }
                    public long UnitProjectId { get; set; }
                    public string Name { get; set; }
                    public int SortNo { get; set; }
                }

                public class AddFolderResultModel
                {
                    public long Id { get; set; }
                }

                public class UpdateCellResultModel
                {
                    public long CellFileId { get; set; }
                }

                /// <summary>
                /// CellFileType is typed as the client enum, so its JSON form is whatever
                /// ApiRequest's serializer produces for enums.
                /// </summary>
                public class UpdateCellModel
                {
                    public long InfoId { get; set; }
                    public string CellFilePath { get; set; }
                    public InfoCellFileType CellFileType { get; set; }
                }

                public class RemoveCellModel
                {
                    public long InfoId { get; set; }
                    public InfoCellFileType CellFileType { get; set; }
                }

                /// <summary>
                /// Row shape of the GetInfos reply. The nullable ids (FolderId and two cell file
                /// ids) map one-to-one onto InfoModel.
                /// </summary>
                public class GetInfosModel
                {
                    public long Id { get; set; }
                    public bool OfficialMb { get; set; }
                    public long MbNodeId { get; set; }
                    public long? FolderId { get; set; }
                    public string Title { get; set; }
                    public int SortNo { get; set; }
                    public int SerialNumber { get; set; }
                    public long TableCellFileId { get; set; }
                    public long? BaoYanCellFileId { get; set; }
                    public long? YuanShiCellFileId { get; set; }
                    public bool Printed { get; set; }
                    public InfoState State { get; set; }
                    public bool HasAttachment { get; set; }
                }

                /// <summary>
                /// Row shape of the GetFolders reply; every field is copied to the client
                /// FolderModel.
                /// </summary>
                public class FolderModel
                {
                    public long Id { get; set; }
                    public bool OfficialMb { get; set; }
                    public long MbNodeId { get; set; }
                    public string Name { get; set; }
                    public int SortNo { get; set; }
                }

                public class TrashModel
                {
                    public long Id { get; set; }
                }

                public class UpdateTitleModel
                {
                    public long Id { get; set; }
                    public string Title { get; set; }
                }

                public class UpdatePrintStateModel
                {
                    public long Id { get; set; }
                    public bool Printed { get; set; }
                }

                public class UpdateCellStateModel
                {
                    public long Id { get; set; }
                    public InfoState State { get; set; }
                }

                public class UpdateFolderNameModel
                {
                    public long Id { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Request body for AddPackage. InfoIds lists the infos that form the new package's
                /// first items.
                /// </summary>
                public class AddPackageModel
                {
                    public long UnitProjectId { get; set; }
                    public long TablePackageId { get; set; }
                    public string Name { get; set; }
                    public int SortNo { get; set; }
                    public List<long> InfoIds { get; set; }
                }

                public class AddPackageResultModel
                {
                    public long Id { get; set; }
                }

                public class UpdatePackageNameModel
                {
                    public long Id { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Row shape of the GetInfoPackages reply, with nested items that each hold an info
                /// id and its position.
                /// </summary>
                public class GetInfoPackagesModel
                {
                    public long Id { get; set; }
                    public long TablePackageId { get; set; }
                    public string Name { get; set; }
                    public int SortNo { get; set; }
                    public List<ItemModel> Items { get; set; }

                    public class ItemModel
                    {
                        public long InfoId { get; set; }
                        public int SortNo { get; set; }
                    }
                }

                /// <summary>
                /// Request body for MoveInfo. FolderId may be null, and NewSortNo is the position
                /// the caller asks for.
                /// </summary>
                public class MoveInfoModel
                {
                    public long Id { get; set; }
                    public long? FolderId { get; set; }
                    public int NewSortNo { get; set; }
                }

                /// <summary>
                /// The dictionary maps folder id to sort number; the other *SortNos models in this
                /// group use the same key/value shape.
                /// </summary>
                public class UpdateFolderSortNosModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<long, int> FolderIdAndSortNos { get; set; }
                }

                public class UpdateInfoSortNosModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<long, int> InfoIdAndSortNos { get; set; }
                }

                public class UpdateInfoSerialNumbersModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<long, int> InfoIdAndSerialNumbers { get; set; }
                }

                public class UpdatePackageItemSortNosModel
                {
                    public long PackageId { get; set; }
                    public Dictionary<long, int> ItemIdAndSortNos { get; set; }
                }

                public class UpdatePackageSortNosModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<long, int> PackageIdAndSortNos { get; set; }
                }

                public class AddPackageItemModel
                {
                    public long PackageId { get; set; }
                    public long InfoId { get; set; }
                    public int SortNo { get; set; }
                }

                public class AddPackageItemResultModel
                {
                    public long Id { get; set; }
                }

                /// <summary>
                /// BaoYanDate is nullable, so the request can send null as the date.
                /// </summary>
                public class UpdateBaoYanDateModel
                {
                    public long InfoId { get; set; }
                    public DateTime? BaoYanDate { get; set; }
                }

                public class SubmitInfoModel
                {
                    public long UnitProjectId { get; set; }
                    public List<long> InfoIds { get; set; }
                }
            }

            public class SelfMbs
            {
                /// <summary>
                /// NodeType is an int on the wire; handlers cast MbNodeType to int when filling it.
                /// </summary>
                public class AddNodeModel
                {
                    public long? ParentNodeId { get; set; }
                    public int NodeType { get; set; }
                    public string Title { get; set; }
                    public string TableName { get; set; }
                    public string TableNumber { get; set; }
                    public int SortNo { get; set; }
                    public string CellFilePath { get; set; }
                }

                /// <summary>
                /// CellFileId is nullable, so a node can be created without a cell file id in the
                /// reply.
                /// </summary>
                public class AddNodeResultModel
                {
                    public long Id { get; set; }
                    public long? CellFileId { get; set; }
                }

                /// <summary>
                /// Shared by the node list replies and the copy request. NodeType is an int here
                /// and is cast to or from MbNodeType by the handlers.
                /// </summary>
                public class NodeModel
                {
                    public long Id { get; set; }
                    public long? ParentNodeId { get; set; }
                    public int NodeType { get; set; }
                    public string Title { get; set; }
                    public string TableName { get; set; }
                    public string TableNumber { get; set; }
                    public int SortNo { get; set; }
                    public long? CellFileId { get; set; }

                    /// <summary>
                    /// ProjectId is filled only when copying nodes. On reads it holds whatever the
                    /// server sends.
                    /// </summary>
                    public long ProjectId { get; set; }
                }

                public class UpdateNodeCellModel
                {
                    public long Id { get; set; }
                    public string CellFilePath { get; set; }
                }

                public class UpdateNodeCellResultModel
                {
                    public long CellFileId { get; set; }
                }

                /// <summary>
                /// Has no SortNo or ParentNodeId, so UpdateNodeInfoCommand cannot move a node.
                /// </summary>
                public class UpdateNodeInfoModel
                {
                    public long Id { get; set; }
                    public int NodeType { get; set; }
                    public string Title { get; set; }
                    public string TableName { get; set; }
                    public string TableNumber { get; set; }
                }

                public class UpdateNodeSortModel
                {
                    public Dictionary<long, int> IdAndSortNos { get; set; }
                }

                /// <summary>
                /// Copy request body: the target project id once, plus every node, each also
                /// stamped with that project id.
                /// </summary>
                public class CopySeletedSelfMbsModel
                {
                    public long CopiedProjectId { get; set; }
                    public List<NodeModel> NodeModelList { get; set; }
                }

                public class UpSelfMbModel
                {
                    public long SelfMbId { get; set; }
                }

                public class DownSelfMbModel
                {
                    public long SelfMbId { get; set; }
                }

                public class UpGradeSelfMbModel
                {
                    public long SelfMbId { get; set; }
                }

                public class DownGradeSelfMbModel
                {
                    public long SelfMbId { get; set; }
                }
            }

            public class BaoYanDans
            {
                /// <summary>
                /// Request body for AddBaoYanDan. Type is the int value of BaoYanDanType, and
                /// ParentId may be null.
                /// </summary>
                public class AddBaoYanDanModel
                {
                    public string CellFilePath { get; set; }
                    public long? ParentId { get; set; }
                    public int SortNo { get; set; }
                    public string Title { get; set; }
                    public int Type { get; set; }
                }

                public class AddBaoYanDanResultModel
                {
                    public long? CellFileId { get; set; }
                    public long Id { get; set; }
                }

                /// <summary>
                /// Shared by the list replies and the copy request. Type is an int here and is cast
                /// to or from BaoYanDanType by the handlers.
                /// </summary>
                public class BaoYanDanModel
                {
                    public long? CellCloudFileId { get; set; }
                    public long Id { get; set; }
                    public long? ParentId { get; set; }
                    /// <summary>
                    /// Raw bytes. Only GetBaoYanDanListCommand copies this field onto client
                    /// models.
                    /// </summary>
                    public byte[] RowVer { get; set; }
                    public int SortNo { get; set; }
                    public string Title { get; set; }
                    public int Type { get; set; }
                    public long ProjectId { get; set; }
                }

                public class UpdateBaoYanDanCellModel
                {
                    public string CellFilePath { get; set; }
                    public long Id { get; set; }
                }

                /// <summary>
                /// Reply for UpdateBaoYanDanCell. Here CellFileId is a plain long, while in
                /// AddBaoYanDanResultModel it is nullable.
                /// </summary>
                public class UpdateBaoYanCellResultModel
                {
                    public long CellFileId { get; set; }
                }

                public class UpdateBaoYanDanInfoModel
                {
                    public long Id { get; set; }
                    public string Title { get; set; }
                }

                public class UpdateBaoYanDanSortModel
                {
                    public Dictionary<long, int> BaoYanDanIdAndSortNos { get; set; }
                    /// <summary>
                    /// ProjectId is never set by UpdateBaoYanDanSortCommand, so it is sent as 0.
                    /// </summary>
                    public long ProjectId { get; set; }
                }

                public class UpBaoYanDanModel
                {
                    public long BaoYanDanId { get; set; }
                }

                public class DownBaoYanDanModel
                {
                    public long BaoYanDanId { get; set; }
                }

                public class UpGradeBaoYanDanModel
                {
                    public long BaoYanDanId { get; set; }
                }

                public class DownGradeBaoYanDanModel
                {
                    public long BaoYanDanId { get; set; }
                }

                public class CopySeletedBaoYanDansModel
                {
                    public List<BaoYanDanModel> BaoYanDanModelList { get; set; }
                }
            }

            public class Axis
            {
                /// <summary>
                /// Row shape of the GetAxes reply; AxisItems holds the item names as strings.
                /// </summary>
                public class AxisModel
                {
                    public long Id { get; set; }
                    public string Name { get; set; }
                    public List<string> AxisItems { get; set; }
                }

                public class AddAxisModel
                {
                    public string Name { get; set; }
                    public long UnitProjectId { get; set; }
                }

                /// <summary>
                /// Reply for AddAxis; AxisId becomes the command's ReturnId.
                /// </summary>
                public class AddAxisResultModel
                {
                    public long AxisId { get; set; }
                }

                public class UpdateAxisItemsModel
                {
                    public List<string> AxisItemNames { get; set; }
                    public long AxisId { get; set; }
                }
            }

            public class TablePackages
            {
                /// <summary>
                /// Request body for one table package. ParentId and TBTablePackageId are nullable,
                /// and Items is a flat list.
                /// </summary>
                public class AddModel
                {
                    public long? TBTablePackageId { get; set; }
                    public long? ParentId { get; set; }
                    public string Name { get; set; }
                    public string Descript { get; set; }
                    public int SortNo { get; set; }
                    public List<ItemModel> Items { get; set; }

                    public class ItemModel
                    {
                        public bool OfficialMb { get; set; }
                        public long MbNodeId { get; set; }
                        public string MbFolderName { get; set; }
                    }
                }

                public class AddResultModel
                {
                    public long Id { get; set; }
                }

                /// <summary>
                /// Recursive request shape: a PackageModel can hold child PackageModels of the same
                /// type, and nothing in this class limits the depth.
                /// </summary>
                public class BatchAddModel
                {
                    public List<PackageModel> Packages { get; set; }
                    public class ItemModel
                    {
                        public bool OfficialMb { get; set; }
                        public long MbNodeId { get; set; }
                        public string MbFolderName { get; set; }
                    }
                    public class PackageModel
                    {
                        public string Name { get; set; }
                        public string Descript { get; set; }
                        public long? TBTablePackageId { get; set; }
                        public List<ItemModel> Items { get; set; }
                        /// <summary>
                        /// Stays null for leaf packages because the handler creates this list only
                        /// when the source has children.
                        /// </summary>
                        public List<PackageModel> ChildPackages { get; set; }
                    }
                }
                public class DeleteModel
                {
                    public long Id { get; set; }
                    public int UserId { get; set; }
                }

                /// <summary>
                /// Row shape of the GetAll reply. ParentId links packages into a tree, and
                /// PlannedCompletionDate is nullable.
                /// </summary>
                public class GetAllModel
                {
                    public long Id { get; set; }
                    public long? ParentId { get; set; }
                    public string Name { get; set; }
                    public long? DBTablePackageId { get; set; }
                    public string Descript { get; set; }
                    public int SortNo { get; set; }
                    public bool IsHidden { get; set; }
                    public List<ItemModel> Items { get; set; }
                    public DateTime? PlannedCompletionDate { get; set; }

                    public class ItemModel
                    {
                        public bool OfficialMb { get; set; }
                        public long MbNodeId { get; set; }
                        public string MbFolderName { get; set; }
                    }
                }

                public class UpdateNameModel
                {
                    public long Id { get; set; }
                    public string Name { get; set; }
                }

                public class UpdateSortNosModel
                {
                    public Dictionary<long, int> IdAndSortNos { get; set; }
                }

                public class CompareTablePackageModel
                {
                    public long TBTablePackageId { get; set; }
                    public long InfoPackageId { get; set; }
                    public List<long> MbNodeIds { get; set; }
                }

                public class UpdatePlannedCompletionDateModel
                {
                    public long InfoPackageId { get; set; }
                    public DateTime? PlannedCompletionDate { get; set; }
                }

                /// <summary>
                /// Unlike the update and batch models, the date here is not nullable, which is why
                /// the handler treats DateTime.MinValue as having no date.
                /// </summary>
                public class PlannedCompletionDateDisplayModel
                {
                    public DateTime PlannedCompletionDate { get; set; }
                }

                public class UpTablePackageModel
                {
                    public long InfoPackageId { get; set; }
                }

                public class DownTablePackageModel
                {
                    public long InfoPackageId { get; set; }
                }

                public class UpGradeTablePackageModel
                {
                    public long InfoPackageId { get; set; }
                }

                public class DownGradeTablePackageModel
                {
                    public long InfoPackageId { get; set; }
                }

                /// <summary>
                /// One nullable date applied to every id in Ids.
                /// </summary>
                public class SetBatchPlannedCompletionDateModel
                {
                    public List<long> Ids { get; set; }
                    public DateTime? PlannedCompletionDate { get; set; }
                }

                public class TablePackageVersionModel
                {
                    public int TablePackageVersion { get; set; }
                }
            }

            public class Signature
            {
                public class GetSignatureAuthModel
                {
                    public bool IsSigned { get; set; }
                }
                public class GetCompanysModel
                {
                    public long Id { get; set; }
                    public CompanyType CompanyType { get; set; }
                    public string CompanyName { get; set; }
                }

                /// <summary>
                /// Reply for GetSignSetting. The archive category is a nested object here but is
                /// flattened into AC* fields in SetSignSettingModel.
                /// </summary>
                public class GetSignSettingModel
                {
                    public List<SignFlowItemModel> SignList { get; set; }
                    public ArchiveCategoryModel ArchiveCategory { get; set; }

                    public class ArchiveCategoryModel
                    {
                        public string Name { get; set; }
                        public string Code { get; set; }
                        public string Path { get; set; }
                    }

                    public class SignFlowItemModel
                    {
                        public long CompanyId { get; set; }

                        public int SignOrder { get; set; }
                    }
                }

                /// <summary>
                /// One category in the grouped reply. ParentId is nullable and is kept so callers
                /// can rebuild the tree.
                /// </summary>
                public class GetArchiveCategoriesModel
                {
                    public long Id { get; set; }
                    public string Code { get; set; }
                    public string Name { get; set; }
                    public long? ParentId { get; set; }
                }

                public class SetSignSettingModel
                {
                    public string ACName { get; set; }
                    public string ACCode { get; set; }
                    public string ACPath { get; set; }
                    public long InfoId { get; set; }
                    public List<SignFlowItemModel> SignList { get; set; }

                    public class SignFlowItemModel
                    {
                        public long CompanyId { get; set; }
                        public int SignOrder { get; set; }
                    }
                }

                public class GetSubmittableStatusModel
                {
                    public bool Submittable { get; set; }
                }

                /// <summary>
                /// Request body for SubmitSignFlow. The three text payloads are sent as given.
                /// </summary>
                public class SubmitSignFlowModel
                {
                    public long InfoId { get; set; }
                    public bool IsSubmitFlow { get; set; }
                    public string Xml { get; set; }
                    public string Json { get; set; }
                    public string TbXml { get; set; }
                }

            }

            /// <summary>
            /// Shared status reply. Code is SUCCESSED (1) or FAILED (0), and Message carries the
            /// server's text.
            /// </summary>
            public class StatusModel
            {
                public const int SUCCESSED = 1;
                public const int FAILED = 0;

                public int Code { get; set; }
                public string Message { get; set; }
            }

            public class SpaceSelfExample
            {
                public class AddSpaceSelfExampleModel
                {
                    public long InfoId { get; set; }
                }
            }

            public class Wbs
            {
                /// <summary>
                /// Used by both WBS reads: GetWbsNodesCommand reads Version and List, while
                /// GetWbsVersionCommand reads only Version.
                /// </summary>
                public class WbsDataModel
                {
                    public long Version { get; set; }
                    public List<WbsModel> List { get; set; }
                }
                public class DeleteNodesModel
                {
                    public long UnitProjectId { get; set; }
                    public List<long> Ids { get; set; }
                }
                /// <summary>
                /// Request body for AddInfoNodes. ParentId may be null, and InfoIds lists the infos
                /// to add.
                /// </summary>
                public class AddInfoNodesModel
                {
                    public long UnitProjectId { get; set; }
                    public long? ParentId { get; set; }
                    public List<long> InfoIds { get; set; }
                    /// <summary>
                    /// NodeTypes is never filled by AddInfoNodesCommand, so it is sent at its
                    /// default value.
                    /// </summary>
                    public Dictionary<long, MbNodeType> NodeTypes { get; set; }
                }
                public class AddFodlerNodesModel
                {
                    public long UnitProjectId { get; set; }
                    public long? ParentId { get; set; }
                    public List<string> Names { get; set; }
                }
                public class UpdateNodeNameModel
                {
                    public long UnitProjectId { get; set; }
                    public long Id { get; set; }
                    public string Name { get; set; }
                }
                public class UpdateSortNosModel
                {
                    public long UnitProjectId { get; set; }
                    public Dictionary<long, int> IdAndSortNos { get; set; }
                }
                /// <summary>
                /// Request body for UpdateNodesGrade; a single ParentId applies to every id in Ids.
                /// </summary>
                public class UpdateNodesGradeModel
                {
                    public long UnitProjectId { get; set; }
                    public long? ParentId { get; set; }
                    public List<long> Ids { get; set; }
                }
            }
        }

        // Relative route constants, appended to _apiUrl. They carry no leading slash, and their
        // letter case is sent as written.
        private class ApiPaths
        {
            /// <summary>
            /// Routes for the shared common endpoints. Several of them sit under "mb/" rather than
            /// "common/", so the constant's group does not always match the path prefix.
            /// </summary>
            public class Commons
            {
                public const string Logout = "common/logout";
                public const string SaveLinkSettings = "common/saveLinkSettings";
                public const string GetLinkSettings = "common/getLinkSettings";
                public const string GetTempFileUploadInfo = "common/getTempFileUploadInfo";
                public const string GetFileUrl = "common/getFileUrl";
                public const string GetFileUrl2 = "common/getFileUrl2";
                public const string ReportUrl = "common/report";
                public const string GetGlobalSettings = "common/getGlobalSettings";
                public const string GetLoginLog = "common/getLoginLog";
                public const string DeleteLoginLog = "common/deleteLoginLog";

                public const string GetMbCellFileUrl = "mb/getCellFileUrl";
                public const string GetXmlTemplate = "mb/getXmlTemplate";

                public const string GetAllowStructed = "mb/getAllowStructed";
                public const string GetNode = "mb/getNode";
                public const string GetProjectMbs = "mb/getProjectMbs";


                /// <summary>
                /// The constant name and the route differ: GetMbPackageInfo calls "mb/getMbInfo".
                /// </summary>
                public const string GetMbPackageInfo = "mb/getMbInfo";
            }

            public class Infos
            {
                public const string GetInfos = "info/infos";
                public const string GetFolders = "info/folders";
                public const string UpdateFolderName = "info/updateFolderName";
                public const string AddInfo = "info/add";
                public const string AddAttachment = "info/addAttachment";
                public const string AddFolder = "info/addFolder";
                public const string UpdateTitle = "info/updateTitle";
                public const string UpdatePrintState = "info/updatePrintState";
                public const string UpdateCellState = "info/updateCellState";
                public const string UpdateCell = "info/updateCell";
                public const string RemoveCell = "info/removeCell";
                public const string Trash = "info/trash";
                public const string DeleteFolder = "info/deleteFolder";
                public const string MoveInfo = "info/moveInfo";
                public const string AddPackage = "info/addPackage";
                public const string DeletePackage = "info/deletePackage";
                public const string GetInfoPackages = "info/infoPackages";
                public const string UpdatePackageName = "info/updatePackageName";
                public const string UpdateFolderSortNos = "info/updateFolderSortNos";
                public const string RemovePackageItem = "info/removePackageItem";
                public const string AddPackageItem = "info/addPackageItem";
                public const string UpdateInfoSortNos = "info/updateInfoSortNos";
                public const string UpdateInfoSerialNumbers = "info/updateInfoSerialNumbers";
                public const string UpdatePackageItemSortNos = "info/updatePackageItemSortNos";
                public const string UpdatePackageSortNos = "info/updatePackageSortNos";
                public const string SubmitInfo = "info/submit";
            }

            public class SelfMb
            {
                /// <summary>
                /// This group uses capitalized action names, unlike the lower camel case in the
                /// Infos group; the strings are sent exactly as written.
                /// </summary>
                public const string AddNode = "selfmb/AddNode";
                public const string DeleteNode = "selfmb/DeleteNode";
                public const string GetNodes = "selfmb/GetNodes";
                public const string UpdateNodeCell = "selfmb/UpdateNodeCell";
                public const string UpdateNodeInfo = "selfmb/UpdateNodeInfo";
                public const string UpdateNodeSort = "selfmb/UpdateNodeSort";
                public const string GetOtherProjectSelfMbList = "selfmb/GetOtherProjectSelfMbList";
                /// <summary>
                /// The route ends in "2" while the constant name does not; the string is what the
                /// server receives.
                /// </summary>
                public const string CopySeletedSelfMbs = "selfmb/CopySeletedSelfMbs2";
                public const string UpSelfMb = "selfmb/upSelfMb";
                public const string DownSelfMb = "selfmb/downSelfMb";
                public const string UpGradeSelfMb = "selfmb/upGradeSelfMb";
                public const string DownGradeSelfMb = "selfmb/downGradeSelfMb";
            }

            public class BaoYanDan
            {
                /// <summary>
                /// Routes here start with a capitalized "BaoYanDan/" prefix, and the later entries
                /// switch to lower camel case for the action part.
                /// </summary>
                public const string AddBaoYanDan = "BaoYanDan/AddBaoYanDan";
                public const string DeleteBaoYanDan = "BaoYanDan/DeleteBaoYanDan";
                public const string GetBaoYanDanList = "BaoYanDan/GetBaoYanDanList";
                public const string UpdateBaoYanDanCell = "BaoYanDan/UpdateBaoYanDanCell";
                public const string UpdateBaoYanDanInfo = "BaoYanDan/UpdateBaoYanDanInfo";
                public const string UpdateBaoYanDanSort = "BaoYanDan/UpdateBaoYanDanSort";
                public const string UpBaoYanDan = "BaoYanDan/upBaoYanDan";
                public const string DownBaoYanDan = "BaoYanDan/downBaoYanDan";
                public const string UpGradeBaoYanDan = "BaoYanDan/upGradeBaoYanDan";
                public const string DownGradeBaoYanDan = "BaoYanDan/downGradeBaoYanDan";
                public const string GetOtherProjectBaoYanDanList = "BaoYanDan/getOtherProjectBaoYanDanList";
                public const string CopySeletedBaoYanDan = "BaoYanDan/copySeletedBaoYanDan";
            }

            public class Axis
            {
                public const string AddAxis = "Axis/AddAxis";
                public const string GetAxes = "Axis/GetAxes";
                public const string DeleteAxis = "Axis/DeleteAxis";
                public const string UpdateAxisItems = "Axis/UpdateAxisItems";
            }

            public class TablePackages
            {
                /// <summary>
                /// Table package routes, appended to the per-project base in _apiUrl.
                /// UpdateBaoYanDateCommand also uses one of them.
                /// </summary>
                public const string Add = "tablePackage/add";
                public const string BatchAdd = "tablePackage/batchAdd";
                public const string Delete = "tablePackage/delete";
                public const string GetAll = "tablePackage/all";
                public const string UpdateName = "tablePackage/updateName";
                public const string UpdateSortNos = "tablePackage/updateSortNos";
                public const string UpdateBaoYanDate = "tablePackage/updateBaoYanDate";
                public const string CompareTablePackage = "tablePackage/compareTablePackage";
                public const string GetPlannedCompletionDate = "tablePackage/getPlannedCompletionDate";
                public const string UpdatePlannedCompletionDate = "tablePackage/updatePlannedCompletionDate";
                public const string UpTablePackage = "tablePackage/upTablePackage";
                public const string DownTablePackage = "tablePackage/downTablePackage";
                public const string UpGradeTablePackage = "tablePackage/upGradeTablePackage";
                public const string DownGradeTablePackage = "tablePackage/downGradeTablePackage";
                /// <summary>
                /// Used with a tablePackageId query value on a GET.
                /// </summary>
                public const string TurnRootHidden = "tablePackage/turnRootHidden";
                public const string SetBatchPlannedCompletionDate = "tablePackage/setBatchPlannedCompletionDate";
                public const string GetTablePackageVersion = "tablePackage/getTablePackageVersion";
            }

            public class Signature
            {
                public const string GetSignatureAuth = "signature/getSignatureAuth";
                public const string GetCompanys = "signature/getCompanys";
                public const string GetSignSetting = "signature/getSignSetting";
                public const string GetArchiveCategory = "signature/getArchiveCategory";
                public const string SetSignSetting = "signature/setSignSetting";
                public const string GetSubmittableStatus = "signature/getSubmittableStatus";
                public const string SubmitSignFlow = "signature/submitSignFlow";
            }

            public class SpaceSelfExample
            {
                public const string GetSpaceSelfExampleList = "SpaceSelfExample/GetSpaceSelfExampleList";
                public const string AddSpaceSelfExample = "SpaceSelfExample/AddSpaceSelfExample";
                public const string DeleteSpaceSelfExample = "SpaceSelfExample/DeleteSpaceSelfExample";
            }

            public class Wbs
            {
                public const string GetList = "wbs/getList";
                public const string GetVersion = "wbs/getVersion";
                public const string DeleteNodes = "wbs/deleteNodes";
                public const string AddInfoNodes = "wbs/addInfoNodes";
                public const string UpdateSortNos = "wbs/updateSortNos";
                /// <summary>
                /// The spelling "Fodler" in this route is sent as written, and
                /// ApiModels.Wbs.AddFodlerNodesModel uses the same spelling.
                /// </summary>
                public const string AddFodlerNodes = "wbs/addFodlerNodes";
                public const string UpdateNodeName = "wbs/updateNodeName";
                public const string UpdateNodesGrade = "wbs/updateNodesGrade";
            }
        }
    }
}
