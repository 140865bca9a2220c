namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 删除资料包
    /// </summary>
    class DeletePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料包Id
        /// </summary>
        public long Id { get; set; }
    }
}
