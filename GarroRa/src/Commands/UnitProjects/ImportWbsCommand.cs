using NY.Common.Bus;
using NY.Common.Delegates;
using System.Windows.Forms;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 导入Wbs（造WBSV1版本）
    /// 
    /// </summary>
    internal class ImportWbsCommand : Command
    {
        /// <summary>
        /// 只包含包的wbs重新配置中的打包方式设为packageid，则目标文件使用当前包的目标文件
        /// </summary>
        public long? ImportId { get; set; }     
    }
}
