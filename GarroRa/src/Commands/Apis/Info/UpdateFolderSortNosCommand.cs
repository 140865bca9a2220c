using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 批量更新文件夹排序
    /// </summary>
    class UpdateFolderSortNosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 文件夹Id与排序号
        /// </summary>
        public Dictionary<long, int> FolderIdAndSortNos { get; set; }
    }
}
