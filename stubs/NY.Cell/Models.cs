// Stand-in for NY.Cell.Models, part of NY.Cell (the maker's helper library over the AxCELL50LibU.AxCell
// spreadsheet control), which can't be had. Written from the project's callers: only the members they use.
using System;

namespace NY.Cell.Models {
    /// <summary>A cell address: sheet 0-based, col and row 1-based (0 = not resolved / header).</summary>
    public class CellPosition {
        public int Col { get; set; }
        public int Row { get; set; }
        public int Sheet { get; set; }
        /// <summary>Free text carried with a position (the project reads it as the project name of an edited row).</summary>
        public string Value3 { get; set; }

        public bool EqualPosition(CellPosition other) {
            return other != null && other.Col == Col && other.Row == Row && other.Sheet == Sheet;
        }
    }

    /// <summary>A rectangle on one sheet, bounds inclusive.</summary>
    public class CellArea {
        public int Sheet { get; set; }
        public int StartCol { get; set; }
        public int StartRow { get; set; }
        public int EndCol { get; set; }
        public int EndRow { get; set; }
    }

    /// <summary>
    /// Variable kinds; the int values are the codes that AxCell.EnumVar hands back
    /// (1 = string variable, the kind link codes are stored in; 2 = cell variable; 3 = rectangular area variable;
    /// 4 = condition variable). CellType/AreaType are the names some callers use for the cell and area kinds.
    /// </summary>
    public enum VarType {
        Unknown = 0,
        LinkCode = 1,
        CellVar = 2,
        CellType = 2,
        AreaVar = 3,
        AreaType = 3,
        条件变量 = 4
    }

    /// <summary>How a cell takes its value (stored per cell; UserFill unless set).</summary>
    public enum InputType {
        UserFill = 0,
        EnumInput = 1,
        FixedData = 2
    }

    /// <summary>Cell kinds: a plain cell, a check box cell (SetCheckCell), a multiple-evaluation value cell.</summary>
    public enum CellType {
        Normal = 0,
        Check = 1,
        CHECKBOX = 1,
        MultiplePingDingValue = 2
    }

    public enum GridLineType {
        None = 0,
        Thin = 1
    }

    public enum GridLineBorderType {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3
    }

    public class VarInfo {
        public string Name { get; set; }
        public VarType Type { get; set; }
    }

    /// <summary>A key pressed in the cell control (KeyCode as System.Windows.Forms.Keys).</summary>
    public class KeyDownEventModel {
        public int KeyCode { get; set; }
    }
}
