using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 获取当前建设项目下的模板
    /// </summary>
    class GetProjectMbsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public List<Models.MbModel> ReturnMbs { get; set; }
    }
}
