using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料信息命令。<br />
    /// </summary>
    public class GetMbInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回值。<br />
        /// </summary>
        public MbInfoModel ReturnMbInfo { get; set; }

        /// <summary>
        /// 获取或设置资料节点信息模型。<br />
        /// </summary>
        public class MbInfoModel
        {
            /// <summary>
            /// 获取或设置资料模型。<br />
            /// </summary>
            /// <value>资料模型</value>
            public MbModel Mb { get; set; }

            /// <summary>
            /// 获取或设置资料节点模型。<br />
            /// </summary>
            /// <value>资料节点模型</value>
            public MbNodeModel MbNode { get; set; }
        }
    }
}
