using NY.Common.Bus;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 刷新包表格
    /// </summary>
    internal class RefreshDataCommand : Command
    {
    }
}
