/*
 * Classifies template node types: Bu, Zhi and Xiang are summary tables, and any other type, or
 * null, gives false.
 */
using GarroRa.Models;

namespace GarroRa.Utils
{
    public static class MbNodeUtils
    {
        /// <summary>
        /// 汇总表（部、子分部、分项）：其表格由汇总生成，而不是新建填写
        /// </summary>
        public static bool IsStaticTable(MbNodeType? nodeType)
        {
            return nodeType == MbNodeType.Bu || nodeType == MbNodeType.Zhi || nodeType == MbNodeType.Xiang;
        }
    }
}
