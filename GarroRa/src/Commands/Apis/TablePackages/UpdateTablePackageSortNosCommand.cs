using System.Collections.Generic;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 更新资料包排序号命令
    /// </summary>
    class UpdateTablePackageSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置Id和排序号Key-Value
        /// </summary>
        public Dictionary<long, int> IdAndSortNos { get; set; }
    }
}
