/*
 * Bus command carrying custom project models to import.
 */
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.CustomProjects
{
    /// <summary>
    /// 导入数据命令。<br />
    /// </summary>
    class ImportDataCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Public field, not property; null until set.
        /// </summary>
        public List<CustomProjectModel> CustomProjectModelList;
    }
}
