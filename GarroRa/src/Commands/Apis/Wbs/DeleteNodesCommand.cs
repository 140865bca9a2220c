using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 删除资料列表命令。<br />
    /// </summary>
    class DeleteNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置节点列表。<br />
        /// </summary>
        public List<long> Ids { get; set; }
    }
}
