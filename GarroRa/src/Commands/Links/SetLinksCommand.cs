using BraroRia.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Links
{
    /// <summary>
    /// 设置超链接命令。<br />
    /// </summary>
    class SetLinksCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置超链接。<br />
        /// </summary>
        public List<LinkNodeModel> Links { get; set; }
    }
}
