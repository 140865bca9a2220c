using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 生成报验单
    /// </summary>
    internal class ShowBuildBaoYanCommand : Command
    {
    }
}
