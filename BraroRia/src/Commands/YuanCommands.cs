/*
 * Declares the commands for original records. BuildYuanCommand carries the lot cell, the record
 * template and project-info content as byte arrays, along with project names and path delivered
 * through delegates. It also carries format strings and output options, and exposes
 * ReturnCellContent as a byte[] slot for the produced content. ClearYuanCheckSituationCommand
 * needs only the cell.
 */
using System.Collections.Generic;
using AxCELL50LibU;
using BraroRia.Models;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.Yuans
{
    /// <summary>
    /// 由检验批表格生成原始记录
    /// </summary>
    public class BuildYuanCommand : Command
    {
        public AxCell Cell { get; set; }
        public string YuanName { get; set; }
        public byte[] YuanCellContent { get; set; }
        /// <summary>
        /// 部位 -> 轴线
        /// </summary>
        public Dictionary<string, string[]> CapacityAndPartes { get; set; }
        public string ProjectInfoName { get; set; }
        public int ProjectInfoSerialNumber { get; set; }
        public byte[] ProjectInfoCellContent { get; set; }
        public XFunc<string> GetProjectInfoFbfxBuZiName { get; set; }
        public XFunc<string> GetProjectInfoFbfxName { get; set; }
        public XFunc<string> GetProjectInfoFbfxNumber { get; set; }
        /// <summary>
        /// The path comes back as a string array, unlike the other project-info delegates, which
        /// return single strings.
        /// </summary>
        public XFunc<string[]> GetProjectInfoFbfxPath { get; set; }
        public bool AutoFillRandom { get; set; }
        public int RandomDecimalDigits { get; set; }
        public int Less2RandomDecimalDigits { get; set; }
        public string JianCheckRecordFormatContent { get; set; }
        public string JianTFCheckRecordFormatContent { get; set; }
        public string YuanCheckSituationFormatContent { get; set; }
        public YuanSameProjectOutputMode SameProjectOutputMode { get; set; }
        public bool SplitCell { get; set; }
        public bool AutoFillTableNumber { get; set; }
        /// <summary>
        /// A settable byte[] slot, the same representation as YuanCellContent.
        /// </summary>
        public byte[] ReturnCellContent { get; set; }
    }

    /// <summary>
    /// 清除原始记录中的验收情况
    /// </summary>
    public class ClearYuanCheckSituationCommand : Command
    {
        public AxCell Cell { get; set; }
    }
}
