namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 重命名资料包
    /// </summary>
    class UpdatePackageNameCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
