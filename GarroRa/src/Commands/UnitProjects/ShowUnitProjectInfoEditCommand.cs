using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 开启单位工程编辑窗口
    /// </summary>
    internal class ShowUnitProjectInfoEditCommand : Command
    {
    }
}
