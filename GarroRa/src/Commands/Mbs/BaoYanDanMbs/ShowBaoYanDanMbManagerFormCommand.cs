namespace GarroRa.Commands.Mbs.BaoYanDanMbs
{
    /// <summary>
    /// 显示报验单管理命令。<br />
    /// </summary>
    class ShowBaoYanDanMbManagerFormCommand : NY.Common.Bus.Command
    {
    }
}
