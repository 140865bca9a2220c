using System.Collections.Generic;

namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 获取替换文本列表命令。<br />
    /// </summary>
    class GetReplaceTextsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回文本命令。<br />
        /// </summary>
        public List<string> ReturnTextList { get; set; }
    }
}
