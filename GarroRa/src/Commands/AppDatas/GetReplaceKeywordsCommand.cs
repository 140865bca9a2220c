using System.Collections.Generic;

namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 获取替换关键词列表命令。<br />
    /// </summary>
    class GetReplaceKeywordsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回关键词命令。<br />
        /// </summary>
        public List<string> ReturnKeywordList { get; set; }
    }
}
