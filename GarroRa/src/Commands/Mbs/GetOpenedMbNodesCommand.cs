using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取已开资料节点命令。<br />
    /// </summary>
    class GetOpenedMbNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回节点。<br />
        /// </summary>
        public List<MbNodeModel> ReturnNodes { get; set; }
    }
}
