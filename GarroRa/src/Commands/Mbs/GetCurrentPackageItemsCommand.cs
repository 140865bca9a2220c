using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 获取当前包资料命令。<br />
    /// </summary>
    class GetCurrentPackageItemsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回当前包资料。<br />
        /// </summary>
        public List<UniteMbNodeModel> ReturnCurrentPackageItems { get; set; }
    }
}
