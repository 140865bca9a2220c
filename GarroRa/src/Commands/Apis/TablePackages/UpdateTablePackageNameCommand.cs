namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 更新资料包名称命令
    /// </summary>
    class UpdateTablePackageNameCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 获取或设置资料包名称
        /// </summary>
        public string Name { get; set; }
    }
}
