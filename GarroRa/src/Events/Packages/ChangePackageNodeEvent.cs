using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Events.Packages
{
    /// <summary>
    /// 包树节点变化（删除，新增，复制，粘贴，临时移动）会触发此事件
    /// </summary>
    internal class ChangePackageNodeEvent : Event
    {
        /// <summary>
        /// 在这些变化中同时会发生的包的变化
        /// </summary>
        public TablePackageModel Package { get; set; }

        /// <summary>
        /// 在这些变化中同时会发生的目标文件变化
        /// </summary>
        public UniteMbNodeModel MbNode { get; set; }
    }
}
