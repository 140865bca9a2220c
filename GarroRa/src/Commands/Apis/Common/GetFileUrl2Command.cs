namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 获取签章文件的下载地址
    /// </summary>
    class GetFileUrl2Command : NY.Common.Bus.Command
    {
        /// <summary>
        /// 文件Id
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 返回文件的下载地址
        /// </summary>
        public string ReturnFileUrl { get; set; }
    }
}
