namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 显示自定义资料管理窗口命令。<br />
    /// </summary>
    class ShowSelfMbManageFormCommand : NY.Common.Bus.Command
    {
    }
}
