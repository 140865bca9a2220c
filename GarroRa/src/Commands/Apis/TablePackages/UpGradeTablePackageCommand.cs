namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 提升表格包命令
    /// </summary>
    class UpGradeTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包id <br />
        /// </summary>
        public long InfoPackageId { get; set; }
    }
}
