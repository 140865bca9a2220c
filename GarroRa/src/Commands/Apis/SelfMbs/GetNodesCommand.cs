using System.Collections.Generic;

namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 获取节点列表
    /// </summary>
    class GetNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public List<Models.SelfMbNodeModel> ReturnNodes { get; set; }
    }
}
