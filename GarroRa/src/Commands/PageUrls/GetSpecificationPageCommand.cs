namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取规范页面Url命令。<br />
    /// </summary>
    class GetSpecificationPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置规范Id。<br />
        /// </summary>
        public long SpecificationId { get; set; }

        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
