/*
 * Command asking the use count of node MbNodeId; ReturnCount holds the result.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取一个mb节点的作用次数
    /// </summary>
    internal class GetMbUsedCountCommand : Command
    {
        public long MbNodeId { get; set; }
        public int ReturnCount { get; set; }
    }
}
