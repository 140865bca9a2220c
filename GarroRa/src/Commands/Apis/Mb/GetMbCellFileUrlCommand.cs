namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 获取模板云数据流下载地址
    /// </summary>
    class GetMbCellFileUrlCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 模板Id
        /// </summary>
        public long CellInfoId { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public string ReturnCellFileUrl { get; set; }
    }
}
