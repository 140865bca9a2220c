using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 上传单位工程的主链接设置
    /// </summary>
    class SaveLinkSettingsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// key-value键值对
        /// </summary>
        public Dictionary<string, string> LinkAndSettings { get; set; }
    }
}
