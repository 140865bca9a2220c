using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取一个包的作用次数
    /// </summary>
    internal class GetTablePackageUsedCountCommand : Command
    {
        /// <summary>
        /// 包ID
        /// </summary>
        public long TablePackeageId { get; set; }

        /// <summary>
        /// 限定在此节点下的作用次数，不填代表没有限制
        /// </summary>
        public long? MbNodeId { get; set; }

        /// <summary>
        /// Filled in by the handler; when MbNodeId is set, only uses under that node are counted.
        /// </summary>
        public int ReturnCount { get; set; }
    }
}
