using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.GuiFans
{
    /// <summary>
    /// 加载归表数据
    /// </summary>
    internal class LoadDataCommand : Command
    {
        /// <summary>
        /// 需要归表的节点
        /// </summary>
        public UniteMbNodeModel MbNode { get; set; }
    }
}
