using System;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 添加附件
    /// </summary>
    class AddAttachmentCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点Id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 附件的本地磁盘路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 附件的文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 附件的显示名称
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 附件类型
        /// </summary>
        public int Type { get; set; }
    }
}
