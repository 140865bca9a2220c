/*
 * Event carrying the refresh type; Mode left unset defaults to Mb, the enum's zero value.
 */
using NY.Common.Bus;

namespace GarroRa.Events.Mains
{
    /// <summary>
    /// 刷新数据将会发生
    /// </summary>
    internal class RefreshDataEvent : Event
    {
        /// <summary>
        /// 刷新数据的类型
        /// </summary>
        public ViewMode Mode { get; set; }

        public enum ViewMode
        {
            Mb,
            Package
        }
    }
}
