using NY.Common.Bus;
using GarroRa.Forms.Common;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取导入Wbs的包窗口节点
    /// </summary>
    public class GetImportWbsPackageNodesCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<ImportWbsPackageForm.NodeModel> ReturnNodes { get; set; }
    }
}
