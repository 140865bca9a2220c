using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 添加资料包
    /// </summary>
    class AddPackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 表格资料节点Id
        /// </summary>
        public long TablePackageId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 资料Id
        /// </summary>
        public List<long> InfoIds { get; set; }

        /// <summary>
        /// 包的Id
        /// </summary>
        public long ReturnId { get; set; }
    }
}
