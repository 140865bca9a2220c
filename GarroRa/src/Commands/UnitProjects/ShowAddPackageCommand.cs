/*
 * Command opening the add-package window prefilled from TablePackage; the constructor sets MbType
 * to Folder, so callers that leave it unset get a folder.
 */
using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 打开新增包的窗口
    /// </summary>
    internal class ShowAddPackageCommand : Command
    {
        public ShowAddPackageCommand()
        {
            MbType = MbNodeType.Folder;
        }

        /// <summary>
        /// 打开窗口后默认填充的包信息
        /// </summary>
        public TablePackageModel TablePackage { get; set; }

        /// <summary>
        /// 打开窗口后默认填充的目标文件夹
        /// </summary>
        public MbNodeType MbType { get; set; }
    }
}
