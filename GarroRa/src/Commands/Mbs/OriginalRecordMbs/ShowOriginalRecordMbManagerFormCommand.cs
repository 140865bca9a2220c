namespace GarroRa.Commands.Mbs.OriginalRecordMbs
{
    /// <summary>
    /// 显示原始记录单管理命令。<br />
    /// </summary>
    class ShowOriginalRecordMbManagerFormCommand : NY.Common.Bus.Command
    {
    }
}
