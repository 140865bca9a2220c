namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 降级表格包命令
    /// </summary>
    class DownGradeTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包Id <br />
        /// </summary>
        public long InfoPackageId { get; set; }
    }
}
