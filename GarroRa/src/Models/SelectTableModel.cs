/*
 * Data record for one item in the table-selection dialog; ids are strings, and GetCellFunc loads
 * the cell bytes on demand.
 */
using System;

namespace GarroRa.Models
{
    /// <summary>
    /// 选表对话框的一项
    /// </summary>
    public class SelectTableModel
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string Title { get; set; }
        public Func<byte[]> GetCellFunc { get; set; }
    }
}
