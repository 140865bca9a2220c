using GarroRa.Models;

namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 设置签字参数的命令。<br />
    /// </summary>
    class SetSignSettingCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id。<br />
        /// </summary>
        public long InfoId { get; set; }
        /// <summary>
        /// 获取或设置签字参数设置。<br />
        /// </summary>
        public SignSettingModel SignSetting { get; set; }
        /// <summary>
        /// 获取或设置返回状态。<br />
        /// </summary>
        public StatusModel ReturnStatus { get; set; }
        /// <summary>
        /// 签字设置状态模型。<br />
        /// </summary>
        public class StatusModel
        {
            /// <summary>
            /// 获取或设置状态码。<br />
            /// </summary>
            public int Code { get; set; }
            /// <summary>
            /// Same codes as the submit status: 1 for success, 0 for failure, and an unset Code of
            /// 0 reads as FAILED.
            /// </summary>
            public const int SUCCESSED=1;
            public const int FAILED=0;
            /// <summary>
            /// 获取或设置返回消息。<br />
            /// </summary>
            public string Message { get; set; }
        }
    }
}
