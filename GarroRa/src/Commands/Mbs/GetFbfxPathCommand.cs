using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取分部分项路径命令。<br />
    /// 获取资料节点的文件夹层级路径。<br />
    /// </summary>
    class GetFbfxPathCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否为资料目录节点。<br />
        /// </summary>
        public bool OfficialMb { get; set; }

        /// <summary>
        /// 获取或设置资料节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回名称路径。<br />
        /// </summary>
        public string[] ReturnName { get; set; }
    }
}
