using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 添加资料节点命令。<br />
    /// </summary>
    class AddInfoNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置父级Id。<br />
        /// </summary>
        public long? ParentId { get; set; }

        /// <summary>
        /// 获取或设置资料Id列表。<br />
        /// </summary>
        public List<long> InfoIds { get; set; }

        /// <summary>
        /// 获取或设置节点类型列表（资料Id，节点类型）。<br />
        /// </summary>
        public Dictionary<long, MbNodeType> NodeTypes { get; set; }

        /// <summary>
        /// 获取或设置返回创建的资料列表。<br />
        /// </summary>
        public List<WbsModel> ReturnNodes { get; set; }
    }
}
