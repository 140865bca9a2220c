using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxCELL50LibU;
using BraroRia.Formulas;
using BraroRia.Handlers;
using BraroRia.Links;
using BraroRia.Models;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NY.Cell;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Logging;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Commands.CenterForms.Cells;
using NYAppCommon.Forms.Centers;
using NYAppCommon.Utils;
using NYAppCommon.Utils.XlsXlsxUtils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CenterForm's jobs through its own commands, on a CenterForm created and registered as the
    /// program does (with BraroRia's handlers on the same bus), and the rules of NYAppCommon's utils.
    /// </summary>
    public class NYAppCommonTests : IDisposable
    {
        private readonly Bus _bus = new Bus();
        private readonly CenterForm _centerForm;

        public NYAppCommonTests()
        {
            var links = new List<LinkNodeModel>
            {
                new LinkNodeModel { Id = "e1", Name = "日期", Type = LinkNodeType.Link }
            };
            // The form and the link handler below read the same list, so "e1" means the same date
            // link to both.
            _centerForm = new CenterForm(false, _bus, _bus, new LogFactory(), () => links, code => "链接/" + code);
            _bus.Register(_centerForm);
            _bus.Register(new CommonHandlers());
            _bus.Register(new LinkCommandHandlers(code => links.Find(m => m.Id == code)));
            // Shown so the window handles exist and commands can reach the opened cell.
            _centerForm.Show();
        }

        public void Dispose()
        {
            _centerForm.Dispose();
        }

        /// <summary>
        /// Every position used in these tests is on the first sheet.
        /// </summary>
        private static CellPosition P(int col, int row) => new CellPosition { Col = col, Row = row, Sheet = 0 };

        /// <summary>Opens one sheet the way the records tree does, and returns the cell the tab shows.</summary>
        private AxCell Open(byte[] content, Action<AxCell> saveAction = null)
        {
            _bus.Send(new OpenInfoCommand
            {
                Infos = new List<OpenInfoCommand.InfoModel>
                {
                    new OpenInfoCommand.CellInfoModel { Id = "table", Title = "表格", Selected = true, CellContent = content, SaveAction = saveAction }
                },
                IsCellDesign = true
            });
            // The cell of the selected tab; the commands sent afterwards act on it.
            return _bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
        }

        [Fact]
        public void OpenInfo_ChangeThroughCommand_SaveHandsTheChangedCellOnce()
        {
            var source = CellUtils.GetCell();
            source.SetCellString(1, 1, 0, "原值");
            source.SetCellString(2, 1, 0, "留下");
            var saved = new List<byte[]>();

            var cell = Open(CellUtils.GetContent(source), c => saved.Add(CellUtils.GetContent(c)));
            Assert.Equal("原值", cell.GetCellString(1, 1, 0));

            // Nothing has changed yet, so saving hands nothing to the SaveAction.
            _bus.Send(new SaveCellIfOpenCommand());
            Assert.Empty(saved);

            cell.SelectRange(1, 1, 1, 1);
            _bus.Send(new DeleteTextCommand());
            // Two saves after one change call SaveAction only once, because a save clears the
            // changed state.
            _bus.Send(new SaveCellIfOpenCommand());
            _bus.Send(new SaveCellIfOpenCommand());

            Assert.Single(saved);
            var reopened = CellUtils.GetCell(saved[0]);
            Assert.Equal("", reopened.GetCellString(1, 1, 0));
            Assert.Equal("留下", reopened.GetCellString(2, 1, 0));

            // Undo still works on the open cell after its change has been saved.
            _bus.Send(new UnDoCommand());
            Assert.Equal("原值", cell.GetCellString(1, 1, 0));
        }

        [Fact]
        public void UnDo_AfterTwoTypedEdits_TakesBackOnlyTheLast()
        {
            var cell = Open(CellUtils.GetBlankCellContent());
            foreach (var (col, text) in new[] { (1, "一"), (2, "二") })
            {
                // Each value is typed through the cell's in-place TextBox. DoEvents lets the
                // edit's handling finish before the next one, so the two edits stay separate undo
                // steps.
                cell.StartEdit(col, 1);
                cell.Controls.OfType<TextBox>().Single().Text = text;
                cell.SaveEdit();
                Application.DoEvents();
            }

            _bus.Send(new UnDoCommand());
            Assert.Equal("", cell.GetCellString(2, 1, 0));
            Assert.Equal("一", cell.GetCellString(1, 1, 0));
        }

        [Fact]
        public void OpeningAnotherRecord_ReplacesEveryTabOfTheLastOne()
        {
            // None is marked Selected; the test only checks which tabs remain.
            OpenInfoCommand.InfoModel Sheet(string title) => new OpenInfoCommand.CellInfoModel { Id = title, Title = title, CellContent = CellUtils.GetBlankCellContent() };
            _bus.Send(new OpenInfoCommand { Infos = new List<OpenInfoCommand.InfoModel> { Sheet("表格"), Sheet("报验单"), Sheet("原始记录") } });
            _bus.Send(new OpenInfoCommand { Infos = new List<OpenInfoCommand.InfoModel> { Sheet("另一张") } });

            var tabs = (TabControl)_centerForm.Controls.Find("TableTab", true).Single();
            Assert.Equal(new[] { "另一张" }, tabs.TabPages.Cast<TabPage>().Select(m => m.Text));
        }

        [Fact]
        public void ClosingTheRecord_WhileItsCellHasTheFocus_LeavesTheFormOpen()
        {
            var cell = Open(CellUtils.GetBlankCellContent());
            // The record is closed while its cell holds the focus.
            cell.Select();

            _bus.Send(new CloseInfoCommand());
            Application.DoEvents();

            Assert.Empty(((TabControl)_centerForm.Controls.Find("TableTab", true).Single()).TabPages);
        }

        [Fact]
        public void ReadonlySheet_GivesNoCellToCommands()
        {
            _bus.Send(new OpenInfoCommand
            {
                Infos = new List<OpenInfoCommand.InfoModel> { new OpenInfoCommand.CellInfoModel { Id = "t", Title = "t", Selected = true, CellContent = CellUtils.GetBlankCellContent() } },
                IsCellReadonly = true
            });
            // On a read-only sheet, commands that ask for the current cell get null.
            Assert.Null(_bus.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell));
        }

        [Fact]
        public void DateLink_SetOnArea_ThenCleared()
        {
            var cell = Open(CellUtils.GetBlankCellContent());
            // Columns 2 to 3 of row 3: both cells get the link note, and the date text is checked
            // on the first.
            cell.SelectRange(2, 3, 3, 3);

            _bus.Send(new AddDateLinkCommand());
            Assert.Equal("e1", LinkUtils.GetCellLinkModel(cell, P(2, 3)).Note);
            Assert.Equal("e1", LinkUtils.GetCellLinkModel(cell, P(3, 3)).Note);
            Assert.Equal("  年  月  日", cell.GetCellString(2, 3, 0));

            _bus.Send(new ClearSelectCellsLinkCommand());
            Assert.Empty(LinkUtils.GetCellLinkModels(cell));
        }

        [Fact]
        public void ALinkTheHandlersWrite_IsSaved()
        {
            var saved = new List<byte[]>();
            var cell = Open(CellUtils.GetBlankCellContent(), c => saved.Add(CellUtils.GetContent(c)));
            cell.SelectRange(2, 3, 2, 3);

            _bus.Send(new AddDateLinkCommand());
            // The change made through the link handlers has to count as an edit, or this save
            // would hand nothing over.
            _bus.Send(new SaveCellIfOpenCommand());

            Assert.Equal("  年  月  日", CellUtils.GetCell(saved.Single()).GetCellString(2, 3, 0));
        }

        [Fact]
        public void SpecialChar_IsTypedIntoTheCurrentCell()
        {
            var cell = Open(CellUtils.GetBlankCellContent());
            cell.SelectRange(2, 3, 2, 3);

            _bus.Send(new ShowInsertSpecialCharCommand());
            var dialog = Application.OpenForms.OfType<NYAppCommon.Forms.Common.SpecialCharDialog>().Single();
            dialog.Controls[0].Controls.OfType<Button>().Single(m => m.Text == "℃").PerformClick();
            dialog.Close();
            cell.SaveEdit();

            Assert.Equal("℃", cell.GetCellString(2, 3, 0));
        }

        [Fact]
        public void JianSetting_SavedUnchanged_KeepsTheSharedUnit()
        {
            var cell = Open(CellUtils.GetContent(BraroRiaTests.JianCell("10m")));

            _bus.Send(new NYAppCommon.Commands.CenterForms.CellSettings.ShowJianSettingCommand());
            var form = Application.OpenForms.OfType<NYAppCommon.Forms.CellSetting.JianV42SettingForm>().Single();
            form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(m => m.Text == "保存").PerformClick();
            form.Close();

            // Saving the setting form without changes keeps "m" as the unit under the empty part
            // key.
            Assert.Equal("m", BraroRia.Jians.JianUnity.JianUtils.GetJian(cell).PartAndUnits[""]);
        }

        [Fact]
        public void BuildRandomAndTest_FillTheEvaluationAreaAndItsStatistics()
        {
            var source = CellUtils.GetCell();
            // Columns 1–5 by rows 2–3 make the 10 values counted below.
            var area = new CellArea { Sheet = 0, StartCol = 1, StartRow = 2, EndCol = 5, EndRow = 3 };
            var model = new SinglePingDingModel { StartCol = 1, StartRow = 2, EndCol = 5, EndRow = 3, Sheet = 0, AllowMinValue = 20, AllowMaxValue = 30, OverweightMultiples = 1.2 };
            LinkUtils.SetLinkModel(source, P(1, 2), null, new List<string> { model.SerializeFormula() });
            // The pass rate variable is bound to (1, 5), and the average formula sits at (1, 6).
            CellUtils.DefineCellVar(source, SinglePingDingModel.GetPassRateVarName(area), P(1, 5));
            CellUtils.DefineAreaVar(source, TestModelBase.MZJDZ_AREA_VAR, area);
            LinkUtils.SetLinkModel(source, P(1, 6), null, new List<string> { "TestAverage{}" });
            var cell = Open(CellUtils.GetContent(source));

            _bus.Send(new BuildRandomCommand(RandomFillingRangeType.All, 1, 2, 80, 80, 0, null, null, 100, 100, 100, 100, RandomFailNumberIconType.ShanJiaoXing));
            _bus.Send(new BuildTestCommand());

            var values = new List<double>();
            foreach (var p in CellUtils.GetCellPositions(cell, area))
            {
                values.Add(double.Parse(cell.GetCellString(p.Col, p.Row, 0)));
            }
            Assert.Equal(10, values.Count);
            int passed = values.FindAll(v => v >= 20 && v <= 30).Count;
            Assert.Equal(8, passed);
            // Every value, out-of-range ones included, is expected within 16..36. Exactly 8 of the
            // 10 fall in 20..30, which the sheet shows as "80%".
            Assert.All(values, v => Assert.InRange(v, 16, 36));
            Assert.Equal("80%", cell.GetCellString(1, 5, 0));
            // The average cell shows the mean of the ten values rounded to one decimal.
            Assert.Equal(Math.Round(values.Average(), 1).ToString(), cell.GetCellString(1, 6, 0));
        }

        [Fact]
        public void SkUtils_ClearsOnlySignatureNotes()
        {
            var cell = CellUtils.GetCell();
            // Only the first link is expected to count as a signature: its note is cleared while
            // the cell text stays, and the second cell's note is kept.
            LinkUtils.SetLinkModel(cell, P(1, 1), "h301", null);
            LinkUtils.SetLinkModel(cell, P(2, 1), "e15", null);
            cell.SetCellNote(1, 1, 0, "签字人");
            cell.SetCellNote(2, 1, 0, "2024-01-01");
            cell.SetCellString(1, 1, 0, "张三");

            SkUtils.ClearCellSkInfo(cell);

            Assert.Equal("", cell.GetCellNote(1, 1, 0));
            Assert.Equal("张三", cell.GetCellString(1, 1, 0));
            Assert.Equal("2024-01-01", cell.GetCellNote(2, 1, 0));
        }

        [Fact]
        public void QrCodeUtils_ImageHasTheAskedSize_AndStampsEveryPdfPage()
        {
            // GenerateQrCode takes width first, then height.
            using (var image = new System.Drawing.Bitmap(new MemoryStream(QrCodeUtils.GenerateQrCode("info:42", 80, 60))))
            {
                Assert.Equal(80, image.Width);
                Assert.Equal(60, image.Height);
            }

            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var cell = CellUtils.GetCell();
            cell.SetCellString(1, 1, 0, "表");
            // The second sheet gives a two-page PDF, so the stamping is checked on more than the
            // first page.
            cell.InsertSheet(1, 1);
            var pdf = Path.Combine(dir, "a.pdf");
            var stamped = Path.Combine(dir, "b.pdf");
            CellUtils.ExportPdf(cell, pdf, true);

            QrCodeUtils.AddQrCodeToPdf(pdf, stamped, "info:42");

            using (var document = PdfReader.Open(stamped, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, document.PageCount);
                foreach (PdfPage page in document.Pages)
                {
                    // An XObject resource on each page shows that an image was drawn there.
                    Assert.NotNull(page.Resources.Elements.GetDictionary("/XObject"));
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CopyATableFile_CopiesXlsxToTempXls_AndDeletesIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var xlsx = Path.Combine(dir, "a.xlsx");
            var source = new XSSFWorkbook();
            var row = source.CreateSheet("表1").CreateRow(0);
            row.CreateCell(0).SetCellValue("名称");
            row.CreateCell(1).SetCellValue(12.5);
            source.CreateSheet("表2");
            using (var stream = File.Create(xlsx))
            {
                source.Write(stream);
            }

            Assert.Equal(CopyATableFile.ProcessStatus.NoExists, CopyATableFile.CopyWorkbook(Path.Combine(dir, "none.xlsx"), false));
            // Only the first sheet is copied, as the sheet count asserted below shows. The copy
            // goes to CopyATableFile.ExcelName, not into dir.
            Assert.Equal(CopyATableFile.ProcessStatus.ConvertSuccess, CopyATableFile.CopyWorkbook(xlsx, false));
            using (var stream = File.OpenRead(CopyATableFile.ExcelName))
            {
                var copy = new HSSFWorkbook(stream);
                Assert.Equal(1, copy.NumberOfSheets);
                Assert.Equal("名称", copy.GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal(12.5, copy.GetSheetAt(0).GetRow(0).GetCell(1).NumericCellValue);
            }
            Assert.Equal(CopyATableFile.ProcessStatus.DeleteSuccess, CopyATableFile.DeleteTempFile(dir));
            // Deleting a second time reports NoExists rather than throwing.
            Assert.Equal(CopyATableFile.ProcessStatus.NoExists, CopyATableFile.DeleteTempFile(dir));
            Directory.Delete(dir, true);
        }
    }
}
