using GarroRa.Models;

namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 提交签字命令。<br />
    /// </summary>
    class SubmitSignCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料信息Id。<br />
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 获取或设置是否已经开启签字流程命令。<br />
        /// </summary>
        public bool IsSubmitFlow { get; set; }

        /// <summary>
        /// 获取或设置签字XML数据。<br />
        /// </summary>
        public string Xml { get; set; }

        /// <summary>
        /// 获取或设置JSON格式签字数据。<br />
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// 获取或设置表格文件XML数据。<br />
        /// </summary>
        public string TbXml { get; set; }

        /// <summary>
        /// 获取或设置返回状态。<br />
        /// </summary>
        public StatusModel ReturnStatus { get; set; }
        
        /// <summary>
        /// 签字提交状态模型。<br />
        /// </summary>
        public class StatusModel
        {
            /// <summary>
            /// 获取或设置状态码。<br />
            /// </summary>
            public int Code { get; set; }
            /// <summary>
            /// Code is compared against these constants: 1 means the submission succeeded, 0 means
            /// it failed. Code also defaults to 0, so an unset status reads as FAILED.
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
