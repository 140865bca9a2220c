namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 上移表格包的命令
    /// </summary>
    class UpTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包Id<br />
        /// </summary>
        public long InfoPackageId { get; set; }
    }
}
