/*
 * Event carrying the search type; Mode left unset defaults to Mb, the enum's zero value.
 */
using NY.Common.Bus;

namespace GarroRa.Events.Mains
{
    /// <summary>
    /// 打开搜索窗口将会发生
    /// </summary>
    internal class OpenSearchFormEvent : Event
    {
        /// <summary>
        /// 检索的类型
        /// </summary>
        public ViewMode Mode { get; set; }

        public enum ViewMode
        {
            Mb,
            Package
        }
    }
}
