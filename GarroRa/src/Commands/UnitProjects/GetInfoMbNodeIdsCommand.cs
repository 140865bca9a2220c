using NY.Common.Bus;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取信息表已经关联的目标ID
    /// </summary>
    internal class GetInfoMbNodeIdsCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<long> ReturnMbNodeIds { get; set; }
    }
}
