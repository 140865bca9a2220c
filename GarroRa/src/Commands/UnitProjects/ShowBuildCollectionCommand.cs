using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 显示归集数据
    /// </summary>
    internal class ShowBuildCollectionCommand : Command
    {
    }
}
