/*
 * Holds the state of one batch table-creation job: progress counters, a placeholder tree node, the
 * worker thread, the source template, package or process, and the tables prepared for upload.
 * Packages and Templates are created empty and have no setters, so callers add to them rather than
 * replace them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace GarroRa.Models
{
    /// <summary>
    /// 批量新建表格任务的状态：进度、树节点、后台线程，以及准备好的待上传表格
    /// </summary>
    public class AddingModel
    {
        public AddingModel(string type)
        {
            Type = type;
            // 新建过程中树上显示的占位节点，类型即节点的图片键
            TreeNode = new TreeNode("正在新建...") { ImageKey = type, SelectedImageKey = type };
        }

        /// <summary>
        /// 任务类型，如 "Table2"（按模板新建）、"Folder"（按资料包/工序新建）
        /// </summary>
        public string Type { get; }
        /// <summary>
        /// Progress counters set by the caller; nothing here keeps Current within Total.
        /// </summary>
        public int Current { get; set; }
        public int Total { get; set; }
        public TreeNode TreeNode { get; set; }
        /// <summary>
        /// Background thread running the job; the model only stores the reference.
        /// </summary>
        public Thread Task { get; set; }
        public UniteMbNodeModel Mb { get; set; }
        public TablePackageModel TablePackage { get; set; }
        public InfoPackageModel InfoPackage { get; set; }

        /// <summary>
        /// 按资料包新建时准备好的表格，键为 "{MbNodeId}-{部位}"
        /// </summary>
        public Dictionary<string, AddingTemplateModel> Packages { get; } = new Dictionary<string, AddingTemplateModel>();

        /// <summary>
        /// 按模板新建时准备好的表格
        /// </summary>
        public List<AddingTemplateModel> Templates { get; } = new List<AddingTemplateModel>();

        /// <summary>
        /// 一张准备好的表格：主表、报验单、原始记录的临时文件
        /// </summary>
        public class AddingTemplateModel
        {
            public UniteMbNodeModel Mb { get; set; }
            public long? FolderId { get; set; }
            public string PartName { get; set; }
            public int SerialNumber { get; set; }
            public int SortNo { get; set; }
            public string PrimaryFilePath { get; set; }
            public string ByFilePath { get; set; }
            public string YsFilePath { get; set; }
        }
    }
}
