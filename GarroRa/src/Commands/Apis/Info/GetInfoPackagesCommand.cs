using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 获取资料包列表
    /// </summary>
    class GetInfoPackagesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 返回列表
        /// </summary>
        public virtual List<Models.InfoPackageModel> ReturnList { get; set; }
    }
}
