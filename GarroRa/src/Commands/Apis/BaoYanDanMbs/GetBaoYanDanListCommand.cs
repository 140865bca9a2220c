using System.Collections.Generic;

namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 获取报验单资料模板目录树
    /// </summary>
    class GetBaoYanDanListCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public List<Models.BaoYanDanModel> ReturnBaoYanDanList { get; set; }

    }
}
