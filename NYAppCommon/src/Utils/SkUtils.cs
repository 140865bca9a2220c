using AxCELL50LibU;
using BraroRia.Links;
using NY.Cell;
using System;

namespace NYAppCommon.Utils
{
    /// <summary>
    /// Sk information: what a signature cell (link code starting with "h", see LinkUtils.CheckSignStatus)
    /// carries in its note.
    /// </summary>
    public static class SkUtils
    {
        /// <summary>
        /// Clears the notes of all signature cells, so a printed copy carries no signature information;
        /// the cell texts and all other notes stay.
        /// </summary>
        public static void ClearCellSkInfo(AxCell cell)
        {
            foreach (var link in LinkUtils.GetCellLinkModels(cell))
            {
                if (link.Note != null && link.Note.StartsWith("h", StringComparison.OrdinalIgnoreCase))
                {
                    CellUtils.SetCellNote(cell, link.Position, "");
                }
            }
        }
    }
}
