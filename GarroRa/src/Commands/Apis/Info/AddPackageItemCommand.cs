namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 添加资料包成员
    /// </summary>
    class AddPackageItemCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包Id
        /// </summary>
        public long PackageId { get; set; }

        /// <summary>
        /// 资料节点Id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 返回子项的Id
        /// </summary>
        public long ReturnItemId { get; set; }
    }
}
