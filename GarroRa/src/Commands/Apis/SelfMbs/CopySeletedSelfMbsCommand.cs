using System.Collections.Generic;

namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 复制选中的资料模板
    /// </summary>
    class CopySeletedSelfMbsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 扫描工具数据模型
        /// </summary>
        public List<Models.SelfMbNodeModel> NodeModelList { get; set; }

        /// <summary>
        /// 返回状态，1：成功，0：其他失败，2：克隆重名
        /// </summary>
        public int ReturnStatus { get; set; }
    }
}
