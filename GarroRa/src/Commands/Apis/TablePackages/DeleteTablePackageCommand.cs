namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 删除资料导出包命令。<br />
    /// </summary>
    class DeleteTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料导出包Id。<br />
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 获取或设置用户Id
        /// </summary>
        public int UserId { get; set; }
    }
}
