using NY.Common.Bus;

namespace GarroRa.Events.UnitProjects
{
    /// <summary>
    /// 关闭单位工程将会发生
    /// </summary>
    internal class CloseUnitProjectEvent : Event
    {
    }
}
