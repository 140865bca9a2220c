/*
 * Declares four public enums, some with pinned numbers and Description text readable through
 * reflection.
 */
using System.ComponentModel;

namespace BraroRia.Models
{
    /// <summary>
    /// Has the same names as RandomFailNumberIconType except MoRen, with values fixed from 0 to 3.
    /// </summary>
    public enum FailNumberIconType
    {
        ShanJiaoXing = 0,
        YuanXing = 1,
        FangXing = 2,
        Kongbai = 3
    }

    /// <summary>
    /// Starts at 1, so the default value 0 is not a member.
    /// </summary>
    public enum InfoCellFileType
    {
        Table = 1,
        BaoYan = 2,
        YuanShi = 3
    }

    public enum YuanSameProjectOutputMode
    {
        /// <summary>
        /// 写入原始值
        /// </summary>
        WriteOriginal,
        /// <summary>
        /// 写入同上
        /// </summary>
        WriteTongShang,
        /// <summary>
        /// 合并单元格
        /// </summary>
        MergeCell
    }

    /// <summary>
    /// Area is pinned to 3, so the value 2 names no member, while None is 0 and Link is 1.
    /// </summary>
    public enum LinkNodeType
    {
        [Description("节点")] None,
        [Description("链接")] Link,
        [Description("区域变量")] Area = 3,
        [Description("公式")] Formula = 4
    }
}
