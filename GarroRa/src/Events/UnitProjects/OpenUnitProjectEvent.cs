/*
 * Event carrying the opened unit project's ID and name in UnitProjectId and UnitProjectName.
 */
using NY.Common.Bus;

namespace GarroRa.Events.UnitProjects
{
    /// <summary>
    /// 打开单位工程将会发生
    /// </summary>
    internal class OpenUnitProjectEvent : Event
    {
        public long UnitProjectId { get; set; }
        public string UnitProjectName { get; set; }
    }
}
