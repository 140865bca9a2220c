// Stand-in for NY.Cell.CellUtils (the maker's helper library over the AxCELL50LibU.AxCell spreadsheet control,
// which can't be had): import, export and printing. The simplest forms that keep the program's code running:
// Excel export and import go through NPOI (.xls, or .xlsx by extension): texts, merged ranges and column
// widths (no formats, colours or formulas: the stand-in keeps texts); PDF export writes a plain PDF of the sheets' texts in a grid
// (font STSong-Light, which PDF readers provide); print preview shows the same pages in a PrintPreviewDialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AxCELL50LibU;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using ExcelCellType = NPOI.SS.UserModel.CellType;

namespace NY.Cell {
    public static partial class CellUtils {
        #region Excel (NPOI)
        /// <summary>Writes the sheets' texts, merged ranges and column widths as .xlsx (by extension) or .xls.</summary>
        public static void ExportExcel(AxCell cell, string path) {
            IWorkbook workbook = string.Equals(Path.GetExtension(path), ".xlsx", StringComparison.OrdinalIgnoreCase) ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            var names = new HashSet<string>();
            for (int i = 0; i < cell.Book.Sheets.Count; i++) {
                var s = cell.Book.Sheets[i];
                string name = new string((s.Label ?? "").Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray());
                if (name.Length == 0) name = "Sheet" + (i + 1);
                if (name.Length > 31) name = name.Substring(0, 31);
                for (int n = 2; !names.Add(name); n++) name = (name.Length > 28 ? name.Substring(0, 28) : name) + "_" + n;
                var sheet = workbook.CreateSheet(name);
                for (int col = 1; col <= s.Cols; col++) {
                    sheet.SetColumnWidth(col - 1, Math.Min(255 * 256, s.GetColWidth(col) * 256 / 7));
                }
                foreach (var item in s.Map.Values.Where(m => !string.IsNullOrEmpty(m.Text)).OrderBy(m => m.Row).ThenBy(m => m.Col)) {
                    var row = sheet.GetRow(item.Row - 1) ?? sheet.CreateRow(item.Row - 1);
                    row.CreateCell(item.Col - 1).SetCellValue(item.Text);
                }
                foreach (var m in s.Merges) {
                    sheet.AddMergedRegion(new CellRangeAddress(m.StartRow - 1, m.EndRow - 1, m.StartCol - 1, m.EndCol - 1));
                }
            }
            if (workbook.NumberOfSheets == 0) workbook.CreateSheet("Sheet1");
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                workbook.Write(stream);
            }
        }

        /// <summary>Replaces the sheets with those of an .xls/.xlsx file: texts (formula cells by their cached value), merged ranges, column widths.</summary>
        public static void ImportExcel(AxCell cell, string path) {
            IWorkbook workbook;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                workbook = WorkbookFactory.Create(stream);
            }
            var formatter = new DataFormatter();
            var book = new CellBook { Vars = cell.Book.Vars, Images = cell.Book.Images, Page = cell.Book.Page };
            for (int i = 0; i < workbook.NumberOfSheets; i++) {
                var sheet = workbook.GetSheetAt(i);
                var s = CellSheet.CreateBlank(i);
                s.Label = sheet.SheetName;
                for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++) {
                    var row = sheet.GetRow(r);
                    if (row == null) continue;
                    foreach (var c in row.Cells) {
                        var type = c.CellType == ExcelCellType.Formula ? c.CachedFormulaResultType : c.CellType;
                        string text;
                        switch (type) {
                            case ExcelCellType.String: text = c.StringCellValue; break;
                            case ExcelCellType.Boolean: text = c.BooleanCellValue ? "TRUE" : "FALSE"; break;
                            case ExcelCellType.Numeric: text = c.CellType == ExcelCellType.Formula ? c.NumericCellValue.ToString() : formatter.FormatCellValue(c); break;
                            default: text = ""; break;
                        }
                        if (!string.IsNullOrEmpty(text)) s.GetOrAdd(c.ColumnIndex + 1, r + 1).Text = text;
                    }
                }
                for (int m = 0; m < sheet.NumMergedRegions; m++) {
                    var region = sheet.GetMergedRegion(m);
                    s.Merges.Add(new CellRange { StartCol = region.FirstColumn + 1, StartRow = region.FirstRow + 1, EndCol = region.LastColumn + 1, EndRow = region.LastRow + 1 });
                    s.Cols = Math.Max(s.Cols, region.LastColumn + 1);
                    s.Rows = Math.Max(s.Rows, region.LastRow + 1);
                }
                for (int col = 1; col <= s.Cols; col++) {
                    int width = (int)Math.Round(sheet.GetColumnWidth(col - 1) * 7 / 256.0);
                    if (width != s.GetColWidth(col)) {
                        if (s.ColWidths == null) s.ColWidths = new Dictionary<int, int>();
                        s.ColWidths[col] = width;
                    }
                }
                book.Sheets.Add(s);
            }
            if (book.Sheets.Count == 0) book.Sheets.Add(CellSheet.CreateBlank(0));
            cell.SetBook(book);
        }
        #endregion

        #region pages (PDF and print preview)
        private class PageText {
            public RectangleF Rect;
            public string Text;
            public Color Color;
        }

        private class Page {
            public SizeF Size;
            public List<RectangleF> Boxes = new List<RectangleF>();
            public List<PageText> Texts = new List<PageText>();
        }

        /// <summary>Lays the sheets out on A4 landscape pages (points): every used cell a box with its text.</summary>
        private static List<Page> LayoutPages(AxCell cell, bool colorful) {
            var setup = cell.Book.Page;
            float width = setup.Landscape ? 842f : 595f, height = setup.Landscape ? 595f : 842f;
            float marginLeft = setup.MarginLeft * 0.72f, marginTop = setup.MarginTop * 0.72f, marginBottom = setup.MarginBottom * 0.72f;
            var pages = new List<Page>();
            foreach (var s in cell.Book.Sheets) {
                int maxCol = 0, maxRow = 0;
                foreach (var item in s.Map.Values.Where(m => !string.IsNullOrEmpty(m.Text))) {
                    maxCol = Math.Max(maxCol, item.Col);
                    maxRow = Math.Max(maxRow, item.Row);
                }
                foreach (var m in s.Merges) {
                    maxCol = Math.Max(maxCol, m.EndCol);
                    maxRow = Math.Max(maxRow, m.EndRow);
                }
                float rowHeight = CellSheet.RowHeight * 0.75f;
                int rowsPerPage = Math.Max(1, (int)((height - marginTop - marginBottom) / rowHeight));
                int firstRow = 1;
                do {
                    var page = new Page { Size = new SizeF(width, height) };
                    int lastRow = Math.Min(maxRow, firstRow + rowsPerPage - 1);
                    for (int row = firstRow; row <= lastRow; row++) {
                        float x = marginLeft;
                        for (int col = 1; col <= maxCol; x += s.GetColWidth(col) * 0.75f, col++) {
                            var m = s.FindMerge(col, row);
                            if (m != null && (m.StartCol != col || (m.StartRow != row && row != firstRow))) continue;
                            int endCol = m?.EndCol ?? col, endRow = Math.Min(m?.EndRow ?? row, lastRow);
                            float w = 0;
                            for (int c = col; c <= endCol; c++) w += s.GetColWidth(c) * 0.75f;
                            var rect = new RectangleF(x, marginTop + (row - firstRow) * rowHeight, w, (endRow - row + 1) * rowHeight);
                            page.Boxes.Add(rect);
                            var item = s.Get(col, m != null ? m.StartRow : row);
                            if (item != null && !string.IsNullOrEmpty(item.Text) && (m == null || m.StartRow == row)) {
                                page.Texts.Add(new PageText { Rect = rect, Text = item.Text, Color = colorful && item.TextColor != null ? Color.FromArgb(item.TextColor.Value) : Color.Black });
                            }
                        }
                    }
                    pages.Add(page);
                    firstRow = lastRow + 1;
                } while (firstRow <= maxRow);
            }
            return pages;
        }

        public static void ExportPdf(AxCell cell, string path, bool colorful) {
            const float fontSize = 9f;
            var pages = LayoutPages(cell, colorful);
            var objects = new List<string> {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 5 0 R /DW 1000 >>",
                "<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>"
            };
            var kids = new List<string>();
            foreach (var page in pages) {
                var content = new StringBuilder("0.5 w\n");
                foreach (var box in page.Boxes) {
                    content.AppendFormat(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##} {2:0.##} {3:0.##} re S\n", box.X, page.Size.Height - box.Bottom, box.Width, box.Height);
                }
                foreach (var text in page.Texts) {
                    var hex = new StringBuilder();
                    foreach (char c in text.Text.Replace("\r", "").Replace("\n", " ")) {
                        if (!char.IsSurrogate(c)) hex.Append(((int)c).ToString("X4"));
                    }
                    content.AppendFormat(CultureInfo.InvariantCulture, "BT {0:0.###} {1:0.###} {2:0.###} rg /F1 {3} Tf {4:0.##} {5:0.##} Td <{6}> Tj ET\n",
                        text.Color.R / 255f, text.Color.G / 255f, text.Color.B / 255f, fontSize, text.Rect.X + 2, page.Size.Height - text.Rect.Y - (text.Rect.Height + fontSize) / 2 + 1.5f, hex);
                }
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}endstream", Encoding.ASCII.GetByteCount(content.ToString()), content));
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", page.Size.Width, page.Size.Height, objects.Count));
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", kids), kids.Count);
            using (var stream = new MemoryStream()) {
                var offsets = new List<long>();
                Action<string> write = text => { var bytes = Encoding.ASCII.GetBytes(text); stream.Write(bytes, 0, bytes.Length); };
                write("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++) {
                    offsets.Add(stream.Position);
                    write(string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                }
                long xref = stream.Position;
                write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (var offset in offsets) write(offset.ToString("D10") + " 00000 n \n");
                write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref));
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        /// <summary>Print preview (or straight printing without the dialog) of the sheets' pages, in black when <paramref name="singleColor"/>.</summary>
        public static void PrintView(AxCell cell, bool singleColor, bool showDialog) {
            var pages = LayoutPages(cell, !singleColor);
            int index = 0;
            using (var document = new PrintDocument())
            using (var font = new Font(Control.DefaultFont.FontFamily, 9f, GraphicsUnit.Point)) {
                document.DefaultPageSettings.Landscape = cell.Book.Page.Landscape;
                document.OriginAtMargins = false;
                document.BeginPrint += (s, e) => index = 0;
                document.PrintPage += (s, e) => {
                    var page = pages[index++];
                    var g = e.Graphics;
                    g.PageUnit = GraphicsUnit.Point;
                    foreach (var box in page.Boxes) g.DrawRectangle(Pens.Black, box.X, box.Y, box.Width, box.Height);
                    using (var format = new StringFormat { LineAlignment = StringAlignment.Center }) {
                        foreach (var text in page.Texts) {
                            using (var brush = new SolidBrush(text.Color)) g.DrawString(text.Text, font, brush, text.Rect, format);
                        }
                    }
                    e.HasMorePages = index < pages.Count;
                };
                if (showDialog) {
                    using (var dialog = new PrintPreviewDialog { Document = document, Width = 900, Height = 700 }) {
                        dialog.ShowDialog();
                    }
                } else {
                    document.Print();
                }
            }
        }
        #endregion
    }
}
