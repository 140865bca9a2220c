using NY.Common.Bus;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取信息表已经关联的包ID
    /// </summary>
    internal class GetInfoTablePackageIdsCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<long> ReturnTablePackageIds { get; set; }
    }
}
