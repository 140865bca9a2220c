namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 移动资料节点
    /// </summary>
    class MoveInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 文件夹Id
        /// </summary>
        public long? FolderId { get; set; }

        /// <summary>
        /// 节点排序号
        /// </summary>
        public int NewSortNo { get; set; }
    }
}
