namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 重新加载自定义资料命令。<br />
    /// </summary>
    class ReloadSelfMbCommand : NY.Common.Bus.Command
    {
    }
}
