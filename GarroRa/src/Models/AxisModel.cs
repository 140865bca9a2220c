/*
 * Plain data record for a named axis and its list of item names.
 */
using System.Collections.Generic;

namespace GarroRa.Models
{
    /// <summary>
    /// 轴线
    /// </summary>
    public class AxisModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<string> AxisItems { get; set; }
    }
}
