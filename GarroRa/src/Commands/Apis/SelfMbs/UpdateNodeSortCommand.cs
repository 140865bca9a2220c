using System.Collections.Generic;

namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 更新节点排序
    /// </summary>
    class UpdateNodeSortCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 节点Id与排序号
        /// </summary>
        public Dictionary<long, int> IdAndSortNos { get; set; }
    }
}
