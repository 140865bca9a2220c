using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 单位工程选择
    /// </summary>
    internal class ShowUnitProjectSelectCommand : Command
    {
    }
}
