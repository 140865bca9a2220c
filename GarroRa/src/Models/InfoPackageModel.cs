/*
 * Data record for a process built from a table package, listing its documents as items.
 */
using System.Collections.Generic;

namespace GarroRa.Models
{
    /// <summary>
    /// 工序（由资料包生成的一组资料）
    /// </summary>
    public class InfoPackageModel
    {
        public long Id { get; set; }
        public long TablePackageId { get; set; }
        public string Name { get; set; }
        public int SortNo { get; set; }
        public List<ItemModel> Items { get; set; }

        /// <summary>
        /// One document in the process: InfoId points to the document, MbNodeId to its template
        /// node, and SortNo orders the items.
        /// </summary>
        public class ItemModel
        {
            public long InfoId { get; set; }
            public int SortNo { get; set; }
            public long MbNodeId { get; set; }
            /// <summary>
            /// 工序树中该表格节点显示的标题
            /// </summary>
            public string NodeTitle { get; set; }
        }
    }
}
