using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 生成原始记录
    /// </summary>
    internal class ShowBuildYuanShiCommand : Command
    {
    }
}
