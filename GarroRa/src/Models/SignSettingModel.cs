/*
 * Data record for a document's signing settings: the archive category it is filed under and the
 * list of companies that sign it.
 */
using System.Collections.Generic;

namespace GarroRa.Models
{
    /// <summary>
    /// 资料的签章设置：归档分类与签章流程
    /// </summary>
    public class SignSettingModel
    {
        public ArchiveCategoryModel ArchiveCategory { get; set; }
        public List<SignFlowItemModel> SignList { get; set; }

        /// <summary>
        /// Nested class, distinct from Models.ArchiveCategoryModel; it carries a Path string
        /// instead of Id and ParentId.
        /// </summary>
        public class ArchiveCategoryModel
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
        }

        public class SignFlowItemModel
        {
            /// <summary>
            /// SignOrder gives this company's position in the signing flow.
            /// </summary>
            public long CompanyId { get; set; }
            public int SignOrder { get; set; }
        }
    }
}
