using System;

namespace GarroRa.Commands.Apis.BaoYanDanMbs
{
    /// <summary>
    /// 添加报验单节点
    /// </summary>
    class AddBaoYanDanCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// Result of the add. CellFileId is nullable, so a node added without a cell file path,
        /// such as a folder node, can come back without one.
        /// </summary>
        public class ResultModel
        {
            /// <summary>
            /// 节点Id
            /// </summary>
            public long Id { get; set; }

            /// <summary>
            /// 云数据流Id
            /// </summary>
            public long? CellFileId { get; set; }
        }

        /// <summary>
        /// 云数据流文件路径
        /// </summary>
        public string CellFilePath { get; set; }

        /// <summary>
        /// 父节点Id
        /// </summary>
        public long? ParentId { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public Models.BaoYanDanType Type { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ResultModel ReturnResult { get; set; }
    }
}
