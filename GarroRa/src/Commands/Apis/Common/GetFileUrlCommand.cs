namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 获取文件的下载地址
    /// </summary>
    class GetFileUrlCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 文件Id
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 返回文件的下载地址
        /// </summary>
        public string ReturnFileUrl { get; set; }
    }
}
