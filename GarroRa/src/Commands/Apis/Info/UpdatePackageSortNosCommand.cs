using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 批量更新资料包排序
    /// </summary>
    class UpdatePackageSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 资料包Id与排序号
        /// </summary>
        public Dictionary<long, int> PackageIdAndSortNos { get; set; }
    }
}
