using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 批量更新资料节点排序
    /// </summary>
    class UpdateInfoSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 资料节点Id与排序号
        /// </summary>
        public Dictionary<long, int> InfoIdAndSortNos { get; set; }
    }
}
