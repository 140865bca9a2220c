using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 关闭单位工程
    /// </summary>
    internal class CloseUnitProjectCommand : Command
    {
    }
}
