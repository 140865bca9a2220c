using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.SpaceSelfExample
{
    /// <summary>
    /// 获取属于目录节点的样例
    /// </summary>
    class GetSpaceSelfExampleListCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置目录节点Id
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回样例列表
        /// </summary>
        public List<SpaceSelfExampleModel> ReturnExamples { get; set; }
    }
}
