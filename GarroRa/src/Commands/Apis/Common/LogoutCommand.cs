namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 退出登录
    /// </summary>
    class LogoutCommand : NY.Common.Bus.Command
    {
    }
}
