namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 清除资料节点信息缓存命令。<br />
    /// </summary>
    class ClearMbNodeInfoBufferCommand : NY.Common.Bus.Command
    {
    }
}
