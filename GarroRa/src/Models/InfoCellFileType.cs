namespace GarroRa.Models
{
    /// <summary>
    /// 资料节点云数据流类型
    /// </summary>
    public enum InfoCellFileType
    {
        /// <summary>
        /// 表格文件
        /// </summary>
        Table = 1,
        /// <summary>
        /// 报验单文件
        /// </summary>
        BaoYan = 2,
        /// <summary>
        /// 原始记录表文件
        /// </summary>
        YuanShi = 3
    }
}
