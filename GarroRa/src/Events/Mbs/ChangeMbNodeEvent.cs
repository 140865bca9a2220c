using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Events.Mbs
{
    /// <summary>
    /// 目标树节点变化（包括新增，删除，复制，粘贴，包选择等）都会触发此事件
    /// </summary>
    internal class ChangeMbNodeEvent : Event
    {
        /// <summary>
        /// 变更的目标节点
        /// </summary>
        public UniteMbNodeModel Node { get; set; }
    }
}
