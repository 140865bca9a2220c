using GarroRa.Models;

namespace GarroRa.Commands.Links
{
    /// <summary>
    /// 获取超链接路径命令。<br />
    /// </summary>
    class GetLinkPathStringCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置超链接Id。<br />
        /// </summary>
        public string LinkId { get; set; }

        /// <summary>
        /// 获取或设置分隔符。<br />
        /// </summary>
        public string SplitChar { get; set; }

        /// <summary>
        /// 获取或设置返回路径。<br />
        /// </summary>
        public string ReturnPathString { get; set; }
    }
}
