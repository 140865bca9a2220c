namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 刷新数据命令。<br />
    /// </summary>
    class RefreshDataCommand : NY.Common.Bus.Command
    {
    }
}
