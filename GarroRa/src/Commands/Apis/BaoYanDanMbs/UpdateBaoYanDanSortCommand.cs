using System.Collections.Generic;

namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 更新报验单节点排序
    /// </summary>
    class UpdateBaoYanDanSortCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 自定义报验单节点Id与排序号
        /// </summary>
        public Dictionary<long, int> BaoYanDanIdAndSortNos { get; set; }

        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }
    }
}
