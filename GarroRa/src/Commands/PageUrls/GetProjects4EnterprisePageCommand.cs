namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取项目包企业级页面Url命令。<br />
    /// </summary>
    class GetProjects4EnterprisePageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
