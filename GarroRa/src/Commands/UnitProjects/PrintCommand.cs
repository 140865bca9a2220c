using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 打印
    /// </summary>
    internal class PrintCommand : Command
    {
    }
}
