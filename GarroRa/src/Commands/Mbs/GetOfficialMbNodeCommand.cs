using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取预编资料命令。<br />
    /// </summary>
    class GetOfficialMbNodeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回节点。<br />
        /// </summary>
        public MbNodeModel ReturnNode { get; set; }
    }
}
