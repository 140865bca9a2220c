// Stand-in for the workbook held by AxCELL50LibU.AxCell (the ActiveX spreadsheet control, which can't be had).
// The in-memory workbook and its byte format: UTF-8 JSON of CellBook (Newtonsoft.Json), written in a fixed
// order so that content -> bytes -> content -> bytes gives the same bytes. Sheets are 0-based; cols and rows
// are 1-based (col 0 / row 0 are the control's header column and row and hold nothing).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace AxCELL50LibU {
    internal class CellBook {
        public const string FormatName = "NY.CellV2";
        public const int DefaultCols = 10;
        public const int DefaultRows = 30;

        [DefaultValue(null)]
        public string Format { get; set; } = FormatName;
        [DefaultValue(0)]
        public int Version { get; set; } = 1;
        public List<CellSheet> Sheets { get; set; } = new List<CellSheet>();
        /// <summary>Named variables in index order (GetIndex/EnumVar/DeleteVar work on this order).</summary>
        public List<CellVariable> Vars { get; set; } = new List<CellVariable>();
        /// <summary>The image list (AddImage): file bytes, base64.</summary>
        public List<string> Images { get; set; } = new List<string>();
        /// <summary>Page setup used by printing and PDF export (AxCell.PrintPageSetup).</summary>
        public PageSetup Page { get; set; } = new PageSetup();
        public int CurSheet { get; set; }
        [DefaultValue(1)]
        public int CurCol { get; set; } = 1;
        [DefaultValue(1)]
        public int CurRow { get; set; } = 1;
        [DefaultValue(1)]
        public int SelStartCol { get; set; } = 1;
        [DefaultValue(1)]
        public int SelStartRow { get; set; } = 1;
        [DefaultValue(1)]
        public int SelEndCol { get; set; } = 1;
        [DefaultValue(1)]
        public int SelEndRow { get; set; } = 1;

        public static CellBook CreateBlank() {
            var book = new CellBook();
            book.Sheets.Add(CellSheet.CreateBlank(0));
            return book;
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None
        };

        internal static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None
        };

        public byte[] ToBytes() {
            foreach (var sheet in Sheets) {
                sheet.BeforeSave();
            }
            return new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(this, Settings));
        }

        public static CellBook FromBytes(byte[] content) {
            if (content == null || content.Length == 0) {
                return CreateBlank();
            }
            CellBook book = null;
            try {
                var json = new UTF8Encoding(false).GetString(content);
                if (json.StartsWith("{\"Format\":\"" + FormatName + "\"")) {
                    book = JsonConvert.DeserializeObject<CellBook>(json, ReadSettings);
                }
            } catch (JsonException) {
                book = null;
            }
            if (book == null || book.Sheets == null) {
                throw new InvalidDataException("not a cell file of this control");
            }
            if (book.Vars == null) book.Vars = new List<CellVariable>();
            if (book.Images == null) book.Images = new List<string>();
            if (book.Page == null) book.Page = new PageSetup();
            foreach (var sheet in book.Sheets) {
                sheet.AfterLoad();
            }
            return book;
        }

        public CellSheet GetSheet(int sheet) {
            return sheet >= 0 && sheet < Sheets.Count ? Sheets[sheet] : null;
        }

        public int IndexOfVar(string name) {
            if (string.IsNullOrEmpty(name)) return -1;
            return Vars.FindIndex(v => v.Name == name);
        }

        public CellVariable FindVar(string name, int type) {
            int index = IndexOfVar(name);
            return index >= 0 && Vars[index].Type == type ? Vars[index] : null;
        }

        /// <summary>Defines a variable; an existing one of the same name is replaced in place (keeps its index).</summary>
        public void DefineVar(CellVariable variable) {
            int index = IndexOfVar(variable.Name);
            if (index >= 0) {
                Vars[index] = variable;
            } else {
                Vars.Add(variable);
            }
        }

        /// <summary>Cell and area variables follow their sheet when sheets are inserted or deleted.</summary>
        public void ShiftSheetVars(int fromSheet, int delta) {
            foreach (var v in Vars) {
                if ((v.Type == CellVariable.TypeCell || v.Type == CellVariable.TypeArea) && v.Sheet >= fromSheet) {
                    v.Sheet += delta;
                }
            }
        }

        /// <summary>
        /// Appends sheets of another workbook at <paramref name="toSheet"/> (images re-indexed); with
        /// <paramref name="withVars"/> its variables come along, sheet numbers shifted, unless the name is taken.
        /// </summary>
        public void InsertSheetsFrom(CellBook from, int fromSheet, int count, int toSheet, bool withVars) {
            int imageOffset = Images.Count;
            Images.AddRange(from.Images);
            toSheet = Math.Max(0, Math.Min(toSheet, Sheets.Count));
            var sheets = new List<CellSheet>();
            for (int i = fromSheet; i < fromSheet + count && i < from.Sheets.Count; i++) {
                var sheet = from.Sheets[i].Clone();
                sheet.OffsetImages(imageOffset);
                sheets.Add(sheet);
            }
            ShiftSheetVars(toSheet, sheets.Count);
            Sheets.InsertRange(toSheet, sheets);
            if (withVars) {
                foreach (var v in from.Vars) {
                    if (IndexOfVar(v.Name) >= 0) continue;
                    var copy = v.Clone();
                    if (copy.Type == CellVariable.TypeCell || copy.Type == CellVariable.TypeArea) {
                        if (copy.Sheet < fromSheet || copy.Sheet >= fromSheet + sheets.Count) continue;
                        copy.Sheet = copy.Sheet - fromSheet + toSheet;
                    }
                    Vars.Add(copy);
                }
            }
        }
    }

    internal class CellSheet {
        public string Label { get; set; }
        /// <summary>Number of data columns / rows (1..Cols, 1..Rows).</summary>
        public int Cols { get; set; }
        public int Rows { get; set; }
        /// <summary>Column widths in pixels that differ from the default.</summary>
        public Dictionary<int, int> ColWidths { get; set; }
        /// <summary>Serialised form of the cells, row by row; kept in <see cref="Map"/> while loaded.</summary>
        public List<CellItem> Cells { get; set; }
        public List<CellRange> Merges { get; set; } = new List<CellRange>();
        public List<FloatImage> FloatImages { get; set; } = new List<FloatImage>();
        /// <summary>Border lines drawn on areas (CellUtils.DrawGridLine), in the order drawn.</summary>
        public List<GridLine> GridLines { get; set; } = new List<GridLine>();

        [JsonIgnore]
        public Dictionary<long, CellItem> Map = new Dictionary<long, CellItem>();

        public const int DefaultColWidth = 72;
        public const int RowHeight = 22;

        public static CellSheet CreateBlank(int index) {
            return new CellSheet {
                Label = "Sheet" + (index + 1),
                Cols = CellBook.DefaultCols,
                Rows = CellBook.DefaultRows
            };
        }

        private static long Key(int col, int row) {
            return ((long)row << 32) | (uint)col;
        }

        public CellItem Get(int col, int row) {
            CellItem item;
            return Map.TryGetValue(Key(col, row), out item) ? item : null;
        }

        /// <summary>The cell at (col,row), created if needed; null for the header row/column. The sheet grows to hold it.</summary>
        public CellItem GetOrAdd(int col, int row) {
            if (col < 1 || row < 1) return null;
            CellItem item;
            if (!Map.TryGetValue(Key(col, row), out item)) {
                item = new CellItem { Col = col, Row = row };
                Map[Key(col, row)] = item;
                if (col > Cols) Cols = col;
                if (row > Rows) Rows = row;
            }
            return item;
        }

        public int GetColWidth(int col) {
            int width;
            if (ColWidths != null && ColWidths.TryGetValue(col, out width)) return width;
            return col == 0 ? 40 : DefaultColWidth;
        }

        /// <summary>The merged range covering (col,row), or null.</summary>
        public CellRange FindMerge(int col, int row) {
            foreach (var m in Merges) {
                if (m.Contains(col, row)) return m;
            }
            return null;
        }

        public void BeforeSave() {
            Cells = Map.Values.Where(c => !c.IsEmpty).OrderBy(c => c.Row).ThenBy(c => c.Col).ToList();
        }

        public void AfterLoad() {
            Map = new Dictionary<long, CellItem>();
            if (Cells != null) {
                foreach (var c in Cells) {
                    Map[Key(c.Col, c.Row)] = c;
                }
            }
            Cells = null;
            if (Merges == null) Merges = new List<CellRange>();
            if (FloatImages == null) FloatImages = new List<FloatImage>();
            if (GridLines == null) GridLines = new List<GridLine>();
        }

        public CellSheet Clone() {
            BeforeSave();
            var json = JsonConvert.SerializeObject(this);
            Cells = null;
            var sheet = JsonConvert.DeserializeObject<CellSheet>(json, CellBook.ReadSettings);
            sheet.AfterLoad();
            return sheet;
        }

        public void OffsetImages(int offset) {
            if (offset == 0) return;
            foreach (var c in Map.Values) {
                if (c.ImageIndex >= 0 && c.Mark == null) c.ImageIndex += offset;
            }
            foreach (var f in FloatImages) {
                f.ImageIndex += offset;
            }
        }
    }

    /// <summary>One cell: its text and the attributes the program sets and reads back.</summary>
    internal class CellItem {
        public int Col { get; set; }
        public int Row { get; set; }
        public string Text { get; set; }
        public string Note { get; set; }
        public string Tip { get; set; }
        public int DateStyle { get; set; }
        public int NumType { get; set; }
        /// <summary>Index into the image list; -1 = no image.</summary>
        [DefaultValue(-1)]
        public int ImageIndex { get; set; } = -1;
        public int ImageStyle { get; set; }
        public int ImageHAlign { get; set; }
        public int ImageVAlign { get; set; }
        /// <summary>A mark drawn in the cell (CellUtils.SetCell*Image): ShangJiao, Yuan, Fang, KongBai.</summary>
        public string Mark { get; set; }
        public int FontAutoZoom { get; set; }
        /// <summary>0 = plain cell, 1 = check box, 2 = multiple-evaluation value cell (NY.Cell.Models.CellType).</summary>
        public int CellType { get; set; }
        public int CheckState { get; set; }
        /// <summary>ARGB; null = default.</summary>
        public int? TextColor { get; set; }
        public int? BackColor { get; set; }
        public string FontFamily { get; set; }
        /// <summary>NY.Cell.Models.InputType as int; 0 = user fill.</summary>
        public int InputType { get; set; }

        [JsonIgnore]
        public bool IsEmpty {
            get {
                return string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Note) && string.IsNullOrEmpty(Tip) && DateStyle == 0 && NumType == 0
                    && ImageIndex == -1 && ImageStyle == 0 && ImageHAlign == 0 && ImageVAlign == 0 && Mark == null && FontAutoZoom == 0
                    && CellType == 0 && CheckState == 0 && TextColor == null && BackColor == null && FontFamily == null && InputType == 0;
            }
        }
    }

    internal class CellRange {
        public int StartCol { get; set; }
        public int StartRow { get; set; }
        public int EndCol { get; set; }
        public int EndRow { get; set; }

        public bool Contains(int col, int row) {
            return col >= StartCol && col <= EndCol && row >= StartRow && row <= EndRow;
        }

        public bool Overlaps(int startCol, int startRow, int endCol, int endRow) {
            return StartCol <= endCol && EndCol >= startCol && StartRow <= endRow && EndRow >= startRow;
        }
    }

    internal class PageSetup {
        [DefaultValue(true)]
        public bool Landscape { get; set; } = true;
        /// <summary>Margins in hundredths of an inch.</summary>
        [DefaultValue(50)]
        public int MarginLeft { get; set; } = 50;
        [DefaultValue(50)]
        public int MarginTop { get; set; } = 50;
        [DefaultValue(50)]
        public int MarginRight { get; set; } = 50;
        [DefaultValue(50)]
        public int MarginBottom { get; set; } = 50;
    }

    internal class GridLine {
        public int StartCol { get; set; }
        public int StartRow { get; set; }
        public int EndCol { get; set; }
        public int EndRow { get; set; }
        /// <summary>NY.Cell.Models.GridLineBorderType / GridLineType as ints.</summary>
        public int Border { get; set; }
        public int LineType { get; set; }
    }

    internal class FloatImage {
        public string Name { get; set; }
        public int Col { get; set; }
        public int Row { get; set; }
        public int ImageIndex { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>-1 = the image's own size.</summary>
        [DefaultValue(-1)]
        public int Width { get; set; } = -1;
        [DefaultValue(-1)]
        public int Height { get; set; } = -1;
    }

    /// <summary>A named variable: 1 string (Value), 2 cell (Sheet/Col/Row), 3 area (Sheet/Col/Row..EndCol/EndRow), 4 condition (Value).</summary>
    internal class CellVariable {
        public const int TypeString = 1;
        public const int TypeCell = 2;
        public const int TypeArea = 3;
        public const int TypeCondition = 4;

        public string Name { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public int Sheet { get; set; }
        public int Col { get; set; }
        public int Row { get; set; }
        public int EndCol { get; set; }
        public int EndRow { get; set; }

        public CellVariable Clone() {
            return (CellVariable)MemberwiseClone();
        }
    }
}
