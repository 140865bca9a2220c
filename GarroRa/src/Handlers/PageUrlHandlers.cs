/*
 * Builds the URLs of client web pages and performs no request itself. Most pages sit under the
 * site URL, the client segment and the project id, through GetPageUrl. The official package and
 * specification pages use the second site URL. The remark and enterprise-import pages use the
 * "site" config value, read at each call.
 */
using NY.Common.Bus;
using NY.Common.Utils;
using GarroRa.Commands.PageUrls;
using GarroRa.Utils;

namespace GarroRa.Handlers
{
    class PageUrlHandlers :
        ICommandHandler<GetMbsPageCommand>,
        ICommandHandler<GetUnitProjectsPageCommand>,
        ICommandHandler<GetTablePackageDetailsPageCommand>,
        ICommandHandler<GetTablePackageEditPageCommand>,
        ICommandHandler<GetOfficialPackagePageCommand>,
        ICommandHandler<GetSpecificationPageCommand>,
        ICommandHandler<GetRemarkPageCommand>,
        ICommandHandler<GetProjects4EnterprisePageCommand>,
        ICommandHandler<GetCenterPageCommand>,
        ICommandHandler<GetInfoAttachmentPageCommand>,
        ICommandHandler<GetCopyPackagePageCommand>,
        ICommandHandler<GetProjectPackagePageCommand>,
        ICommandHandler<GetTemplatePackagePageCommand>,
        ICommandHandler<GetPackage4EnterprisePageCommand>
    {
        /// <summary>
        /// The first four paths are relative to GetPageUrl; the two starting with a slash are
        /// appended straight to the configured "site" value.
        /// </summary>
        private const string MbsPath = "home/selectMbs";
        private const string UnitProjectsPath = "home/selectUnitProjects";
        private const string CenterPath = "home/centerPage";
        private const string InfoAttachmentPath = "info/attachment";
        private const string RemarkPath = "/client/node/editremark";
        private const string OrgImportSelfNodes = "/client/home/orgImportSelfNodes";
        private readonly string _siteUrl;
        private readonly string _tbSiteUrl;
        private readonly long _projectId;
        /// <summary>
        /// Joins with plain slashes and no trimming. Example: a site URL S and project 12 with
        /// MbsPath give "S/client/12/home/selectMbs".
        /// </summary>
        private string GetPageUrl(string path)
        {
            return $"{_siteUrl}/client/{_projectId}/{path}";
        }
        public PageUrlHandlers(long projectId, string siteUrl, string tbSiteUrl)
        {
            _tbSiteUrl = tbSiteUrl;
            _siteUrl = siteUrl;
            _projectId = projectId;
        }

        #region GetMbsPageCommand


        public void Handle(GetMbsPageCommand command)
        {
            command.ReturnUrl = GetPageUrl(MbsPath);
        }
        #endregion

        #region GetUnitProjectsPageCommand
        public void Handle(GetUnitProjectsPageCommand command)
        {
            command.ReturnUrl = GetPageUrl(UnitProjectsPath);
        }
        #endregion


        #region GetTablePackageDetailsPageCommand

        public void Handle(GetTablePackageDetailsPageCommand command)
        {
            // Example: TablePackageId 5 with site URL S and project 12 gives
            // "S/client/12/tablePackage/details/5".
            command.ReturnUrl = GetPageUrl($"tablePackage/details/{command.TablePackageId}");
        }
        #endregion


        #region GetTablePackageEditPageCommand

        public void Handle(GetTablePackageEditPageCommand command)
        {
            command.ReturnUrl = GetPageUrl($"tablePackage/edit/{command.TablePackageId}");
        }
        #endregion


        #region GetOfficialPackagePageCommand
        /// <summary>
        /// Uses the station id from ClientLoginType at call time, not this handler's project id.
        /// </summary>
        public void Handle(GetOfficialPackagePageCommand command)
        {
            // 官方包
            command.ReturnUrl = $"{_tbSiteUrl}/ccpzlclient/packageV2/PackageIndexByStationV2?StationId={ClientLoginType.ProjectStationId}";

        }
        #endregion


        #region GetSpecificationPageCommand
        public void Handle(GetSpecificationPageCommand command)
        {
            command.ReturnUrl = $"{_tbSiteUrl}/home/specification/{command.SpecificationId}";
        }
        #endregion



        #region GetRemarkPageCommand
        public void Handle(GetRemarkPageCommand command)
        {
            var site = ConfigUtils.GetConfig("site");
            // Takes project and user from the command, not this handler's project id. Example:
            // site S, node 7, project 12, user 3 give
            // "S/client/node/editremark?nodeId=7&projectId=12&userId=3".
            command.ReturnUrl = $"{site}{RemarkPath}?nodeId={command.NodeId}&projectId={command.ProjectId}&userId={command.UserId}";
        }
        #endregion


        #region GetProjects4EnterprisePageCommand
        public void Handle(GetProjects4EnterprisePageCommand command)
        {
            // 本工程的project
            var site = ConfigUtils.GetConfig("site");
            // Uses the project id given to the constructor.
            command.ReturnUrl = $"{site}{OrgImportSelfNodes}?projectId={_projectId}";
        }
        #endregion


        #region GetCenterPageCommand
        public void Handle(GetCenterPageCommand command)
        {
            command.ReturnUrl = GetPageUrl(CenterPath);
        }
        #endregion


        #region 关联附件页面

        public void Handle(GetInfoAttachmentPageCommand command)
        {
            // Appends the info id as a further path segment after the attachment path.
            command.ReturnUrl = GetPageUrl(InfoAttachmentPath + $"/{command.InfoId}");
        }
        #endregion


        #region 资料复制页面

        public void Handle(GetCopyPackagePageCommand command)
        {
            // Fixed path with no command data; the next three handlers follow the same pattern.
            command.ReturnUrl = GetPageUrl("tablePackage/CopyPackage");
        }
        #endregion

        public void Handle(GetProjectPackagePageCommand command)
        {
            command.ReturnUrl = GetPageUrl("tablePackage/ProjectPackage");
        }

        public void Handle(GetTemplatePackagePageCommand command)
        {
            command.ReturnUrl = GetPageUrl("tablePackage/TemplatePackage");
        }

        public void Handle(GetPackage4EnterprisePageCommand command)
        {
            command.ReturnUrl = GetPageUrl("tablePackage/OrgPackageIndexByStation");
        }
    }
}
