using System;

namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 提示异常命令。<br />
    /// </summary>
    class TipsExceptionCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置异常。<br />
        /// </summary>
        public Exception Exception { get; set; }
    }
}
