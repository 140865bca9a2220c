using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料子节点命令。<br />
    /// </summary>
    class GetChildMbsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否为资料目录。<br />
        /// </summary>
        public bool OfficialMb { get; set; }
        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }
        /// <summary>
        /// 获取或设置返回子节点。<br />
        /// </summary>
        public List<UniteMbNodeModel> ReturnChildNodes { get; set; }
    }
}
