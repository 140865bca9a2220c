using BraroRia.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Links
{
    /// <summary>
    /// 获取超链接命令。<br />
    /// </summary>
    class GetLinksCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回超链接。<br />
        /// </summary>
        public List<LinkNodeModel> ReturnLinks { get; set; }
    }
}
