using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 获取资料列表
    /// </summary>
    class GetInfosCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 返回列表
        /// </summary>
        public List<Models.InfoModel> ReturnInfos { get; set; }
    }
}
