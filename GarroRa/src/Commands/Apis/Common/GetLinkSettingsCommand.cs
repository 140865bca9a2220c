using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 获取单位工程的主链接设置
    /// </summary>
    class GetLinkSettingsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 返回key-value键值对
        /// </summary>
        public Dictionary<string,string> ReturnLinkAndSettings { get; set; }
    }
}
