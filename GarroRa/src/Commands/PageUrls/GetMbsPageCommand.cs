namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取资料模板页面Url命令。<br />
    /// </summary>
    class GetMbsPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
