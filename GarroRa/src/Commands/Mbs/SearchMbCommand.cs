using GarroRa.Models;
using NY.Common.Delegates;
using System;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 搜索资料命令。<br />
    /// </summary>
    public class SearchMbCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置关键词。<br />
        /// </summary>
        public string Keywords { get; set; }

        /// <summary>
        /// 获取或设置接受回调命令。<br />
        /// </summary>
        public Action<MbNodeModel> ReceiveSearchedMbCallback { get; set; }

        /// <summary>
        /// 获取或设置自定义节点接受回调命令。<br />
        /// </summary>
        public Action<SelfMbNodeModel> ReceiveSearchedSelMbCallback { get; set; }

        /// <summary>
        /// 获取或设置检查继续处理函数委托命令。<br />
        /// </summary>
        public XFunc<bool> CheckContinueFunc { get; set; }
    }
}
