/*
 * Holds one link variable's parsed column, row, sheet and type; Position builds a new CellPosition
 * from them on every read.
 */
using NY.Cell.Models;

namespace BraroRia.Links {
    public class LinkVarInfo {
        public int Col { get; set; }
        public int Row { get; set; }
        public int Sheet { get; set; }
        public VarType Type { get; set; }
        public CellPosition Position {
            get {
                return new CellPosition() {
                    Col = Col,
                    Row = Row,
                    Sheet = Sheet
                };
            }
        }
    }
}
