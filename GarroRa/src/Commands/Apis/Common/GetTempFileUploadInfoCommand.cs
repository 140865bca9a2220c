namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 获取临时文件上传信息
    /// </summary>
    class GetTempFileUploadInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Upload instructions for a temporary file. Send a PUT to PutUrl with Authorization as the
        /// header value, then use FilePath to refer to the uploaded file later.
        /// </summary>
        public class ResultModel
        {
            /// <summary>
            /// 向 putUrl 发送 PUT 请求时所需的 Authorization 请求头的值
            /// </summary>
            public string Authorization { get; set; }

            /// <summary>
            /// 上传用 Url, 通过 PUT 方法请求
            /// </summary>
            public string PutUrl { get; set; }

            /// <summary>
            /// 文件完整路径
            /// </summary>
            public string FilePath { get; set; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件大小(单位:字节)
        /// </summary>
        public long FileLength { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ResultModel ReturnResult { get; set; }
    }
}
