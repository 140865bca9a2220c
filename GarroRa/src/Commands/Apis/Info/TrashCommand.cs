namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 丢弃资料节点内容
    /// </summary>
    class TrashCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点或资料包Id
        /// </summary>
        public long Id { get; set; }
    }
}
