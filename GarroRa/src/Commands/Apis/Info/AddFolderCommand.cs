namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 添加文件夹
    /// </summary>
    class AddFolderCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 是否为官方模板生成的资料
        /// </summary>
        public bool OfficialMb { get; set; }

        /// <summary>
        /// 模板节点Id
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 文件夹的ID
        /// </summary>
        public long ReturnId { get; set; }
    }
}
