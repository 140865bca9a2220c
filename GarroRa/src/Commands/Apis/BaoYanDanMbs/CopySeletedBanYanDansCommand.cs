using System.Collections.Generic;

namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 复制选中的报验单资料模板
    /// </summary>
    class CopySeletedBanYanDansCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 扫描工具数据模型
        /// </summary>
        public List<Models.BaoYanDanModel> NodeModelList { get; set; }

        /// <summary>
        /// 返回状态，1：成功，0：其他失败，2：克隆重名
        /// </summary>
        public int ReturnStatus { get; set; }
    }
}
