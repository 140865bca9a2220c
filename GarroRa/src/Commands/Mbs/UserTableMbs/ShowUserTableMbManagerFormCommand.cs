namespace GarroRa.Commands.Mbs.UserTableMbs
{
    /// <summary>
    /// 显示资料管理命令。<br />
    /// </summary>
    class ShowUserTableMbManagerFormCommand : NY.Common.Bus.Command
    {
    }
}
