/*
 * Sends the client's current request index and receives a list of commands to run.
 */
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 上报
    /// </summary>
    public class ReportCommand : NY.Common.Bus.Command
    {

        /// <summary>
        /// One returned command: a code string paired with a parameter string.
        /// </summary>
        public class CommandInfo
        {
            public string CommandCode { get; set; }

            public string CommandParameter { get; set; }
        }

        /// <summary>
        /// 当前请求标识
        /// </summary>
        public long ClientRequestIndex { get; set; }

        /// <summary>
        /// 返回的命令列表
        /// </summary>
        public List<CommandInfo> ReturnCommandInfos { get; set; }
    }
}
