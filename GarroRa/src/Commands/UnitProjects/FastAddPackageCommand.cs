/*
 * Command for quickly adding a package: TablePackage supplies the new package, and MbType picks
 * the node type created, set to Folder by the constructor unless a caller changes it.
 */
using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 快速新增包
    /// </summary>
    internal class FastAddPackageCommand : Command
    {
        public FastAddPackageCommand()
        {
            MbType = MbNodeType.Folder;
        }

        /// <summary>
        /// 新增的包
        /// 只需要包括包的名称
        /// </summary>
        public TablePackageModel TablePackage { get; set; }

        /// <summary>
        /// 快速新增的mb文件，默认为目录
        /// </summary>
        public MbNodeType MbType { get; set; }
    }
}
