using System.Collections.Generic;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 资料包对比接口命令
    /// </summary>
    class CompareTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置ZD表格包Id
        /// </summary>
        public long TBTablePackageId { get; set; }
        /// <summary>
        /// 获取或设置资料包Id
        /// </summary>
        public long InfoPackageId { get; set; }
        /// <summary>
        /// 获取或设置资料目录节点Id列表
        /// </summary>
        public List<long> MbNodeIds { get; set; }
    }
}
