using System.Collections.Generic;

namespace BraroRia
{
    /// <summary>
    /// 联动编码
    /// </summary>
    public static class LinkCodes
    {
        /// <summary>
        /// 由软件自动填写（每次填写都覆盖原内容）的联动编码：部位、分部分项名称与编号（CommonHandlers）、
        /// 流水号（FillSerialNumberCommand）、汇总表合计（CollectHandlers）、报告单页码（GongLuHandlers）、原始记录表头（YuanHandlers）
        /// </summary>
        public static readonly List<string> AutoFillTagIds = new List<string>
        {
            "e3", "e12", "e60101", "e60207",
            "e40101", "e40102", "e40103", "e40401", "e40402",
            "e40301", "e40302", "e40303", "e40304", "e40305", "e40306", "e40307", "e40308",
            "e6020501", "e6020502", "e6020503", "e6020601", "e6020602", "e6020603", "e6020604", "e6020605",
            "e6030709", "e6030710", "e6030809", "e6030810",
            "e50101", "e50102", "e50301", "e50302", "e50303",
            "e140202", "e140203", "e140204", "e140205", "e140206", "e140207", "e140208", "e140209", "e140210", "e140211", "e140212", "e140213"
        };

        /// <summary>
        /// 不作为联动的编码（本版本中没有）
        /// </summary>
        public static readonly List<string> InvalidCodes = new List<string>();
    }
}
