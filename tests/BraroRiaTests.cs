using System;
using System.Collections.Generic;
using System.Linq;
using AxCELL50LibU;
using BraroRia.Commands.Collects;
using BraroRia.Commands.Common;
using BraroRia.Commands.GongLus;
using BraroRia.Commands.Jians;
using BraroRia.Commands.Links;
using BraroRia.Commands.Others;
using BraroRia.Commands.Yuans;
using BraroRia.Formulas;
using G = BraroRia.GongLus;
using BraroRia.Handlers;
using J = BraroRia.Jians.JianUnity;
using BraroRia.Links;
using BraroRia.Models;
using BraroRia.Utils;
using Newtonsoft.Json;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BraroRia's jobs through its own handlers on the framework bus, on cells filled by the program's code.
    /// </summary>
    public class BraroRiaTests
    {
        private static Bus NewBus()
        {
            var bus = new Bus();
            bus.Register(new CommonHandlers());
            bus.Register(new CollectHandlers());
            bus.Register(new GongLuHandlers());
            bus.Register(new JianV41CommandHanlders(bus, new LogFactory()));
            bus.Register(new JianTFCommandHanlders());
            bus.Register(new OtherHandlers(bus));
            bus.Register(new YuanHandlers());
            return bus;
        }

        private static CellPosition P(int col, int row, int sheet = 0) => new CellPosition { Col = col, Row = row, Sheet = sheet };

        private static CellArea A(int startCol, int startRow, int endCol, int endRow, int sheet = 0) =>
            new CellArea { Sheet = sheet, StartCol = startCol, StartRow = startRow, EndCol = endCol, EndRow = endRow };

        private static string S(AxCell cell, int col, int row, int sheet = 0) => cell.GetCellString(col, row, sheet);

        [Fact]
        public void CommonHandlers_FillSerialNumber_WritesEachLinkFormat()
        {
            var cell = CellUtils.GetCell();
            LinkUtils.SetLinkModel(cell, P(1, 1), "e40101", null);
            LinkUtils.SetLinkModel(cell, P(2, 1), "e40102", null);
            LinkUtils.SetLinkModel(cell, P(3, 1), "e40401", null);
            LinkUtils.SetLinkModel(cell, P(4, 1), "e40302", null);
            LinkUtils.SetLinkModel(cell, P(5, 1), "a101", null);
            cell.SetCellString(5, 1, 0, "keep");

            NewBus().Send(new FillSerialNumberCommand { Cell = cell, SerialNumber = 17 });
            Assert.Equal("17", S(cell, 1, 1));
            Assert.Equal("017", S(cell, 2, 1));
            Assert.Equal("\uE040\uE046", S(cell, 3, 1));
            Assert.Equal("1", S(cell, 4, 1));
            Assert.Equal("keep", S(cell, 5, 1));

            NewBus().Send(new FillSerialNumberCommand { Cell = cell, SerialNumber = null });
            Assert.Equal("", S(cell, 1, 1));
            Assert.Equal("", S(cell, 4, 1));
        }

        [Fact]
        public void CommonHandlers_FillRandom_KeepsPingDingBoundsAndPassRate()
        {
            var cell = CellUtils.GetCell();
            // area 1: both limits closed, every value must pass; area 2: open limits, 60% pass
            LinkUtils.SetLinkModel(cell, P(1, 2), "b101", new List<string> { "SinglePingDing{2;2;6;2;0;10;20;100;1.5;True;True}" });
            LinkUtils.SetLinkModel(cell, P(1, 3), "b102", new List<string> { "SinglePingDing{2;3;6;3;0;10;20;100;1.5;False;False}" });
            foreach (var row in new[] { 2, 3 })
            {
                var area = A(2, row, 6, row);
                CellUtils.DefineCellVar(cell, $"0&应测点数[2,{row},6,{row}]", P(7, row));
                CellUtils.DefineCellVar(cell, $"0&合格率数量[2,{row},6,{row}]", P(8, row));
                CellUtils.DefineCellVar(cell, SinglePingDingModel.GetPassRateVarName(area), P(9, row));
            }
            CellUtils.DefineCellVar(cell, "平均合格率[]", P(9, 5));
            var bus = NewBus();

            bus.Send(new FillRandomCommand(cell, RandomFillingRangeType.All, () => 60, 1, 2, 1, null, true, null, () => 100, () => 100,
                RandomFailNumberIconType.ShanJiaoXing, 1.3, null));
            bus.Send(new UpdatePZHGLCommand(cell, 1));

            var closed = Enumerable.Range(2, 5).Select(col => double.Parse(S(cell, col, 2))).ToList();
            Assert.All(closed, v => Assert.InRange(v, 10, 20));
            Assert.Equal(new[] { "5", "5", "100.0%" }, new[] { S(cell, 7, 2), S(cell, 8, 2), S(cell, 9, 2) });

            var open = Enumerable.Range(2, 5).Select(col => double.Parse(S(cell, col, 3))).ToList();
            Assert.All(open, v => Assert.InRange(v, 7, 26));
            Assert.Equal(3, open.Count(v => v >= 10 && v <= 20));
            Assert.Equal(new[] { "5", "3", "60.0%" }, new[] { S(cell, 7, 3), S(cell, 8, 3), S(cell, 9, 3) });
            Assert.Equal("80.0%", S(cell, 9, 5));

            // failing values left unmarked still count as failed in the average
            bus.Send(new FillRandomCommand(cell, RandomFillingRangeType.All, () => 60, 1, 2, 1, null, false, null, () => 100, () => 100,
                RandomFailNumberIconType.ShanJiaoXing, 1.3, null));
            Assert.Equal("80%", S(cell, 9, 5));
        }

        /// <summary>A sheet of strength grade C30 whose group strengths (每组鉴定值) are row 1, columns 1 to lastCol.</summary>
        private static AxCell StrengthCell(int lastCol)
        {
            var cell = CellUtils.GetCell();
            CellUtils.DefineAreaVar(cell, TestModelBase.MZJDZ_AREA_VAR, A(1, 1, lastCol, 1));
            CellUtils.DefineCellVar(cell, TestModelBase.QDDJ_CELL_VAR, P(1, 2));
            cell.SetCellString(1, 2, 0, "C30");
            return cell;
        }

        [Fact]
        public void CommonHandlers_FillTestNumber_WritesStrengthStatistics()
        {
            var cell = StrengthCell(3);
            var formulas = new[] { "TestCount{}", "TestAverage{}", "TestFcukLambda3{}", "TestFcuMinLambda4fcuk{}", "TestFcukLambda1Sfcu{}" };
            for (int i = 0; i < formulas.Length; i++)
            {
                LinkUtils.SetLinkModel(cell, P(i + 1, 3), "c" + i, new List<string> { formulas[i] });
                if (i < 3) cell.SetCellString(i + 1, 1, 0, (32 + 3 * i).ToString()); // 32, 35, 38
            }

            NewBus().Send(new FillTestNumberCommand { Cell = cell });

            // three groups: non-statistical method (λ3 = 1.15, λ4 = 0.95); λ1·Sfcu needs ten groups
            Assert.Equal(new[] { "3", "35", "34.5", "≥", "" }, Enumerable.Range(1, 5).Select(c => S(cell, c, 3)).ToArray());

            // a group merged down into the next row leaves the groups after it on its row in the count
            CellUtils.MergeCells(cell, A(2, 1, 2, 2));
            NewBus().Send(new FillTestNumberCommand { Cell = cell });
            Assert.Equal("3", S(cell, 1, 3));
        }

        [Fact]
        public void CommonHandlers_FillTestNumber_ConcludesAtLeastForTheSmallestStrengthAtItsLimit()
        {
            var cell = StrengthCell(10);
            LinkUtils.SetLinkModel(cell, P(1, 3), "c0", new List<string> { "TestCountConclusion{}" });
            string FcuMinLine() => S(cell, 1, 3).Split(new[] { Environment.NewLine }, StringSplitOptions.None)[1];

            // three groups: fcu,min = λ4·fcu,k = 0.95 × 30
            for (int col = 1; col <= 3; col++) cell.SetCellString(col, 1, 0, col == 1 ? "28.5" : "37.5");
            NewBus().Send(new FillTestNumberCommand { Cell = cell });
            Assert.Equal("fcu,min=28.5≥λ\uE033fcu,k=28.5", FcuMinLine());

            // ten groups: fcu,min = λ2·fcu,k = 0.90 × 30
            for (int col = 1; col <= 10; col++) cell.SetCellString(col, 1, 0, col == 1 ? "27" : "35");
            NewBus().Send(new FillTestNumberCommand { Cell = cell });
            Assert.Equal("fcu,min=27≥λ\uE031fcu,k=27", FcuMinLine());
        }

        [Fact]
        public void CollectHandlers_XiangCollect_FillsRowsAndPagesAndAverage()
        {
            var cell = CellUtils.GetCell();
            CellUtils.DefineAreaVar(cell, "序号[]", A(1, 2, 1, 3));
            CellUtils.DefineAreaVar(cell, "检验批名称[]", A(2, 2, 2, 3));
            CellUtils.DefineAreaVar(cell, "检验批容量[]", A(3, 2, 3, 3));
            CellUtils.DefineAreaVar(cell, "部位/区段[]", A(4, 2, 4, 3));
            CellUtils.DefineAreaVar(cell, "合格率[]", A(5, 2, 5, 3));
            CellUtils.DefineCellVar(cell, "汇总表平均合格率[]", P(5, 5));
            var jians = new[] { ("一层", "10m", 90.0), ("二层", "20m", 100.0), ("三层", "30m", 95.0) }
                .Select((j, i) => new XiangCollectCommand.JianItemModel
                {
                    SerialNumber = i + 1,
                    GetFbfxNameFunc = () => "钢筋安装",
                    GetFbfxNumberFunc = () => "0101",
                    GetCapacityFunc = () => j.Item2,
                    GetPartNameFunc = () => j.Item1,
                    GetPassRateFunc = () => j.Item3,
                    CheckResult = "合格"
                }).ToList();

            NewBus().Send(new XiangCollectCommand
            {
                Cell = cell, DecimalPoint = 1, PassRateDecimalDigits = 1,
                GetJianListFunc = () => jians, GetFbfxBuZiNameFunc = () => "主体", GetFbfxNumberFunc = () => "0101", GetFbfxNameFunc = () => "钢筋安装"
            });

            Assert.Equal(2, cell.GetTotalSheets());
            Assert.Equal(new[] { "1", "钢筋安装", "10m", "一层", "90.0%" }, Enumerable.Range(1, 5).Select(c => S(cell, c, 2)).ToArray());
            Assert.Equal(new[] { "3", "钢筋安装", "30m", "三层", "95.0%" }, Enumerable.Range(1, 5).Select(c => S(cell, c, 2, 1)).ToArray());
            Assert.Equal("", S(cell, 1, 3, 1));
            Assert.Equal("95.0%", S(cell, 5, 5));
        }

        [Fact]
        public void GongLuHandlers_PointsFromCapacities_ThenValuesWithinPermit()
        {
            var bus = NewBus();
            var points = new ComputeProjectPointCommand
            {
                CapacityValues = new Dictionary<string, double?> { { "L", 12.3 }, { "W", -1 } },
                BaoGaoDangProjects = new List<G.BaoGaoDangProject>
                {
                    new G.BaoGaoDangProject { Number = "1", CapacityAmountSettings = new Dictionary<string, G.AmountSetting>
                        { { "L", new G.AmountSetting { Type = G.AmountSettingType.Multiple, Multiple = 2 } }, { "W", new G.AmountSetting { Type = G.AmountSettingType.Amount, Amount = 5 } } } },
                    new G.BaoGaoDangProject { Number = "2", CapacityAmountSettings = new Dictionary<string, G.AmountSetting>
                        { { "L", new G.AmountSetting { Type = G.AmountSettingType.Multiple, Multiple = 0.1, MinAmount = 3 } } } }
                }
            };
            bus.Send(points);
            Assert.Equal(25, points.ReturnProjectPoints["1"]);
            Assert.Equal(3, points.ReturnProjectPoints["2"]);

            var values = new BuildProjectValueCommand
            {
                Config = new BuildProjectValueCommand.ConfigModel { FillRandom = true, RandomPassPercentStart = 80, RandomPassPercentEnd = 80, RandomDecimalDigits = 1 },
                ProjectInfos = new Dictionary<string, BuildProjectValueCommand.ProjectInfoModel>
                {
                    { "1", new BuildProjectValueCommand.ProjectInfoModel { Point = 25, DesignValues = Enumerable.Repeat(50.0, 25).ToList(),
                        RandomSetting = new G.RandomSetting { StartValue = 95, EndValue = 105, MinValue = 90, MaxValue = 110, IsPercenty = true } } },
                    { "2", new BuildProjectValueCommand.ProjectInfoModel { Point = 3, DesignValues = new List<double> { 1, 2, 3 } } }
                }
            };
            bus.Send(values);
            var first = values.ReturnProjectValues["1"];
            Assert.Equal(25, first.Count);
            Assert.Equal(5, first.Count(m => m.OverProof));
            Assert.All(first, m => Assert.InRange(m.Value.Value, 45, 55));
            Assert.All(first.Where(m => !m.OverProof), m => Assert.InRange(m.Value.Value, 47.5, 52.5));
            Assert.Equal(new double?[] { null, null, null }, values.ReturnProjectValues["2"].Select(m => m.Value).ToArray());

            Assert.Throws<NY.Common.Exceptions.BizException>(() => bus.Send(new BuildProjectValueCommand
            {
                Config = values.Config,
                ProjectInfos = new Dictionary<string, BuildProjectValueCommand.ProjectInfoModel> { { "1", new BuildProjectValueCommand.ProjectInfoModel { Point = 2, DesignValues = new List<double> { 1 } } } }
            }));
        }

        /// <summary>An inspection-batch form: capacity at (2,1), one project whose check amount is 10% of it, at least 3.</summary>
        internal static AxCell JianCell(string capacity)
        {
            var cell = CellUtils.GetCell();
            J.JianUtils.SaveJian(cell, new J.Jian
            {
                CapacityPosition = P(2, 1),
                PartAndUnits = new Dictionary<string, string> { { "", "m" } },
                Projects = new List<J.Project>
                {
                    new J.Project
                    {
                        Name = "钢筋间距", Number = "1", IsPrimary = false,
                        PartTotalAmountSettings = new Dictionary<string, J.AmountSetting> { { "", new J.AmountSetting { Type = J.AmountSettingType.Amount, Amount = 100 } } },
                        PartCheckAmountSettings = new Dictionary<string, J.AmountSetting> { { "", new J.AmountSetting { Type = J.AmountSettingType.Multiple, Multiple = 0.1, MinAmount = 3 } } },
                        TotalPosition = P(2, 3), MinCheckAmountPosition = P(3, 3), CheckAmountPosition = P(4, 3), RecordPosition = P(5, 3), ResultPosition = P(6, 3)
                    }
                }
            });
            cell.SetCellString(2, 1, 0, capacity);
            return cell;
        }

        [Fact]
        public void JianV41_CapacityChange_RebuildsCheckAmountRecordAndResult()
        {
            var bus = NewBus();
            var cell = JianCell("45");

            bus.Send(new JianV4CellChangeCommand
            {
                Cell = cell, ChangePosition = P(2, 1), BuildRandom = true, GetPassPercentFunc = () => 80,
                CheckRecordFormatContent = "抽查{总数}处，合格{合格数}处"
            });

            Assert.Equal(new[] { "100", "5", "5", "抽查5处，合格4处" }, Enumerable.Range(2, 4).Select(c => S(cell, c, 3)).ToArray());
            Assert.Matches(@"^80(\.0+)?%$", S(cell, 6, 3)); // the pass-rate format is shared state (ChangePercisionCommand)

            // the same capacity with no random data leaves the counts open
            bus.Send(new JianV4CellChangeCommand { Cell = cell, ChangePosition = P(2, 1), GetPassPercentFunc = () => 80, CheckRecordFormatContent = "抽查{总数}处，合格{合格数}处" });
            Assert.Equal(new[] { "5", "抽查5处，合格 处", "" }, new[] { S(cell, 4, 3), S(cell, 5, 3), S(cell, 6, 3) });
        }

        [Fact]
        public void JianTF_CapacityChange_CountsRelatedPartsOnly()
        {
            var cell = CellUtils.GetCell();
            BraroRia.Jians.JianTF.JianTFUtils.SaveJian(cell, new BraroRia.Jians.JianTF.JianTF
            {
                CapacityPosition = P(2, 1),
                Projects = new List<BraroRia.Jians.JianTF.Project>
                {
                    new BraroRia.Jians.JianTF.Project { Name = "标高", IsPrimary = true, RelationParts = new List<string> { "A" },
                        AmountPosition = P(2, 3), CheckAmountPosition = P(3, 3), UnqualifiedAmountPosition = P(4, 3), RecordPosition = P(5, 3), ResultPosition = P(6, 3) },
                    new BraroRia.Jians.JianTF.Project { Name = "平整度", IsCheckAll = true,
                        AmountPosition = P(2, 4), CheckAmountPosition = P(3, 4), UnqualifiedAmountPosition = P(4, 4), RecordPosition = P(5, 4), ResultPosition = P(6, 4) }
                }
            });
            cell.SetCellString(2, 1, 0, "A20m B10m");

            NewBus().Send(new JianTFCellChangeCommand
            {
                Cell = cell, ChangePosition = P(2, 1), BuildRandom = true, CheckRecordFormatContent = "抽查{总数}处，合格{合格数}处",
                GetPrimaryProjectQualifiedPercentFunc = () => 100, GetCommonProjectQualifiedPercentFunc = () => 50
            });

            Assert.Equal(new[] { "20", "3", "0", "抽查3处，合格3处", "√" }, Enumerable.Range(2, 5).Select(c => S(cell, c, 3)).ToArray());
            Assert.Equal(new[] { "30", "全", "15", "抽查30处，合格15处", "50%" }, Enumerable.Range(2, 5).Select(c => S(cell, c, 4)).ToArray());
        }

        [Fact]
        public void LinkCommandHandlers_SetThenClear()
        {
            var nodes = new List<LinkNodeModel>
            {
                new LinkNodeModel { Id = "e1", Name = "日期", Type = LinkNodeType.Link },
                new LinkNodeModel { Id = "xh", Name = "序号", Type = LinkNodeType.Area, Data = "序号\r\n" }
            };
            var bus = new Bus();
            bus.Register(new LinkCommandHandlers(code => nodes.Find(m => m.Id == code)));
            var cell = CellUtils.GetCell();

            bus.Send(new SetLinkToCellAreaCommand { Cell = cell, LinkNodeCode = "e1", Area = A(2, 2, 3, 2) });
            bus.Send(new SetLinkToCellAreaCommand { Cell = cell, LinkNodeCode = "xh", Area = A(1, 4, 1, 6) });
            bus.Send(new SetLinkToCellCommand { Cell = cell, LinkNodeCode = "unknown", Position = P(5, 5) });

            cell = CellUtils.GetCell(CellUtils.GetContent(cell));
            Assert.Equal(new[] { "2,2,0", "3,2,0" }, LinkUtils.GetLinkPositions(cell, "e1").Select(p => $"{p.Col},{p.Row},{p.Sheet}").OrderBy(s => s).ToArray());
            Assert.Equal("  年  月  日", S(cell, 2, 2));
            Assert.Equal(12, cell.GetCellDateStyle(2, 2, 0));
            Assert.NotNull(CellUtils.GetAreaVarArea(cell, "序号[]"));
            Assert.Null(cell.GetCellLinkModel(P(5, 5)));

            bus.Send(new ClearLinkToCellCommand { Cell = cell, Area = A(2, 2, 2, 2) });
            Assert.Null(LinkUtils.GetCellLinkModel(cell, P(2, 2)));
            Assert.Equal(0, cell.GetCellDateStyle(2, 2, 0));
            Assert.Equal("年   月   日", S(cell, 2, 2));
            Assert.Equal("e1", cell.GetCellLinkModel(P(3, 2)).Note);

            bus.Send(new ClearLinkToCellCommand { Cell = cell, Area = A(1, 5, 1, 5) });
            Assert.Null(CellUtils.GetAreaVarArea(cell, "序号[]"));
        }

        [Fact]
        public void OtherHandlers_CapationUpdate_PushesSummaryCapacityIntoBatchForm()
        {
            var summary = CellUtils.GetCell();
            CellUtils.DefineAreaVar(summary, "序号[]", A(1, 2, 1, 2));
            CellUtils.DefineAreaVar(summary, "检验批名称[]", A(2, 2, 2, 2));
            CellUtils.DefineAreaVar(summary, "检验批容量[]", A(3, 2, 3, 2));
            CellUtils.DefineAreaVar(summary, "部位/区段[]", A(4, 2, 4, 2));
            summary.SetCellString(2, 2, 0, "钢筋安装");
            summary.SetCellString(3, 2, 0, "60");
            summary.SetCellString(4, 2, 0, "一层");
            var jian = CellUtils.GetContent(JianCell("45"));
            byte[] saved = null;

            NewBus().Send(new CapationUpdateCommand
            {
                Cell = CellUtils.GetCell(), XiangCellContent = CellUtils.GetContent(summary), CheckContinuteFunc = () => true,
                RandomPassPercent = 100, BuildRandom = true, JianCheckRecordFormat = "抽查{总数}处，合格{合格数}处",
                GetJianListFunc = () => new List<CapationUpdateCommand.JianItemModel>
                {
                    new CapationUpdateCommand.JianItemModel { Name = "一层", FbfxName = "钢筋安装", GetCellContentFunc = () => jian, SaveCellContentAction = b => saved = b }
                }
            });

            var result = CellUtils.GetCell(saved);
            Assert.Equal("60", S(result, 2, 1));
            Assert.Equal(new[] { "6", "抽查6处，合格6处" }, new[] { S(result, 4, 3), S(result, 5, 3) });
        }

        [Fact]
        public void YuanHandlers_BuildYuan_WritesOriginalRecordRowsFromBatchForm()
        {
            var jian = JianCell("45");
            jian.SetCellString(4, 3, 0, "全");
            var yuan = CellUtils.GetCell();
            CellUtils.DefineAreaVar(yuan, "编号[]", A(1, 2, 1, 3));
            CellUtils.DefineAreaVar(yuan, "验收项目[]", A(2, 2, 2, 3));
            CellUtils.DefineAreaVar(yuan, "验收部位[]", A(3, 2, 3, 3));
            CellUtils.DefineAreaVar(yuan, "验收情况记录[]", A(4, 2, 4, 3));
            var command = new BuildYuanCommand
            {
                Cell = CellUtils.GetCell(), YuanName = "国标原始记录GB50300-2013", YuanCellContent = CellUtils.GetContent(yuan),
                ProjectInfoCellContent = CellUtils.GetContent(jian), ProjectInfoName = "一层", CapacityAndPartes = new Dictionary<string, string[]>(),
                AutoFillRandom = true, JianCheckRecordFormatContent = "抽查{总数}处，合格{合格数}处"
            };

            NewBus().Send(command);

            var result = CellUtils.GetCell(command.ReturnCellContent);
            Assert.Equal("第1页", result.GetSheetLabel(0));
            Assert.Equal(new[] { "1", "钢筋间距", "全数" }, new[] { S(result, 1, 2), S(result, 2, 2), S(result, 3, 2) });
            Assert.NotEqual("", S(result, 4, 2));

            NewBus().Send(new ClearYuanCheckSituationCommand { Cell = result });
            Assert.Equal(new[] { "钢筋间距", "", "" }, new[] { S(result, 2, 2), S(result, 3, 2), S(result, 4, 2) });
        }

        [Fact]
        public void CommonUtils_CapacityParsingAndSampleCounts()
        {
            Assert.Equal(new[] { 0, 1, 2, 3, 5, 8, 13, 20, 32, 50, 50 }, new[] { 0, 1, 15, 16, 90, 150, 280, 500, 1200, 1201, 5000 }.Select(c => CommonUtils.GetTallyAmount(c)).ToArray());
            Assert.Equal(2, CommonUtils.GetBetweenAmount(0.1, 21));
            Assert.Equal(0, CommonUtils.GetBetweenAmount(0.1, 0));

            var parts = CommonUtils.AnayleCapacityAmountAndUnit("A1.5kg B2m\r\nA9t 30");
            Assert.Equal(new[] { "A", "B", "" }, parts.Keys.ToArray());
            Assert.Equal(1.5, parts["A"].Item1);
            Assert.Equal("kg", parts["A"].Item2);
            Assert.Equal("A1.5kg B2m 30", CommonUtils.ComposeCapacityAmountAndUnit(parts));
            Assert.Null(CommonUtils.ComposeCapacityAmountAndUnit(new Dictionary<string, NY.Common.Models.XTuple<double, string>>()));
            Assert.Equal(new Dictionary<string, double> { { "A", 1.5 }, { "B", 2 } }, JianV41CommandHanlders.GenerateCapacityAmounts("A1.5kg B2m 3"));
            Assert.Null(JianV41CommandHanlders.GenerateCapacityAmounts(" "));

            Assert.Equal(6.5, CommonUtils.TotalNumberInString("a1.5b2c3"));
            Assert.Null(CommonUtils.TotalNumberInString("abc"));
        }

        [Fact]
        public void FormulaUtils_SplitsTypePositionAndMultiple()
        {
            Assert.True(FormulaUtils.SplitTypeAndParameters("T{a;b}", out var type, out var parameters));
            Assert.Equal("T", type);
            Assert.Equal(new[] { "a", "b" }, parameters);
            Assert.False(FormulaUtils.SplitTypeAndParameters("{a}", out _, out _));
            Assert.False(FormulaUtils.SplitTypeAndParameters("T(a)", out _, out _));

            Assert.True(FormulaUtils.SplitPosition("2&(3,4)", out var sheet, out var col, out var row));
            Assert.Equal((2, 3, 4), (sheet, col, row));
            Assert.False(FormulaUtils.SplitPosition("(3,4)", out _, out _, out _));

            Assert.True(FormulaUtils.SplitMutipleAndMinValue("1.5<10", out var multiple, out var min));
            Assert.Equal((1.5, 10.0), (multiple, min));
            Assert.False(FormulaUtils.SplitMutipleAndMinValue("1.5<10<2", out _, out _));
        }

        [Fact]
        public void JianCheckResultUtils_ReadsAndRebuildsRecords()
        {
            const string format = "抽查{总数}处，合格{合格数}处，合格率{合格率}";
            JianCheckResultUtils.GetNumberFromContent(format, "抽查20处，合格17处，合格率84.2%", out var check, out var pass, out var noPass, out var rate);
            Assert.Equal((20.0, 17.0, (double?)null, 85), (check.Value, pass.Value, noPass, rate.Value));

            JianCheckResultUtils.GetNumberFromContent(format, "检查20处，合格17处", out check, out pass, out _, out _);
            Assert.Null(check);

            Assert.Equal("抽查{总数}处，合格{合格数}处，合格率{合格率}", JianCheckResultUtils.GetCheckRecordFromOldContent(format, "抽查20处，合格17处，合格率85%"));
            Assert.Equal("共{总数}点", JianCheckResultUtils.GetCheckRecordFromOldContent("{总数}|{合格数}", "共8点"));
        }

        [Fact]
        public void Formulas_AnalyzeAndSerializeRoundTrip()
        {
            foreach (var text in new[]
            {
                "SinglePingDing{2;3;6;3;0;10;20;100;1.5;True;False}",
                "MultiplePingDing{2;3;6;3;1;-5;5}",
                "TestAverage{}",
                "TestFcuMinLambda4fcuk{}"
            })
            {
                Assert.Equal(text, Analyzer.AnalyzeModel(text).SerializeFormula());
            }
            var swapped = (SinglePingDingModel)Analyzer.AnalyzeModel("singlepingding{2;3;6;3;0;20;10;100;1.5;True;True}");
            Assert.Equal((10.0, 20.0), (swapped.AllowMinValue, swapped.AllowMaxValue));
            Assert.Null(Analyzer.AnalyzeModel("SinglePingDing{2;3;6;3;0;10;20}"));
            Assert.Null(Analyzer.AnalyzeModel("Unknown{}"));

            var moved = LinkUtils.ChangeLinkModelSheet(new LinkModel(1, 1, 0, "b1", new List<string> { "SinglePingDing{2;3;6;3;0;10;20;100;1.5;True;False}", "TestCount{}" }), 2);
            Assert.Equal(new[] { "SinglePingDing{2;3;6;3;2;10;20;100;1.5;True;False}", "TestCount{}" }, moved.Formula);
        }
    }
}
