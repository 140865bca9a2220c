namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取表格包详情页面Url命令。<br />
    /// </summary>
    class GetTablePackageDetailsPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置表格包Id。<br />
        /// </summary>
        public long TablePackageId { get; set; }

        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
