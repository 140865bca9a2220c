using NY.Common.Bus;
using GarroRa.Forms.Common;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取打印窗口的节点
    /// </summary>
    public class GetPrintNodesCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<PrintForm2.NodeModel> ReturnNodes { get; set; }
    }
}
