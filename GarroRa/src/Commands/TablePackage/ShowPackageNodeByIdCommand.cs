using NY.Common.Bus;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 定位到某包树节点
    /// </summary>
    public class ShowPackageNodeByIdCommand : Command
    {
        /// <summary>
        /// true:是包;false:是文件夹
        /// </summary>
        public bool IsPackage { get; set; }

        /// <summary>
        /// 节点ID
        /// </summary>
        public long NodeId { get; set; }
    }
}
