namespace BraroRia.Models
{
    /// <summary>
    /// 联动（数据标签）树的节点
    /// </summary>
    public class LinkNodeModel
    {
        /// <summary>
        /// 联动编码，如 a101、e13
        /// </summary>
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public LinkNodeType Type { get; set; }
        /// <summary>
        /// 节点内容：签字文本、日期格式、区域变量名或公式
        /// </summary>
        public string Data { get; set; }
    }
}
