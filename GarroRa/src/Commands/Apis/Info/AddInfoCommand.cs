namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// Adds one record. The table cell file is required, while the inspection-form and
    /// original-record files are optional. That is why only TableCellFileId in the result is
    /// non-nullable.
    /// </summary>
    class AddInfoCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Ids are set after the add. BaoYanCellFileId and YuanShiCellFileId are null when the
        /// matching file path was not supplied.
        /// </summary>
        public class ResultModel
        {
            /// <summary>
            /// 资料Id
            /// </summary>
            public long Id { get; set; }
            /// <summary>
            /// 表格文件云数据流Id
            /// </summary>
            public long TableCellFileId { get; set; }
            /// <summary>
            /// 报验单文件云数据流Id
            /// </summary>
            public long? BaoYanCellFileId { get; set; }
            /// <summary>
            /// 原始记录表文件云数据流Id
            /// </summary>
            public long? YuanShiCellFileId { get; set; }
        }
        /// <summary>
        /// 是否为官方模板生成的资料
        /// </summary>
        public bool OfficialMb { get; set; }

        /// <summary>
        /// 模板Id
        /// </summary>
        public long MbId { get; set; }

        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// Target folder. Null places the record outside any folder.
        /// </summary>
        public long? FolderId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public int SerialNumber { get; set; }



        /// <summary>
        /// 表格文件路径
        /// </summary>
        public string TableCellFilePath { get; set; }

        /// <summary>
        /// 报验单文件路径
        /// </summary>
        public string BaoYanCellFilePath { get; set; }

        /// <summary>
        /// 原始记录表文件路径
        /// </summary>
        public string YuanShiCellFilePath { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ResultModel ReturnResult { get; set; }
    }
}
