using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料节点命令。<br />
    /// </summary>
    class GetMbNodeInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否为预编资料。<br />
        /// </summary>
        public bool OfficialMb { get; set; }

        /// <summary>
        /// 获取或设置目录节点id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回值。<br />
        /// </summary>
        public UniteMbNodeModel ReturnInfo { get; set; }
    }
}
