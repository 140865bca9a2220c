namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取资料附件页面Url命令。<br />
    /// </summary>
    class GetInfoAttachmentPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id。<br />
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
