using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取资料Id列表命令。<br />
    /// </summary>
    class GetMbIdsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回节点。<br />
        /// </summary>
        public List<long> ReturnNodes { get; set; }
    }
}
