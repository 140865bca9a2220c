/*
 * Declares the commands that set or clear link codes on an AxCell. Setting takes a link node code
 * plus either a whole area or a single position. Clearing works on an area or on every link in the
 * cell.
 */
using AxCELL50LibU;
using NY.Cell.Models;
using NY.Common.Bus;

namespace BraroRia.Commands.Links
{
    /// <summary>
    /// 给区域设置联动
    /// </summary>
    public class SetLinkToCellAreaCommand : Command
    {
        public AxCell Cell { get; set; }
        public string LinkNodeCode { get; set; }
        /// <summary>
        /// This is the area form of SetLinkToCellCommand, which targets one CellPosition.
        /// </summary>
        public CellArea Area { get; set; }
    }

    /// <summary>
    /// 给格子设置联动
    /// </summary>
    public class SetLinkToCellCommand : Command
    {
        public AxCell Cell { get; set; }
        public string LinkNodeCode { get; set; }
        public CellPosition Position { get; set; }
    }

    /// <summary>
    /// 清除区域内的联动
    /// </summary>
    public class ClearLinkToCellCommand : Command
    {
        public AxCell Cell { get; set; }
        public CellArea Area { get; set; }
    }

    /// <summary>
    /// 清除全部联动
    /// </summary>
    public class ClearAllLinkToCellCommand : Command
    {
        /// <summary>
        /// This carries no area, unlike ClearLinkToCellCommand.
        /// </summary>
        public AxCell Cell { get; set; }
    }
}
