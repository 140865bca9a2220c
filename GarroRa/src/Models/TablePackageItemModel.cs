namespace GarroRa.Models
{
    /// <summary>
    /// 获取资料包下的表格
    /// </summary>
    public class TablePackageItemModel
    {
        /// <summary>
        /// 是否为资料目录节点
        /// </summary>
        public bool OfficialMb { get; set; }
        /// <summary>
        /// 资料目录节点Id
        /// </summary>
        public long MbNodeId { get; set; }
        /// <summary>
        /// 资料准备本地磁盘文件夹名称
        /// </summary>
        public string MbFolderName { get; set; }
    }
}
