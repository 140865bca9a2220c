using NY.Common.Bus;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 打开单位工程
    /// </summary>
    internal class OpenUnitProjectCommand : Command
    {
        /// <summary>
        /// 单位工程model
        /// </summary>
        public UnitProjectModel UnitProject { get; set; }

        /// <summary>
        /// 单位工程xml中的类型
        /// </summary>
        public Dictionary<string, string> UnitProjectLinkContents { get; set; }
    }
}
