using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料命令。<br />
    /// </summary>
    public class GetMbHasTableCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回。<br />
        /// </summary>
        public ReturnMbModel ReturnMbs { get; set; }

        /// <summary>
        /// 获取或设置返回资料模型。<br />
        /// </summary>
        public class ReturnMbModel
        {
            /// <summary>
            /// 自定义节点。<br />
            /// </summary>
            public List<SelfMbNodeModel> SelfMbNodes { get; set; }

            /// <summary>
            /// 获取或设置返回节点列表。<br />
            /// </summary>
            public List<MbNodeModel> MbNodes { get; set; }

            /// <summary>
            /// 获取或设置返回资料列表。<br />
            /// </summary>
            public List<MbModel> Mbs { get; set; }
        }
    }
}
