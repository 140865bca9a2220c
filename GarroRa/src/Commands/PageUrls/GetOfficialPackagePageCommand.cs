namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取预编包资料页面Url命令。<br />
    /// </summary>
    class GetOfficialPackagePageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
