using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取自定义文件夹命令。<br />
    /// </summary>
    class GetOpenedSelfMbNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回节点。<br />
        /// </summary>
        public List<SelfMbNodeModel> ReturnNodes { get; set; }
    }
}
