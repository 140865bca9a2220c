using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取分部分项名称命令。<br />
    /// 获取资料节点的所有父级目录节点名，用指定符号相连。<br />
    /// </summary>
    class GetFbfxNameCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否为官方资料节点。<br />
        /// </summary>
        public bool OfficialMb { get; set; }

        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回值。<br />
        /// </summary>
        public string ReturnName { get; set; }
    }
}
