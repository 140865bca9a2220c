using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxCELL50LibU;
using GarroRa;
using GarroRa.Commands.Mains;
using GarroRa.Commands.Mbs;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The highway parameter design on the demo data's 公路 templates, shown as an opened record shows it, through the
    /// start's composition against the API stand-in: capacity 5 gives project 1 (2 points per unit) 10 points, at 80% pass.
    /// </summary>
    [Collection("GarroRa local data")]
    public class GongLuTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "GongLuTests_" + Guid.NewGuid().ToString("N"));
        readonly ApiServer.Server _server;
        readonly Bus _bus;
        readonly Form _mainForm;
        // One logger for both tests: the changed-cell queue of each composition keeps running (and logging) after it.
        static readonly ILogFactory _logFactory = new LogFactory(Path.Combine(Path.GetTempPath(), "GongLuTests.log"));

        public GongLuTests()
        {
            Directory.CreateDirectory(_dir);
            var dataFile = Path.Combine(_dir, "data.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo-data.json"), dataFile);
            _server = new ApiServer.Server(dataFile);
            var url = _server.Start(0);
            PathUtils.RootPath = Path.Combine(_dir, "local");
            _bus = Program.Compose(Program.SignIn(url, 1), url, url, _logFactory, out var mainForm);
            _mainForm = mainForm;
        }

        public void Dispose()
        {
            _bus.Send(new CloseParameterDesignFormCommand());
            _mainForm.Dispose();
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        AxCell Template(long mbNodeId) =>
            CellUtils.GetCell(_bus.SendAndGetResult(new GetMbNodeCellDataCommand { MbNodeId = mbNodeId, OfficialMb = true }, m => m.ReturnCellData));

        // Capacity 5, pass percent 80 to 80, and per project: design value, pass range, permitted range.
        static void Design(Form form)
        {
            var grids = Controls(form).OfType<DataGridView>().OrderBy(m => m.ColumnCount).ToList();
            grids[0].Rows[0].Cells[1].Value = "5";
            var texts = Controls(form).OfType<TextBox>().Where(m => !(m.Parent is DataGridView)).ToList();
            texts[1].Text = "80";
            var values = new[] { new[] { "96", "0", "3", "-2", "4" }, new[] { "200", "-20", "0", "-30", "10" }, new[] { "100", "-15", "10", "-20", "15" } };
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 5; col++)
                    grids[1].Rows[row].Cells[col + 2].Value = values[row][col];
            Controls(form).OfType<Button>().Single(m => m.Text == "计算并填写").PerformClick();
        }

        static IEnumerable<Control> Controls(Control control) =>
            control.Controls.Cast<Control>().SelectMany(m => new[] { m }.Concat(Controls(m)));

        static List<double> Numbers(AxCell cell, int fromCol, int toCol, int row, int sheet) =>
            Enumerable.Range(fromCol, toCol - fromCol + 1).Select(c => cell.GetCellString(c, row, sheet)).Where(m => m != "").Select(double.Parse).ToList();

        [Fact]
        public void TheReportSheetsDesignFillsMeasuredValuesAndTheAppendix()
        {
            var cell = Template(111);
            _bus.Send(new ShowGongLuBaoGaoDangParameterDesignFormCommand
            {
                Cell = cell,
                Info = new InfoModel { MbNodeId = 111, OfficialMb = true },
                FillInfoAction = page => page.SetCellString(10, 1, 0, "已填写")
            });
            Design(Application.OpenForms.Cast<Form>().Single(m => m.Text == "报告单参数设计"));

            // project 1 (measured values in 5..10 x 5..6): 10 points, 8 of them 96 + 0..3, all within 96 - 2..96 + 4
            Assert.Equal("96", cell.GetCellString(4, 5, 0));
            var measured = Numbers(cell, 5, 10, 5, 0).Concat(Numbers(cell, 5, 10, 6, 0)).ToList();
            Assert.Equal(10, measured.Count);
            Assert.Equal(8, measured.Count(m => m >= 96 && m <= 99));
            Assert.All(measured, m => Assert.InRange(m, 94, 100));
            // project 3 (20 points in 6 cells) goes to the appendix, filled by the fill action
            Assert.Equal("数值见附表", cell.GetCellString(5, 8, 0));
            Assert.Equal(2, cell.GetTotalSheets());
            Assert.Equal("2", cell.GetCellString(2, 2, 0));
            Assert.Equal("已填写", cell.GetCellString(10, 1, 1));
            Assert.Equal("纵断高程(mm)", cell.GetCellString(2, 3, 1));
            // the main page's page-count links stay off the appendix
            Assert.Equal("检查项目", cell.GetCellString(2, 2, 1));
        }

        [Fact]
        public void TheEvaluationTablesDesignFillsPointsPassCountsAndPages()
        {
            var cell = Template(112);
            _bus.Send(new ShowGongLuPingDingBiaoParameterDesignFormCommand { Cell = cell, Info = new InfoModel { MbNodeId = 112, OfficialMb = true } });
            Design(Application.OpenForms.Cast<Form>().Single(m => m.Text == "评定表参数设计"));

            // project 1: 10 deviations on the value page (2..10 x 3..4), 8 within 0..3; their count, average and pass rate
            var values = Numbers(cell, 2, 10, 3, 1).Concat(Numbers(cell, 2, 10, 4, 1)).ToList();
            Assert.Equal(10, values.Count);
            Assert.Equal(8, values.Count(m => m >= 0 && m <= 3));
            Assert.Equal("实测10点，合格8点，数据详见附表。", cell.GetCellString(4, 5, 0));
            Assert.Equal(values.Average().ToString("0.00"), cell.GetCellString(7, 5, 0));
            Assert.Equal("80.00", cell.GetCellString(8, 5, 0));
            // project 3: 20 points in an 18-cell area take a second value page
            Assert.Equal(3, cell.GetTotalSheets());
            Assert.Equal("附表2", cell.GetSheetLabel(2));
        }
    }
}
