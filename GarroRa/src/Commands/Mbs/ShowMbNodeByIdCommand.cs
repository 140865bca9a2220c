using GarroRa.Models;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 显示指定节点命令。<br />
    /// </summary>
    public class ShowMbNodeByIdCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否选中。<br />
        /// </summary>
        public bool IsSel { get; set; }

        /// <summary>
        /// 获取或设置节点Id。<br />
        /// </summary>
        public long NodeId { get; set; }
    }
}
