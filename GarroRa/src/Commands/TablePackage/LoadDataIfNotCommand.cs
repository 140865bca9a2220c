using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 如果没有加载则执行加载
    /// 注意：调用此命令之前必须执行需要执行RefreshDataCommand和AddTreeBoxControlCommand命令
    /// </summary>
    internal class LoadDataIfNotCommand : Command
    {
    }
}
