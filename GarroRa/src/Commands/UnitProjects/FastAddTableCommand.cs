using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 快速添加表格到当前包
    /// </summary>
    internal class FastAddTableCommand : Command
    {
    }
}
