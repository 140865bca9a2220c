using NY.Common.Bus;
using GarroRa.Forms.Common;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取导入模板的窗口节点
    /// </summary>
    public class GetImportTemplateNodesCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<ImportTemplateForm.NodeModel> ReturnNodes { get; set; }
    }
}
