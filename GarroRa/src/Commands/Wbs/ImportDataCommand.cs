using NY.Common.Bus;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Wbs
{
    /// <summary>
    /// 导入wbs的表格
    /// </summary>
    internal class ImportDataCommand : Command
    {
        /// <summary>
        /// 导入wbs的节点
        /// 注意：第一个无层级的分项结构必须为p1
        /// </summary>
        public List<WbsModel> WbsNodes;
    }
}
