using NY.Common.Bus;

namespace GarroRa.Events.UnitProjects
{
    /// <summary>
    /// 改变一个包的已被数量的事件
    /// 只要是已被了一个包的表格都应该发此事件
    /// </summary>
    internal class ChangeTablePackageUsedCountEvent : Event
    {
        /// <summary>
        /// TablePackage的Id
        /// </summary>
        public long Id { get; set; }
    }
}
