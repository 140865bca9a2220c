using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取表格包命令。<br />
    /// </summary>
    public class GetTablePackageHasTableCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回表格包。<br />
        /// </summary>
        public List<TablePackageModel> ReturnTablePackages { get; set; }
    }
}
