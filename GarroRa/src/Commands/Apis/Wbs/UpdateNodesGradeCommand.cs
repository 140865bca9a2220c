using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 更新节点列表层级命令。<br />
    /// </summary>
    class UpdateNodesGradeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置父Id。<br />
        /// </summary>
        public long? ParentId { get; set; }

        /// <summary>
        /// 获取或设置id列表。<br />
        /// </summary>
        public List<long> Ids { get; set; }
    }
}
