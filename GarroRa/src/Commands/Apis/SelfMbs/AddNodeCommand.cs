namespace GarroRa.Commands.Apis.SelfMbs
{
    /// <summary>
    /// 添加节点
    /// </summary>
    class AddNodeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Result filled in after the node is added. CellFileId is nullable, so a node added with
        /// no template file path, such as a folder, can come back without a cell file Id.
        /// </summary>
        public class ResultModel
        {
            /// <summary>
            /// 节点Id
            /// </summary>
            public long Id { get; set; }

            /// <summary>
            /// 云上云数据流Id
            /// </summary>
            public long? CellFileId { get; set; }
        }

        /// <summary>
        /// 父节点Id
        /// </summary>
        public long? ParentNodeId { get; set; }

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

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ResultModel ReturnResult { get; set; }

        /// <summary>
        /// 模板文件路径
        /// </summary>
        public string CellFilePath { get; set; }
    }
}
