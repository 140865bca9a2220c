using System.Collections.Generic;

namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 获取搜索关键词列表命令。<br />
    /// </summary>
    class GetSearchKeywordsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回关键词命令。<br />
        /// </summary>
        public List<string> ReturnKeywordList { get; set; }
    }
}
