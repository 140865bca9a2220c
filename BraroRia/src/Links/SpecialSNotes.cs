/*
 * Names the link codes that need special handling and tells which of them are filled as dates.
 */
using System;

namespace BraroRia.Links
{
    /// <summary>
    /// 有特殊处理的联动编码
    /// </summary>
    public static class SpecialSNotes
    {
        public const string E1 = "e1";
        public const string E3 = "e3";
        public const string E13 = "e13";

        /// <summary>
        /// 是否为按日期格式填写的联动（设置联动时单元格设为日期格式的编码）
        /// </summary>
        public static bool IsStructuredDate(string note)
        {
            // The comparison ignores case, so E13 also matches. A null note gives false.
            return E1.Equals(note, StringComparison.OrdinalIgnoreCase) || E13.Equals(note, StringComparison.OrdinalIgnoreCase);
        }
    }
}
