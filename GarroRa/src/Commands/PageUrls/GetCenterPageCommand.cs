namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取个人中心页面Url命令。<br />
    /// </summary>
    class GetCenterPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
