using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 获取其它项目的自定义目录命令
    /// </summary>
    class GetOtherProjectSelfMbNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 获取或设置返回节点
        /// </summary>
        public List<SelfMbNodeModel> ReturnNodes { get; set; }
    }
}
