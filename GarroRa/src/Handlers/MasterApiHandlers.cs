/*
 * Runs three bus commands against a remote client API, using a token, a site URL and a current
 * project id that are all fixed at construction. The two listing handlers fetch a ProjectsInfo
 * through ApiRequest.Get and copy each entry into the command's ReturnProjects, leaving out the
 * current project. The caller reads the result from the command object after dispatch, because the
 * handlers return nothing. The save handler sends its values as query parameters on a GET and
 * ignores the reply.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.Utils;
using GarroRa.Commands.Apis.Master;
using GarroRa.Models;

namespace GarroRa.Handlers
{
    /// <summary>
    /// A single instance serves all three command types, so every handler shares the same token,
    /// base URL and excluded project id.
    /// </summary>
    internal class MasterApiHandlers : ICommandHandler<GetProjectsWithJoinedCommand>,
        ICommandHandler<GetProjectsWithEnterpriseCommand>,
        ICommandHandler<SaveProjectInformationTypeCommand>
    {
        /// <summary>
        /// Ends in "/clientApi/", so the relative paths in ApiPaths are appended with no extra
        /// separator. A siteUrl of S gives S/clientApi/project/GetProjectsWithJoined.
        /// </summary>
        private readonly string _apiUrl;
        private ICommandSender _commandSender;
        private IEventPublisher _eventPublisher;
        private ILogFactory _logFactory;
        private ILog _log;
        /// <summary>
        /// Passed to every ApiRequest built by CreateApiRequestWithToken.
        /// </summary>
        private string _tokenId;
        /// <summary>
        /// Id of the current project, which both listing handlers leave out of every category they
        /// return.
        /// </summary>
        private long _projectId;

        /// <summary>
        /// Builds a new request for each call, so no request state is carried between handlers.
        /// </summary>
        private ApiRequest CreateApiRequestWithToken()
        {
            return new ApiRequest(this._tokenId);
        }

        public MasterApiHandlers(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory,
            string siteUrl,
            string tokenId, long projectId)
        {
            this._commandSender = commandSender;
            this._eventPublisher = eventPublisher;
            this._logFactory = logFactory;
            this._log = logFactory.Create<ApiHandlers>();
            this._apiUrl = siteUrl + "/clientApi/";
            this._tokenId = tokenId;
            this._projectId = projectId;
        }

        public void Handle(GetProjectsWithJoinedCommand command)
        {
            ApiRequest apiRequest = CreateApiRequestWithToken();
            // The response may be null, so each category below is read through a null-conditional
            // check.
            ApiModels.Project.ProjectsInfo projects = apiRequest.Get<ApiModels.Project.ProjectsInfo>(_apiUrl + ApiPaths.Project.GetProjectsWithJoined, null);
            // ReturnProjects is replaced before any copying. When the response is null, the caller
            // still gets a new, unfilled ProjectsInfo rather than a value left over from an
            // earlier dispatch.
            command.ReturnProjects = new GetProjectsWithJoinedCommand.ProjectsInfo();
            if (projects?.MyProjects != null)
            {
                foreach (var item in projects.MyProjects)
                {
                    // Leaves out the current project. The same check is repeated in every category
                    // loop, so it never appears in any list.
                    if (item.Id == _projectId)
                        continue;
                    // Only Id and a display name are kept. For Name "Alpha" and Memo "east" the
                    // name becomes "Alpha(east)". For a null or empty Memo it stays "Alpha".
                    command.ReturnProjects.MyProjects.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
            // Categories are copied independently, so a project listed under several categories is
            // added to each of them.
            if (projects?.ManagedStations != null)
            {
                foreach (var item in projects.ManagedStations)
                {
                    if (item.Id == _projectId)
                        continue;
                    command.ReturnProjects.ManagedStations.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
            // Same copy and exclusion as the two loops above, here for joined projects.
            if (projects?.JoinedProjects != null)
            {
                foreach (var item in projects.JoinedProjects)
                {
                    if (item.Id == _projectId)
                        continue;
                    command.ReturnProjects.JoinedProjects.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
        }

        /// <summary>
        /// Mirrors the joined-projects handler but calls a different endpoint. It fills
        /// EnterpriseProjects where that handler fills ManagedStations.
        /// </summary>
        public void Handle(GetProjectsWithEnterpriseCommand command)
        {
            ApiRequest apiRequest = CreateApiRequestWithToken();
            ApiModels.Project.ProjectsInfo projects = apiRequest.Get<ApiModels.Project.ProjectsInfo>(_apiUrl + ApiPaths.Project.GetProjectsWithEnterprise, null);
            // Replaced before filling, as in the other listing handler, so a null response still
            // yields a new, unfilled result.
            command.ReturnProjects = new GetProjectsWithEnterpriseCommand.ProjectsInfo();
            if (projects?.MyProjects != null)
            {
                foreach (var item in projects.MyProjects)
                {
                    if (item.Id == _projectId)
                        continue;
                    command.ReturnProjects.MyProjects.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
            // Enterprise entries get the same exclusion and "Name(Memo)" formatting as the other
            // categories.
            if (projects?.EnterpriseProjects != null)
            {
                foreach (var item in projects.EnterpriseProjects)
                {
                    if (item.Id == _projectId)
                        continue;
                    command.ReturnProjects.EnterpriseProjects.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
            // Joined projects are copied with the same rules used for the other categories.
            if (projects?.JoinedProjects != null)
            {
                foreach (var item in projects.JoinedProjects)
                {
                    if (item.Id == _projectId)
                        continue;
                    command.ReturnProjects.JoinedProjects.Add(new ProjectModel()
                    {
                        Id = item.Id,
                        Name = string.IsNullOrEmpty(item.Memo) ? item.Name : $"{item.Name}({item.Memo})"
                    });
                }
            }
        }

        /// <summary>
        /// The values are sent in the query string of a GET. ProjectId 42 and Type 3 produce
        /// "...SaveProjectInformationType?projectId=42&amp;type=3". The response is discarded, so
        /// the caller receives no confirmation through the command.
        /// </summary>
        public void Handle(SaveProjectInformationTypeCommand command)
        {
            ApiRequest apiRequest = CreateApiRequestWithToken();
            apiRequest.Get($"{_apiUrl}{ApiPaths.Project.SaveProjectInformationType}?projectId={command.ProjectId}&type={command.Type}", null);
        }

        #region Some classes

        /// <summary>
        /// Nested types that give the shapes the API's JSON is read into or written from.
        /// </summary>
        private class ApiModels
        {
            public class SelfMbs
            {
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

                public class AddNodeResultModel
                {
                    public long Id { get; set; }

                    public long? CellFileId { get; set; }
                }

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
                    /// <summary>
                    /// Maps each node id to its new sort number, so several nodes can be reordered
                    /// in one request.
                    /// </summary>
                    public Dictionary<long, int> IdAndSortNos { get; set; }
                }
            }

            public class Project
            {
                /// <summary>
                /// Of these fields, the handlers read only Id, Name and Memo. The station, deleted
                /// flag and user id lists are not copied into the returned ProjectModel.
                /// </summary>
                public class ProjectModel
                {
                    public long Id { get; set; }

                    public string Name { get; set; }

                    public string Memo { get; set; }

                    public long StationId { get; set; }

                    public int StatelliteId { get; set; }

                    public bool Deleted { get; set; }

                    public List<int> ManagerUserIds { get; set; }

                    public List<int> ViewerUserIds { get; set; }

                    public List<int> EditorUserIds { get; set; }
                }

                /// <summary>
                /// Any of these lists may be absent from the response. The handlers skip a null
                /// list rather than failing.
                /// </summary>
                public class ProjectsInfo
                {
                    public List<ProjectModel> MyProjects { get; set; }

                    public List<ProjectModel> ManagedStations { get; set; }

                    public List<ProjectModel> JoinedProjects { get; set; }

                    public List<ProjectModel> EnterpriseProjects { get; set; }
                }
            }
        }

        /// <summary>
        /// Paths relative to _apiUrl. Each handler adds the one it needs to the base URL.
        /// </summary>
        private class ApiPaths
        {
            public class Project
            {
                /// <summary>
                /// Used by the handler that returns my, managed and joined projects.
                /// </summary>
                public const string GetProjectsWithJoined = "project/GetProjectsWithJoined";
                /// <summary>
                /// Called with projectId and type appended as query parameters.
                /// </summary>
                public const string SaveProjectInformationType = "project/SaveProjectInformationType";
                /// <summary>
                /// Used by the handler that returns my, enterprise and joined projects.
                /// </summary>
                public const string GetProjectsWithEnterprise = "project/GetProjectsWithEnterprise";
            }
        }

        #endregion
    }
}
