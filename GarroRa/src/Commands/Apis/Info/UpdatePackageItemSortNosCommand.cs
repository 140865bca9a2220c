using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 批量更新资料包子项排序
    /// </summary>
    class UpdatePackageItemSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包Id
        /// </summary>
        public long PackageId { get; set; }

        /// <summary>
        /// 资料包子节点Id与排序号
        /// </summary>
        public Dictionary<long, int> ItemIdAndSortNos { get; set; }
    }
}
