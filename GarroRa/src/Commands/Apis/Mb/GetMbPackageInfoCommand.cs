namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 获取模板包信息
    /// </summary>
    public class GetMbPackageInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Package details for one template node. MbVersion is returned next to the download link,
        /// so a caller can tell whether an already fetched package is still current.
        /// </summary>
        public class MbPackageInfoModel
        {
            /// <summary>
            /// 包Id
            /// </summary>
            public long MbId { get; set; }

            /// <summary>
            /// 数据包版本号
            /// </summary>
            public int MbVersion { get; set; }

            /// <summary>
            /// 数据包下载链接
            /// </summary>
            public string MbDataUrl { get; set; }
        }

        /// <summary>
        /// 模板节点Id
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public MbPackageInfoModel ReturnMbPackageInfo { get; set; }
    }
}
