using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取已开资料命令。<br />
    /// </summary>
    public class GetOpendMbsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回资料。<br />
        /// </summary>
        public List<MbModel> ReturnMbs { get; set; }
    }
}
