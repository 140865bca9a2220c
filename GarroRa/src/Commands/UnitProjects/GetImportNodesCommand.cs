using NY.Common.Bus;
using GarroRa.Forms.Common;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取导入的窗口节点
    /// </summary>
    public class GetImportNodesCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<ImportProcessForm.NodeModel> ReturnNodes { get; set; }
    }
}
