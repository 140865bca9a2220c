// Stand-in for NY.Cell.CellVars, part of NY.Cell (the maker's helper library over the AxCELL50LibU.AxCell
// spreadsheet control), which can't be had. The values are the names of the area variables that summary
// templates define; they are the names the project's own error messages give for these areas.
namespace NY.Cell {
    public static class CellVars {
        /// <summary>Areas of a sub-item (分项) summary page.</summary>
        public static class XiangCollectionVars {
            public const string AREAVAR_XH = "序号[]";
            public const string AREAVAR_GUANGDONG_FANGJIAN_XH = "广东房建序号[]";
            public const string AREAVAR_JYPMC = "检验批名称[]";
            public const string AREAVAR_JYPRL = "检验批容量[]";
            public const string AREAVAR_PART = "部位/区段[]";
            public const string AREAVAR_CHECK_RESULT1 = "施工单位检查评定结果[]";
            public const string AREAVAR_CHECK_RESULT2 = "施工单位检查结果[]";
        }

        /// <summary>Areas of a division (分部/子分部) summary page.</summary>
        public static class BuZiCollectionVars {
            public const string AREAVAR_XH = "序号[]";
            public const string AREAVAR_ZI = "子分部工程名称[]";
            public const string AREAVAR_XIANG = "分项工程名称[]";
            public const string AREAVAR_JIAN_AMOUNT = "检验批数量[]";
            public const string AREAVAR_XIANG_AMOUNT = "分项工程数量[]";
            public const string AREAVAR_CHECK_RESULT = "施工单位检查评定结果[]";
        }
    }
}
