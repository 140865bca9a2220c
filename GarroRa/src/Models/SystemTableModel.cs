namespace GarroRa.Models
{
    /// <summary>
    /// A system table entry, used for both the inspection-form list and the original-record
    /// list.
    /// </summary>
    public class SystemTableModel
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 云数据流Id
        /// </summary>
        public long CellInfoId { get; set; }
    }
}
