using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 刷新整个单位工程的部分数据（可选择性刷新）
    /// </summary>
    internal class RefreshDataCommand : Command
    {
    }
}
