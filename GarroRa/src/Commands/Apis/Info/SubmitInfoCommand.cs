using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 提交下载后处理
    /// </summary>
    class SubmitInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 资料Id
        /// </summary>
        public List<long> InfoIds { get; set; }
    }
}
