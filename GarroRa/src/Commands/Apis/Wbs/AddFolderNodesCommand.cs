using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 添加文件夹节点命令。<br />
    /// </summary>
    class AddFolderNodesCommand : NY.Common.Bus.Command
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
        /// 获取或设置名称列表。<br />
        /// </summary>
        public List<string> Names { get; set; }

        /// <summary>
        /// 获取或设置返回创建的资料列表。<br />
        /// </summary>
        public List<WbsModel> ReturnNodes { get; set; }
    }
}
