using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 更新节点排序命令。<br />
    /// </summary>
    class UpdateSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置Id和SortNo。<br />
        /// </summary>
        public Dictionary<long, int> IdAndSortNos { get; set; }
    }
}
