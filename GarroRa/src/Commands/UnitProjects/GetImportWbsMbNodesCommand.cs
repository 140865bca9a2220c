using NY.Common.Bus;
using GarroRa.Forms.Common;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取导入Wbs的目标窗口节点
    /// </summary>
    public class GetImportWbsMbNodesCommand : Command
    {
        /// <summary>
        /// 返回值    
        /// </summary>
        public List<ImportWbsMbForm.NodeModel> ReturnNodes { get; set; }
    }
}
