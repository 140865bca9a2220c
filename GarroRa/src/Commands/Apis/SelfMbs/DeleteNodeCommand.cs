namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 删除节点
    /// </summary>
    class DeleteNodeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 节点Id
        /// </summary>
        public long NodeId { get; set; }
    }
}
