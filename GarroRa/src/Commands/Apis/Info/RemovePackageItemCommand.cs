namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 移除资料包成员
    /// </summary>
    class RemovePackageItemCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包Id
        /// </summary>
        public long PackageId { get; set; }

        /// <summary>
        /// 资料节点Id
        /// </summary>
        public long InfoId { get; set; }
    }
}
