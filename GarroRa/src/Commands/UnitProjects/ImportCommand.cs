using NY.Common.Bus;
using NY.Common.Delegates;
using GarroRa.Models;
using System.Windows.Forms;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 导入工程量
    /// </summary>
    internal class ImportCommand : Command
    {
        /// <summary>
        /// 导入时使用的导入ID
        /// </summary>
        public long? ImportID { get; set; }
    }
}
