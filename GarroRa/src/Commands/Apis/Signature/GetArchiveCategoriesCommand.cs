using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 获取归档类别列表的命令。<br />
    /// </summary>
    class GetArchiveCategoriesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回归档类别列表。<br />
        /// </summary>
        public List<ArchiveCategoryModel> ReturnArchiveCategories { get; set; }
    }
}
