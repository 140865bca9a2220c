namespace GarroRa.Utils
{
    /// <summary>
    /// 检验批的界面状态
    /// </summary>
    public static class JianUtils
    {
        /// <summary>
        /// 最近勾选的检验批批次号（ck_e1501 下方单元格的内容）
        /// </summary>
        public static string JianPcz { get; set; }
    }
}
