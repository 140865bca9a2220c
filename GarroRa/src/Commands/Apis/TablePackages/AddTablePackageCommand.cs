using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 新增资料导出包的命令。<br />
    /// </summary>
    class AddTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置对应合同商务包节点Id
        /// </summary>
        public long? TBTablePackageId { get; set; }
        /// <summary>
        /// 获取或设置父节点Id
        /// </summary>
        public long? ParentId { get; set; }
        /// <summary>
        /// 获取或设置资料导出包名称。
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 获取或设置资料导出包描述
        /// </summary>
        public string Descript { get; set; }
        /// <summary>
        /// 获取或设置排序号
        /// </summary>
        public int SortNo { get; set; }
        /// <summary>
        /// 获取或设置关联的目录节点列表。
        /// </summary>
        public List<ItemModel> Items { get; set; }
        /// <summary>
        /// 获取或设置返回的新增Id。
        /// </summary>
        public long ReturnId { get; set; }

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
    }
}
