namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 获取模板节点信息
    /// </summary>
    class GetNodeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 节点Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public Models.MbNodeModel ReturnNode { get; set; }
    }
}
