using System.Collections.Generic;

namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 获取报验单资料模板目录树
    /// </summary>
    class GetOtherProjectBaoYanDanNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public List<Models.BaoYanDanModel> ReturnNodes { get; set; }

    }
}
