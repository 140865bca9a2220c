namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 更新节点基础信息
    /// </summary>
    class UpdateNodeInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 自定义资料节点Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public Models.MbNodeType NodeType { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 表格名称
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 表格编号
        /// </summary>
        public string TableNumber { get; set; }
    }
}
