using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料节点表格数据命令。<br />
    /// </summary>
    class GetMbNodeCellDataCommand : NY.Common.Bus.Command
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
        /// 获取或设置返回表格数据。<br />
        /// </summary>
        public byte[] ReturnCellData { get; set; }
    }
}
