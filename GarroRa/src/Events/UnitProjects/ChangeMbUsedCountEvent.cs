using NY.Common.Bus;

namespace GarroRa.Events.UnitProjects
{
    /// <summary>
    /// 改变一个目标文件的已被数量的事件
    /// 只要是已被了一个目标的表格都应该发此事件
    /// </summary>
    internal class ChangeMbUsedCountEvent : Event
    {
        /// <summary>
        /// mb节点的id
        /// </summary>
        public long Id { get; set; }
    }
}
