using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace NYAppCommon.Utils.XlsXlsxUtils
{
    /// <summary>
    /// Copies an .xlsx workbook into a temporary .xls beside it (the cell control imports .xls only).
    /// The temporary file has a fixed name in the source folder, so DeleteTempFile needs only the folder.
    /// </summary>
    public class CopyATableFile
    {
        public enum ProcessStatus
        {
            ConvertSuccess,
            ConvertFail,
            DeleteSuccess,
            DeleteFail,
            NoExists,
            IsOccupied
        }

        private const string TempFileName = "~$CopyATableFile.xls";

        /// <summary>
        /// Path of the .xls written by the last CopyWorkbook.
        /// </summary>
        public static string ExcelName { get; private set; }

        /// <summary>
        /// Writes the values, merged ranges and column widths of the first sheet (every sheet when
        /// allSheets) of the .xlsx at path into ExcelName.
        /// </summary>
        public static ProcessStatus CopyWorkbook(string path, bool allSheets)
        {
            if (!File.Exists(path))
            {
                return ProcessStatus.NoExists;
            }

            IWorkbook source;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    source = new XSSFWorkbook(stream);
                }
            }
            catch (IOException)
            {
                return ProcessStatus.IsOccupied;
            }
            catch (Exception)
            {
                return ProcessStatus.ConvertFail;
            }

            var target = new HSSFWorkbook();
            int sheetCount = allSheets ? source.NumberOfSheets : Math.Min(1, source.NumberOfSheets);
            for (int i = 0; i < sheetCount; i++)
            {
                CopySheet(source.GetSheetAt(i), target.CreateSheet(source.GetSheetName(i)));
            }

            ExcelName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), TempFileName);
            try
            {
                using (var stream = new FileStream(ExcelName, FileMode.Create, FileAccess.Write))
                {
                    target.Write(stream);
                }
            }
            catch (IOException)
            {
                return ProcessStatus.IsOccupied;
            }
            return ProcessStatus.ConvertSuccess;
        }

        public static ProcessStatus DeleteTempFile(string dir)
        {
            string file = Path.Combine(dir, TempFileName);
            if (!File.Exists(file))
            {
                return ProcessStatus.NoExists;
            }
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
                return ProcessStatus.IsOccupied;
            }
            return File.Exists(file) ? ProcessStatus.DeleteFail : ProcessStatus.DeleteSuccess;
        }

        private static void CopySheet(ISheet from, ISheet to)
        {
            int maxCol = 0;
            for (int r = from.FirstRowNum; r <= from.LastRowNum; r++)
            {
                var row = from.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                var newRow = to.CreateRow(r);
                newRow.Height = row.Height;
                for (int c = Math.Max(0, (int)row.FirstCellNum); c < row.LastCellNum; c++)
                {
                    var cell = row.GetCell(c);
                    if (cell == null)
                    {
                        continue;
                    }
                    maxCol = Math.Max(maxCol, c + 1);
                    var newCell = newRow.CreateCell(c);
                    var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                    switch (type)
                    {
                        case CellType.Numeric:
                            newCell.SetCellValue(cell.NumericCellValue);
                            break;
                        case CellType.Boolean:
                            newCell.SetCellValue(cell.BooleanCellValue);
                            break;
                        case CellType.String:
                            newCell.SetCellValue(cell.StringCellValue);
                            break;
                    }
                }
            }
            for (int c = 0; c < maxCol; c++)
            {
                to.SetColumnWidth(c, from.GetColumnWidth(c));
            }
            for (int i = 0; i < from.NumMergedRegions; i++)
            {
                to.AddMergedRegion(from.GetMergedRegion(i));
            }
        }
    }
}
