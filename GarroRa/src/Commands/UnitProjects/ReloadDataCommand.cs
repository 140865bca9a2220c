using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 重新加载单位工程
    /// </summary>
    internal class ReloadDataCommand : Command
    {
    }
}
