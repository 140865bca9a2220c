namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 关闭参数设计窗体命令。<br />
    /// </summary>
    class CloseParameterDesignFormCommand : NY.Common.Bus.Command
    {
    }
}
