using System.Collections.Generic;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 批量新增资料导出包的命令。<br />
    /// </summary>
    class BatchAddTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置额外的资料包列表
        /// </summary>
        public List<PackageModel> Packages { get; set; }

        /// <summary>
        /// 添加资料包内资料模型
        /// </summary>
        public class ItemModel
        {
            /// <summary>
            /// 是否为官方节点
            /// </summary>
            public bool OfficialMb { get; set; }
            /// <summary>
            /// 节点Id
            /// </summary>
            public long MbNodeId { get; set; }
            /// <summary>
            /// 资料准备本地磁盘文件夹名
            /// </summary>
            public string MbFolderName { get; set; }
        }

        /// <summary>
        /// 添加资料包模型
        /// </summary>
        public class PackageModel
        {
            /// <summary>
            /// 获取或设置资料包名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 获取或设置资料包描述
            /// </summary>
            public string Descript { get; set; }
            /// <summary>
            /// 获取或设置对应合同商务包节点Id
            /// </summary>
            public long? TBTablePackageId { get; set; }
            /// <summary>
            /// 获取或设置该资料包内的资料列表
            /// </summary>
            public List<ItemModel> Items { get; set; }
            /// <summary>
            /// 获取或设置添加的子资料包列表
            /// </summary>
            public List<PackageModel> ChildPackages { get; set; }
        }

    }
}
