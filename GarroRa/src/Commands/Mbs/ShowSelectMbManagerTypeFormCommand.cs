namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 显示资料类型选择窗体命令。<br />
    /// </summary>
    class ShowSelectMbManagerTypeFormCommand : NY.Common.Bus.Command
    {
    }
}
