namespace GarroRa.Commands.PageUrls
{
    /// <summary>
    /// 获取备注页面Url命令。<br />
    /// </summary>
    class GetRemarkPageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置用户Id。<br />
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long NodeId { get; set; }


        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 获取或设置返回Url。<br />
        /// </summary>
        public string ReturnUrl { get; set; }
    }
}
