namespace GarroRa.Utils
{
    /// <summary>
    /// 当前登录的权限与模式标志，由启动时根据登录会话填写
    /// </summary>
    public static class ClientLoginType
    {
        /// <summary>
        /// 只读登录：不写本地缓存、不提供编辑菜单
        /// </summary>
        public static bool ReadOnly { get; set; }

        /// <summary>
        /// 企业模式
        /// </summary>
        public static bool IsEnterpriseMode { get; set; }

        /// <summary>
        /// 管理员（可维护模板、上传例表）
        /// </summary>
        public static bool IsManager { get; set; }

        /// <summary>
        /// 允许结构化（XML）导出，来自 mb/getAllowStructed
        /// </summary>
        public static bool AllowStructed { get; set; }

        /// <summary>
        /// 表格设计受限
        /// </summary>
        public static bool IsEditableLimit { get; set; }

        /// <summary>
        /// 允许导出 Excel
        /// </summary>
        public static bool IsOutputExcel { get; set; }

        /// <summary>
        /// 工程所属站点
        /// </summary>
        public static long ProjectStationId { get; set; }

        /// <summary>
        /// 显示的省份，-1 表示全部
        /// </summary>
        public static int ProvinceFilterConfig { get; set; } = -1;
    }
}
