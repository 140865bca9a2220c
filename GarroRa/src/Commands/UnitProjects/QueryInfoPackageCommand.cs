using NY.Common.Bus;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 查找信息表关联的包
    /// </summary>
    internal class QueryInfoPackageCommand : Command
    {
        /// <summary>
        /// 包ID
        /// </summary>
        public long TablePackageId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public List<InfoPackageModel> ReturnValue { get; set; }
    }
}
