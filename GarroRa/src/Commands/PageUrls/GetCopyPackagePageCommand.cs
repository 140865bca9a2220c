namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取拷贝包资料页面页面Url命令。<br />
    /// </summary>
    class GetCopyPackagePageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
