/*
 * Builds raw inspection records (原始记录) from a filled-in inspection-lot form, and clears the result
 * areas of records already built. The build handler trims the entered part and axis text, packs
 * the command into an InitModel, and picks a layout handler by template name. That handler's base
 * constructor loads the form into the shared cell and extracts one project model per check item,
 * with generated per-point results. The derived constructor then loads the record template into
 * the same cell and locates its areas and header cells. BuildYuan groups the records into rows,
 * copies sheet 0 once for each extra page, writes the rows and then the header cells, and returns
 * the cell content. Every layout except Ningbo derives from the common layout; the clear handler
 * blanks text and images in matching rectangular areas on every sheet.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Models;
using NY.Common.Utils;
using BraroRia.Commands.Yuans;
using BraroRia.Jians.JianDatas;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;
using BraroRia.Links;
using BraroRia.Models;
using BraroRia.Utils;
using System;
using System.Collections.Generic;

namespace BraroRia.Handlers {
    /// <summary>
    /// Serves both commands on the cell control the command carries. It keeps no state between
    /// calls: each build constructs a new layout handler, and the clear command works only on the
    /// cell it is given.
    /// </summary>
    public class YuanHandlers : ICommandHandler<BuildYuanCommand>, ICommandHandler<ClearYuanCheckSituationCommand> {
        /// <summary>
        /// Used as a substring, not an exact name, and only in the default branch of the template
        /// switch, after every exact name has failed to match.
        /// </summary>
        private const string YUAN_KEY_XINJIANG = "新疆";
        /// <summary>
        /// Template names from here to the end of the list are compared exactly in Handle. A name
        /// that matches none of them and does not contain the Xinjiang key gets the common layout.
        /// </summary>
        private const string YUAN_NAME_GUOBIAO = "国标原始记录GB50300-2013";
        private const string YUAN_NAME_NINGBO = "宁波原始记录";
        private const string YUAN_NAME_GUANGXI = "广西原始记录";
        private const string YUAN_NAME_SHANXI = "山西原始记录";
        private const string YUAN_NAME_HUBEI = "湖北原始记录";
        private const string YUAN_NAME_SHANDONG = "山东原始记录";
        private const string YUAN_NAME_GUANGDONG = "广东原始记录";
        private const string YUAN_NAME_GUANGDONG_SHIZHENG = "广东市政原始记录";
        private const string YUAN_NAME_FUJIAN = "福建原始记录";
        private const string YUAN_NAME_FUJIAN2 = "福建市政原始记录(一行多列)";
        private const string YUAN_NAME_NEIMENGGU = "内蒙古原始记录";
        private const string YUAN_NAME_GANSU = "甘肃原始记录";
        private const string YUAN_NAME_GUOBIAO_SHIZHENG_WUSHUICHANG_2017 = "市政国标城市污水厂2017原始记录";
        private const string YUAN_NAME_CHONGQING = "重庆原始记录";
        private const string YUAN_NAME_HEILONGJIAN_FANGJIAN = "黑龙江房建原始记录";
        private const string YUAN_NAME_HEILONGJIAN_FANGJIAN_2020 = "黑龙江房建原始记录2020";
        private const string YUAN_NAME_HEILONGJIAN_SHIZHENG = "黑龙江市政原始记录";

        /// <summary>
        /// Written as the part text of a full-check row, in place of axis names, because such a row
        /// covers every point at once.
        /// </summary>
        private const string QUANSHU = "全数";
        /// <summary>
        /// Default result text for main-control projects when no check-situation format is
        /// configured, that is when the format string is null or empty.
        /// </summary>
        private const string FHYQ = "符合要求";
        /// <summary>
        /// Default result text for general projects when no format is configured. The Shanxi layout
        /// also writes it into its statistics column on every row.
        /// </summary>
        private const string HG = "合格";
        /// <summary>
        /// Result text for generated unqualified points of projects that have no random band.
        /// Main-control projects do not use it; they keep the main-control default.
        /// </summary>
        private const string BHG = "不合格";

        /// <summary>
        /// Written in place of a repeated number or name on continuation rows when the same-project
        /// output mode is WriteTongShang.
        /// </summary>
        private const string TS = "同上";

        /// <summary>
        /// Compared with the type that EnumVar reports for each variable while clearing; variables
        /// of any other type are passed over.
        /// </summary>
        private const int VAR_TYPE_RECT = 3;

        /// <summary>
        /// The variable-name position comes first, then all link-code positions. Either one may be
        /// missing, and with neither the result is an empty list.
        /// </summary>
        private static List<CellPosition> GetLinkPositions(AxCell cell, string linkCode, string cellVarName) {
            List<CellPosition> positions = new List<CellPosition>();
            if (!String.IsNullOrEmpty(cellVarName)) {
                // A variable name that resolves to no cell gives null and is skipped, so a
                // template may define only the link code, only the name, or both.
                CellPosition cellVarPosition = CellUtils.GetCellPositionByCellVar(cell, cellVarName);
                if (cellVarPosition != null) {
                    positions.Add(cellVarPosition);
                }
            }
            List<CellPosition> linkPositions = LinkUtils.GetLinkPositions(cell, linkCode);
            // The null-conditional count makes a null or empty link lookup leave the list as it
            // is, instead of failing on AddRange.
            if (linkPositions?.Count > 0) {
                positions.AddRange(linkPositions);
            }
            // The list returned is never null; an empty list means the matching header item is not
            // written by WriteInfo.
            return positions;
        }

        /// <summary>
        /// Merges from the top-left of the merged range above down to the bottom-right of this
        /// cell's range. Rows that are already merged therefore grow as one block.
        /// </summary>
        private static void MergeUpCell(AxCell cell, CellPosition position) {
            // For example, if rows 5 and 6 are already merged and this cell is on row 7, the cell
            // above lies in the 5-6 block, so the new merge spans rows 5 to 7 rather than only 6
            // to 7.
            CellPosition positionUp = CellUtils.GetNextPosition(cell, position, CellUtils.NextPositionDirection.Up);
            CellPosition mergePosition1 = CellUtils.GetMergeRangePosition(cell, positionUp, CellUtils.MergeRangePositionDirection.TopLeft);
            CellPosition mergePosition2 = CellUtils.GetMergeRangePosition(cell, position, CellUtils.MergeRangePositionDirection.BottomRight);
            CellUtils.MergeCells(cell, mergePosition1, mergePosition2);
        }

        /// <summary>
        /// Stores the built bytes on the command and returns nothing. The command's Cell is used as
        /// the workspace: the form and then the template are loaded into it, so whatever it held
        /// before is replaced.
        /// </summary>
        public void Handle(BuildYuanCommand command) {
            // Maps each part key to the axis names entered for it. The same dictionary, with its
            // arrays trimmed in place, is handed on to the layout handler.
            var partAxises = command.CapacityAndPartes;
            if (partAxises?.Count > 0) {
                foreach (var kvp in partAxises) {
                    // Null or empty arrays are left as they are; the extractor later skips such
                    // parts when it builds its own axis lists.
                    if (kvp.Value != null && kvp.Value.Length > 0) {
                        for (int i = 0; i < kvp.Value.Length; i++) {
                            var value = kvp.Value[i];
                            // Empty entries keep their value, so they still count as axes when the
                            // extractor later copies, shuffles and consumes each part's list.
                            if (!String.IsNullOrEmpty(value)) {
                                // Trims the part and axis text in place, so the caller's command
                                // arrays are changed as well.
                                kvp.Value[i] = value.ClearSpaceAndMore();
                            }
                        }
                    }
                }
            }

            //获取单位工程专业验收规范配置名称
            var yuanName = command.YuanName;
            // The getter delegates are invoked once here, so the handler sees the values as they
            // are at build time; a null delegate gives a null value instead of an exception.
            var initData = new YuanHandlerBase.InitModel {
                Cell = command.Cell,
                AutoFillRandom = command.AutoFillRandom,
                CheckRecordFormatContent = command.JianCheckRecordFormatContent,
                TFCheckRecordFormatContent = command.JianTFCheckRecordFormatContent,
                YuanCheckSituationFormatContent = command.YuanCheckSituationFormatContent,
                InfoSerialNumber = command.ProjectInfoSerialNumber,
                PartAxises = partAxises,
                YuanCode = command.YuanName,
                RandomLess2Precision = command.Less2RandomDecimalDigits,
                RandomPrecision = command.RandomDecimalDigits,
                InfoName = command.ProjectInfoName,
                InfoCellContent = command.ProjectInfoCellContent,
                InfoBuZiName = command.GetProjectInfoFbfxBuZiName?.Invoke(),
                InfoJianName = command.GetProjectInfoFbfxName?.Invoke(),
                InfoJianNumber = command.GetProjectInfoFbfxNumber?.Invoke(),
                InfoFbfxPath = command.GetProjectInfoFbfxPath?.Invoke(),
                YuanCellContent = command.YuanCellContent,
                SplitCell = command.SplitCell,
                SameProjectOutputMode = command.SameProjectOutputMode,
                AutoFillTableNumber = command.AutoFillTableNumber
            };
            YuanHandlerBase handler;
            // The comparison is exact, so a name with extra spaces or a different suffix falls
            // through to the default branch and gets the common or Xinjiang layout.
            switch (yuanName) {
                case YUAN_NAME_GUOBIAO:
                    handler = new GuoBiaoYuanHandler(initData);
                    break;
                case YUAN_NAME_FUJIAN:
                    handler = new FuJianYuanHandler(initData);
                    break;
                case YUAN_NAME_FUJIAN2:
                    handler = new FunJian2YuanHandler(initData);
                    break;
                case YUAN_NAME_HUBEI:
                    handler = new HuBeiYuanHandler(initData);
                    break;
                case YUAN_NAME_NEIMENGGU:
                    handler = new NeiMengGuYuanHandler(initData);
                    break;
                case YUAN_NAME_GANSU:
                    handler = new GanSuYuanHandler(initData);
                    break;
                case YUAN_NAME_GUANGXI:
                    handler = new GuangXiYuanHandler(initData);
                    break;
                case YUAN_NAME_SHANXI:
                    handler = new ShanXiYuanHandler(initData);
                    break;
                case YUAN_NAME_NINGBO:
                    // Only this template uses the layout with separate main-control and general
                    // areas; every other case here uses a CommonYuanHandler subclass.
                    handler = new NiBoYuanHandler(initData);
                    break;
                case YUAN_NAME_SHANDONG:
                    handler = new ShanDongYuanHandler(initData);
                    break;
                case YUAN_NAME_GUANGDONG:
                // Both 广东 templates share one handler.
                case YUAN_NAME_GUANGDONG_SHIZHENG:
                    handler = new GuangDongYuanHandler(initData);
                    break;
                case YUAN_NAME_GUOBIAO_SHIZHENG_WUSHUICHANG_2017:
                    handler = new GuoBiaoShiZhengWuShuiChangYuanHandler(initData);
                    break;
                case YUAN_NAME_CHONGQING:
                    handler = new ChongQingYuanHandler(initData);
                    break;
                case YUAN_NAME_HEILONGJIAN_FANGJIAN:
                // Both versions of the 黑龙江房建 template share one handler.
                case YUAN_NAME_HEILONGJIAN_FANGJIAN_2020:
                    handler = new HeiRongJianFangJianYuanHandler(initData);
                    break;
                case YUAN_NAME_HEILONGJIAN_SHIZHENG:
                    handler = new HeiRongJianShiZhengYuanHandler(initData);
                    break;
                default:
                    // Names that match no exact case fall back to a substring check, so any name
                    // containing 新疆 goes to the Xinjiang layout. A null name reaches this check
                    // and throws.
                    if (yuanName.Contains(YUAN_KEY_XINJIANG)) {
                        handler = new XinJiangYuanHandler(initData);
                    } else {
                        handler = new CommonYuanHandler(initData);
                    }
                    break;
            }
            // The handler's constructor does all the reading. BuildYuan only writes and returns
            // the finished template bytes.
            command.ReturnCellContent = handler.BuildYuan();
        }

        /// <summary>
        /// Clears the result areas of a record already loaded in the command's cell, working in
        /// place; the command gets no bytes back and no sheets are added or removed.
        /// </summary>
        public void Handle(ClearYuanCheckSituationCommand command) {
            AxCell cell = command.Cell;
            // Variables are read by index; an index that EnumVar cannot read is skipped rather
            // than ending the loop, so one bad variable does not stop the rest.
            int varCount = cell.GetVarCount();
            for (int i = 0; i < varCount; i++) {
                // Declared inside the loop, so each index starts from an empty name and type 0
                // before EnumVar fills them by reference.
                string name = "";
                int varType = 0;
                if (!cell.EnumVar(i, ref name, ref varType)) {
                    continue;
                }
                // Only rectangular area variables are cleared; other variable kinds are skipped.
                if (varType != VAR_TYPE_RECT) {
                    //必须是矩形
                    continue;
                }
                // Clears areas whose names contain 验收情况记录 or 验收部位, plus the exact Ningbo result
                // area 检查部位及验收情况[].
                if (!name.Contains("验收情况记录") && name != "检查部位及验收情况[]" && !name.Contains("验收部位")) {
                    continue;
                }
                // The bounds start at zero, so an area lookup that sets nothing is caught by the
                // zero check below instead of clearing from the sheet edge.
                int left = 0;
                int top = 0;
                int right = 0;
                int bottom = 0;
                int areaSheet = 0;
                // GetAreaVar fills the four bounds by reference from the area named by the
                // variable.
                cell.GetAreaVar(name, ref left, ref top, ref right, ref bottom, ref areaSheet);
                // A zero coordinate means the area could not be resolved, so it is skipped rather
                // than clearing from the sheet edge.
                if (left == 0 || top == 0 || right == 0 || bottom == 0) {
                    continue;
                }
                int totalSheets = cell.GetTotalSheets();
                // The same rectangle is cleared on every sheet, because copied pages keep the
                // layout of the first page.
                for (int sheet = 0; sheet < totalSheets; sheet++) {
                    // Both bounds are inclusive, so an area with left equal to right and top equal
                    // to bottom clears exactly one cell on each sheet.
                    for (int row = top; row <= bottom; row++) {
                        for (int col = left; col <= right; col++) {
                            cell.SetCellString(col, row, sheet, "");
                            // Also resets any image in each cell, so over-limit marks do not
                            // survive the clearing.
                            cell.SetCellImage(col, row, sheet, -1, 2, 2, 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base of every layout handler. Its constructor does all the reading: it loads the form
        /// into the shared cell, detects whether it is a Jian or a JianTF form, extracts the
        /// projects and the acceptance basis, and keeps them in fields exposed through protected
        /// properties. Derived constructors run afterwards and load the template into the same
        /// cell, so the values taken from the form stay valid while the cell no longer holds the
        /// form.
        /// </summary>
        private abstract class YuanHandlerBase {
            /// <summary>
            /// Written by the common layout into the inspection-lot part cells on every sheet.
            /// </summary>
            string _infoName;
            /// <summary>
            /// Appended as three digits to the table number when AutoFillTableNumber is on.
            /// </summary>
            int _infoSerialNumber;
            string _infoJianName;
            /// <summary>
            /// Source of the table number and of its first two and four characters, which the
            /// common layout writes into their own link cells.
            /// </summary>
            string _infoJianNumber;
            string _infoBuZiName;
            /// <summary>
            /// Path levels in order: entries 0, 1 and 2 feed BuName, ZiName and XiangName, and a
            /// shorter array gives null for the levels it lacks.
            /// </summary>
            string[] _fbfxPath;
            /// <summary>
            /// Filled once in the constructor from the form and never rebuilt; BuildYuan in each
            /// layout reads it to decide what rows to write.
            /// </summary>
            List<ProjectModel> _yuanProjects;
            /// <summary>
            /// The one cell control shared with the command. The form and then the template are
            /// loaded into it in turn, and the final content is read back from it.
            /// </summary>
            AxCell _cell;
            string _yuanCode;
            bool _autoFillRandom;
            int _randomLess2Precision;
            int _randomPrecision;
            /// <summary>
            /// Pipe-separated default result texts; the two default-content properties below choose
            /// fields from it.
            /// </summary>
            string _yuanCheckSituationFormatContent;
            /// <summary>
            /// Text found left of the first 验收依据 or 施工及验收依据 label on the form, or null when neither
            /// label is present.
            /// </summary>
            string _ysyjContent;
            /// <summary>
            /// Template bytes. Derived constructors load them into the cell, the common BuildYuan
            /// loads them again before writing, and the Ningbo layout returns them unchanged when
            /// it has nothing to write.
            /// </summary>
            byte[] _yuanCellContent;
            /// <summary>
            /// When on, the per-point results of one row are spread over the sub-cells of the
            /// merged result cell instead of showing only the first result.
            /// </summary>
            bool _splitCell;
            /// <summary>
            /// At most one of the two form definitions is set, depending on which kind of form the
            /// loaded content is; both stay null for any other form.
            /// </summary>
            Jian _jian;
            JianTF _jianTF;
            /// <summary>
            /// Read for either form kind; supplies per-part check amounts saved with the form,
            /// which take precedence over amounts derived from the axes.
            /// </summary>
            JianData _jianData;
            /// <summary>
            /// This default applies only until the constructor copies the mode from the InitModel.
            /// </summary>
            YuanSameProjectOutputMode _sameAsAboveMethod = YuanSameProjectOutputMode.WriteOriginal;
            /// <summary>
            /// Chooses JianTableNumber over the plain JianNumber in the table-number cells.
            /// </summary>
            bool _autoFillTableNumber;

            /// <summary>
            /// Writes the stored projects into the template held in the cell and returns the
            /// resulting content. It is called once, after the derived constructor has located its
            /// areas and header cells.
            /// </summary>
            public abstract byte[] BuildYuan();

            #region 取检查记录数字方法

            /// <summary>
            /// 取检查记录数字
            /// </summary>
            /// <param name="cell"></param>
            /// <param name="checkRecordPosition"></param>
            /// <param name="checkAmountPosition"></param>
            /// <param name="isFull"></param>
            /// <param name="checkAmount"></param>
            /// <param name="passAmount"></param>
            private void GetProjectCheckAndPassAmountInJian(string checkRecordFormatContent, AxCell cell, CellPosition checkRecordPosition, CellPosition checkAmountPosition, string projectName, out bool isFull, out double? checkAmount, out double? passAmount) {
                // All outputs are reset first, so every early return reports a partial check with
                // no amounts unless set below.
                isFull = false;
                checkAmount = null;
                passAmount = null;

                if (checkRecordPosition == null) {
                    if (checkAmountPosition != null) {
                        // With no record cell configured, the record is taken from the cell just
                        // right of the merged check-amount range.
                        var mergeEndPosition = CellUtils.GetMergeRangeEndPosition(cell, checkAmountPosition.Sheet, checkAmountPosition.Col, checkAmountPosition.Row);
                        checkRecordPosition = CellUtils.GetMergeRangePostion(cell, new CellPosition { Row = mergeEndPosition.Row, Col = mergeEndPosition.Col + 1, Sheet = mergeEndPosition.Sheet });
                    }
                }

                if (checkAmountPosition != null) {
                    // The text is trimmed before the prefix test, so a leading space does not hide
                    // the 全 mark.
                    var checkAmountStr = StringUtils.Trim(CellUtils.GetCellString(cell, checkAmountPosition));
                    // Any check amount text starting with 全 marks a full check, whatever number
                    // follows.
                    if (checkAmountStr.StartsWith("全")) {
                        isFull = true;
                    }
                }

                // Reached when no record cell was configured and none could be derived from the
                // amount cell; isFull may still be true at this point.
                if (checkRecordPosition == null) {
                    return;
                }

                var temp = CellUtils.GetCellString(cell, checkRecordPosition);
                double? f;
                int? c;
                // Only the check and pass counts are taken from this parse, using the configured
                // format to locate the numbers in the record text.
                JianCheckResultUtils.GetNumberFromContent(checkRecordFormatContent, temp, out checkAmount, out passAmount, out f, out c);

                // If the record text gives no check count, the amount cell itself is parsed as a
                // number. It stays null when that fails.
                if (!checkAmount.HasValue) {
                    if (checkAmountPosition != null) {
                        // For example, an amount cell reading " 10 " is trimmed and gives 10 when
                        // the record text itself carried no check count.
                        checkAmount = StringUtils.Trim(CellUtils.GetCellString(cell, checkAmountPosition)).NullableDoubleParse();
                    }
                }
            }

            #endregion

            #region 验收项目方法

            /// <summary>
            /// Returns the distinct part keys in order of first appearance, or null when the
            /// capacity text cannot be parsed.
            /// </summary>
            private List<string> AnayleJianCapacityFilledParts(string capacityText) {
                // The capacity parse gives pairs of part key and amount; only the keys are kept
                // here, and a null key is dropped.
                var capacityTextAndUnit = CommonUtils.AnayleCapacityAmountAndUnit(capacityText);
                if (capacityTextAndUnit != null) {
                    List<string> partKeys = new List<string>();
                    foreach (var item in capacityTextAndUnit) {
                        // The Contains check keeps only the first occurrence, so a part listed
                        // twice in the capacity text counts once and keeps its first position.
                        if (item.Key != null && !partKeys.Contains(item.Key)) {
                            partKeys.Add(item.Key);
                        }
                    }
                    return partKeys;
                }
                return null;
            }

            #endregion

            /// <summary>
            /// Returns the text to the left of the first cell that reads 验收依据 or 施工及验收依据, or null
            /// when neither label is found.
            /// </summary>
            private string GetYsyjContent(AxCell cell) {
                List<CellPosition> cellPositions = CellUtils.GetCellPositions(cell);
                // Cells are scanned in the order the position list gives them, and the first cell
                // whose cleaned text matches a label wins.
                foreach (var position in cellPositions) {
                    // Spaces are cleared before the comparison, so a label typed with spaces
                    // between its characters still matches.
                    var str = CellUtils.GetCellString(cell, position).ClearSpaceAndMore();
                    if (str == "验收依据" || str == "施工及验收依据") {
                        return CellUtils.GetCellString(cell, CellUtils.GetNextPosition(cell, position, CellUtils.NextPositionDirection.Left));
                    }
                }
                return null;
            }

            /// <summary>
            /// Builds one ProjectModel per check item. Only items with a check count get generated
            /// per-point records. Returns an empty list when the form is neither kind of inspection
            /// lot.
            /// </summary>
            private List<ProjectModel> ExtractYuanProject(AxCell cell, string checkRecordFormatContent, Dictionary<string, string[]> inputPartAxises, int randomLess2Precision, int randomPrecision, bool autoFillRandom) {
                List<ProjectModel> projects = new List<ProjectModel>();

                //分项检验批或分项检验批适用
                if (Jian != null || JianTF != null) {
                    //解析轴线和部位
                    List<string> filledParts = null;
                    if (Jian != null) {
                        // The capacity cell's distinct part keys decide which parts this lot
                        // covers; the same list is then used for every project below.
                        filledParts = AnayleJianCapacityFilledParts(CellUtils.GetCellString(cell, Jian.CapacityPosition));
                    } else if (JianTF != null) {
                        filledParts = AnayleJianCapacityFilledParts(CellUtils.GetCellString(cell, JianTF.CapacityPosition));
                    } else {
                        throw new InvalidOperationException();
                    }

                    // With no parts parsed, one empty part stands in so that the project matching
                    // below still works. When real parts exist, the empty one is dropped so that
                    // it does not take up a share.
                    if (filledParts == null || filledParts.Count == 0) {
                        filledParts = new List<string> { string.Empty };
                    } else if (filledParts.Count > 1) {
                        if (filledParts.Contains(string.Empty)) {
                            filledParts.Remove(string.Empty);
                        }
                    }

                    if (Jian != null) {
                        //获取子项目
                        var sortedProjects = Jian.Projects.OrderBy(m => m.CheckAmountPosition?.Sheet ?? m.MinCheckAmountPosition?.Sheet ?? 0, true, m => m.CheckAmountPosition?.Row ?? m.MinCheckAmountPosition?.Row ?? 0, true);
                        foreach (var project in sortedProjects) {
                            // Stays empty unless a multi-band setting matches; then it holds that
                            // deviation cell's text, which the common layout shows after the
                            // project name.
                            var partAxisAnalyzeText = string.Empty;

                            var projectRandomSetting = project.RandomSetting;
                            //读取多个随机数允许偏差值
                            if (project.MultiRandomSettingPosition != null && project.MultiRandomSettings != null && project.MultiRandomSettings.Count > 0) {
                                Random2Setting multiSetting = null;
                                foreach (var m in project.MultiRandomSettings) {
                                    // The configured setting is chosen by its link cell matching
                                    // MultiRandomSettingPosition exactly (sheet, row and column).
                                    // If none matches, the project keeps its single RandomSetting.
                                    if (m.LinkPosition.Sheet == project.MultiRandomSettingPosition.Sheet && m.LinkPosition.Row == project.MultiRandomSettingPosition.Row && m.LinkPosition.Col == project.MultiRandomSettingPosition.Col) {
                                        multiSetting = m;
                                        break;
                                    }
                                }
                                if (multiSetting != null) {
                                    partAxisAnalyzeText = CellUtils.GetCellString(cell, project.MultiRandomSettingPosition);
                                    if (projectRandomSetting == null) {
                                        // A project that has only multi-band settings gets a new
                                        // single setting here, so the chosen band can still be
                                        // applied to it.
                                        projectRandomSetting = new BraroRia.Jians.JianUnity.RandomSetting();
                                    }
                                    // Start and end are the allowed deviation band, whichever of
                                    // the two values is larger. Unless a side is marked as
                                    // limited, the hard limits widen outward by
                                    // (OverweightMultiples - 1) times that bound's magnitude. For
                                    // example, with bounds -5 and 5 and multiples 1.5, the limits
                                    // become -7.5 and 7.5.
                                    var maxStart = Math.Max(multiSetting.AllowMaxValue, multiSetting.AllowMinValue);
                                    var minStart = Math.Min(multiSetting.AllowMaxValue, multiSetting.AllowMinValue);
                                    var max = 0d;
                                    var min = 0d;
                                    if (multiSetting.LimitedMaxValue) {
                                        max = maxStart;
                                    } else {
                                        max = maxStart + Math.Abs(maxStart) * (multiSetting.OverweightMultiples - 1);
                                    }
                                    if (multiSetting.LimitedMinValue) {
                                        min = minStart;
                                    } else {
                                        min = minStart - Math.Abs(minStart) * (multiSetting.OverweightMultiples - 1);
                                    }
                                    projectRandomSetting.StartValue = minStart;
                                    projectRandomSetting.EndValue = maxStart;
                                    projectRandomSetting.MinValue = min;
                                    projectRandomSetting.MaxValue = max;
                                }
                            }

                            //取检查记录计数信息数字：全数检查 检查数量 合格点数
                            GetProjectCheckAndPassAmountInJian(checkRecordFormatContent, cell, project.RecordPosition, project.CheckAmountPosition, project.Name, out bool isFull, out var checkAmount, out var passAmount);

                            //获取相应的设计要求
                            CellPosition designRolePosition = null;
                            // The design requirement comes from the cell right of the total cell,
                            // or else right of the minimum check amount cell; with neither cell it
                            // stays null.
                            if (project.TotalPosition != null) {
                                designRolePosition = CellUtils.GetNextPosition(cell, project.TotalPosition, CellUtils.NextPositionDirection.Right);
                            } else if (project.MinCheckAmountPosition != null) {
                                designRolePosition = CellUtils.GetNextPosition(cell, project.MinCheckAmountPosition, CellUtils.NextPositionDirection.Right);
                            }
                            string designRoleContent = designRolePosition != null ? CellUtils.GetCellString(cell, designRolePosition) : null;

                            //获取检查记录
                            string checkRecordContent = project.RecordPosition != null ? CellUtils.GetCellString(cell, project.RecordPosition) : string.Empty;
                            // Full-check projects, and projects with no check amount or one below
                            // 1, get no per-point records. Later they are written as a single
                            // full-check row or skipped.
                            if (!isFull && checkAmount >= 1) {
                                // Per-point project model; its Records list is filled below with
                                // exactly one entry per part item.
                                ProjectModel projectModel = new ProjectModel {
                                    IsPrimary = project.IsPrimary,
                                    Name = project.Name.Filter(),
                                    Number = project.Number,
                                    CheckRecordContent = checkRecordContent,
                                    DesignRoleContent = designRoleContent,
                                    CheckAmount = checkAmount,
                                    IsFullCheck = isFull,
                                    RandomSetting = projectRandomSetting == null ? null : new ProjectModel.RandomSettingModel {
                                        StartValue = projectRandomSetting.StartValue,
                                        EndValue = projectRandomSetting.EndValue,
                                        MaxValue = projectRandomSetting.MaxValue,
                                        MinValue = projectRandomSetting.MinValue
                                    },
                                    Records = new List<ProjectModel.YuanProjectRecord>(),
                                    MultiRandomAllowOffsetContent = partAxisAnalyzeText
                                };
                                // Floors the count, so 7.6 gives 7; inside this branch the count
                                // is at least 1, so the 0 fallback is not used. For the pass
                                // amount next, check 10 with pass 12 becomes 10, pass -1 becomes
                                // 0, and a missing pass becomes 10.
                                int checkAmountInt = checkAmount != null ? Convert.ToInt32(Math.Floor(checkAmount.Value)) : 0;

                                // Pass amount defaults to the check amount when it is absent, and
                                // is then kept within 0..checkAmountInt by the two NumberUtils
                                // calls.
                                int passAmountInt = Convert.ToInt32(NumberUtils.IfLtBecome(NumberUtils.IfGtBecome(Convert.ToInt32(Math.Floor(passAmount ?? checkAmountInt)), checkAmountInt, checkAmountInt), 0, 0));
                                // Parts with no entered axes are left out of this dictionary, so
                                // they add no count in the axis-derived branch below and their
                                // items receive no axis.
                                Dictionary<string, List<string>> availablePartAxises = new Dictionary<string, List<string>>();
                                foreach (var item in inputPartAxises) {
                                    if (item.Value != null && item.Value.Length > 0) {
                                        var key = item.Key;
                                        // The new list copies the array before shuffling, so the
                                        // order of the command's arrays is not touched by this
                                        // step.
                                        var value = CollectionUtils.Intermingle(new List<string>(item.Value));
                                        availablePartAxises.Add(key, value);
                                    }
                                }

                                // One item per check point, carrying its part. Each of the three
                                // branches below ends with exactly checkAmountInt items.
                                List<JianProjectPartItem> partItems = new List<JianProjectPartItem>();
                                // Filled parts for which this project has a per-part amount
                                // setting with a non-null value; a project with no settings
                                // matches no part.
                                var aboutParts = filledParts.XFindAll(m => {
                                    var amountSetting = project.PartCheckAmountSettings;
                                    if (amountSetting == null) {
                                        return false;
                                    }
                                    return amountSetting.XFindAll(m2 => m2.Value != null)?.XAny(m2 => m2.Key == m) == true;
                                });
                                // Per-part amounts saved in the form data take precedence over
                                // amounts derived from the axis input. Only parts that are both
                                // filled in the capacity text and configured for this project are
                                // kept.
                                var partCheckAmountArray = (JianData?.CheckAmounts)?.XFind(m => m.Position.EqualPosition(project.CheckAmountPosition))?.PartAmount?.XFindAll(m => aboutParts.XAny(m2 => m2 == m.Key));
                                // Each saved amount adds that many items for its part, so A=3 and
                                // B=2 give A, A, A, B, B before padding or cutting.
                                if (partCheckAmountArray?.Count > 0) {
                                    foreach (var item in partCheckAmountArray) {
                                        var part = item.Key;
                                        var amount = item.Value;
                                        for (int i = 0; i < amount; i++) {
                                            partItems.Add(new JianProjectPartItem { Part = part });
                                        }
                                    }
                                    // Pads with part-less items, or cuts, so that there is exactly
                                    // one item per check point.
                                    if (partItems.Count < checkAmountInt) {
                                        var residue = checkAmountInt - partItems.Count;
                                        for (int i = 0; i < residue; i++) {
                                            partItems.Add(new JianProjectPartItem());
                                        }
                                    }
                                    if (partItems.Count > checkAmountInt) {
                                        // Take keeps the first items, so the parts listed last in
                                        // the saved amounts lose points first when the total is
                                        // too large.
                                        partItems = partItems.Take(checkAmountInt);
                                    }
                                } else if (aboutParts?.Count > 0) {
                                    // Without saved amounts, each related part's count starts as
                                    // the number of axes entered for it, and parts with no axes
                                    // are dropped.
                                    var partAmountsSetting = new List<XKeyValuePair<string, int>>();
                                    foreach (var partKey in aboutParts) {
                                        var partAxis = availablePartAxises.GetDictionaryValue(partKey);
                                        if (partAxis?.Count > 0) {
                                            partAmountsSetting.Add(new XKeyValuePair<string, int>(partKey, partAxis.Count));
                                        }
                                    }
                                    if (partAmountsSetting.Sum(m => m.Value) > 0) {
                                        // Trims the per-part counts until they fit the check
                                        // amount. Each pass takes one from the largest part that
                                        // is still above the per-part floor; parts at or below the
                                        // floor are never trimmed. For example, check 10 with A=8,
                                        // B=5, C=1 gives a floor of 10/3=3. A is trimmed to 5,
                                        // then the larger of A and B to 4, for a total of 10. If
                                        // every part reaches the floor first, the loop stops and
                                        // the Take below cuts the excess.
                                        if (partAmountsSetting.Sum(m => m.Value) > checkAmountInt) {
                                            // Integer division, raised to at least 1, so a part is
                                            // never trimmed to zero.
                                            int perPartAmount = NumberUtils.IfLtBecome(checkAmountInt / partAmountsSetting.Count, 1, 1);
                                            while (partAmountsSetting.Sum(m => m.Value) > checkAmountInt) {
                                                var maxAmountItem = partAmountsSetting.OrderByDesc(m => m.Value).XFind(m => m.Value > perPartAmount);
                                                if (maxAmountItem != null) {
                                                    maxAmountItem.Value -= 1;
                                                } else {
                                                    break;
                                                }
                                            }
                                        }
                                        // Items are added part by part in the order of the related
                                        // parts, so the grouping follows the order in the capacity
                                        // text.
                                        foreach (var item in partAmountsSetting) {
                                            for (int i = 0; i < item.Value; i++) {
                                                partItems.Add(new JianProjectPartItem { Part = item.Key });
                                            }
                                        }
                                    }

                                    // Padding covers parts with too few axes; for example, check
                                    // 10 with only 6 axes in all adds 4 part-less items at the
                                    // end.
                                    if (partItems.Count < checkAmountInt) {
                                        var residue = checkAmountInt - partItems.Count;
                                        for (int i = 0; i < residue; i++) {
                                            partItems.Add(new JianProjectPartItem());
                                        }
                                    }
                                    if (partItems.Count > checkAmountInt) {
                                        partItems = partItems.Take(checkAmountInt);
                                    }
                                } else {
                                    // No part relates to this project, so every point is part-less
                                    // and will receive no axis.
                                    for (int i = 0; i < checkAmountInt; i++) {
                                        partItems.Add(new JianProjectPartItem());
                                    }
                                }
                                for (int i = 0; i < partItems.Count; i++) {
                                    partItems[i].OrderIndex = i;
                                }

                                // Runs only when some points must fail; with pass equal to check
                                // the list keeps its order and no item is flagged.
                                if (passAmountInt < checkAmountInt) {
                                    // Shuffles, flags the first (check - pass) items as
                                    // unqualified, then restores the original order. The failing
                                    // points therefore land at random places while the part
                                    // grouping stays intact. For example, 10 checks with 8 passes
                                    // give 2 flagged items at random positions.
                                    partItems = partItems.Intermingle();
                                    // Runs check minus pass times; the pass amount is already
                                    // clamped to 0 through the check amount, so the index stays
                                    // inside the list.
                                    for (int i = 0; i < checkAmountInt - passAmountInt; i++) {
                                        partItems[i].Unqualified = true;
                                    }
                                    partItems = partItems.OrderByAsc(m => m.OrderIndex);
                                }

                                //分配轴线
                                for (int i = 0; i < partItems.Count; i++) {
                                    // Each part's axis list was shuffled when it was built and is
                                    // consumed from the front, so an axis is used at most once per
                                    // project. The dictionary is rebuilt for every project, so
                                    // different projects can reuse the same axes. Items with no
                                    // part, or whose part has run out of axes, keep a null Axis.
                                    var axis = availablePartAxises.GetDictionaryValue(partItems[i].Part);
                                    if (axis?.Count > 0) {
                                        partItems[i].Axis = axis[0];
                                        axis.RemoveAt(0);
                                    }
                                }

                                // Each part item becomes one record in list order, so the project
                                // ends with exactly as many records as its floored check amount.
                                foreach (var item in partItems) {
                                    // A project with a random band gets numbers; a project without
                                    // one gets the configured default texts instead.
                                    if (projectRandomSetting != null) {
                                        //自动填写随机数
                                        if (autoFillRandom) {
                                            // A band of exactly 0..2 uses its own decimal
                                            // precision; every other band uses the general
                                            // precision.
                                            var randomPrecisionArg = projectRandomSetting.StartValue == 0 && projectRandomSetting.EndValue == 2 ? randomLess2Precision : randomPrecision;
                                            // Qualified items draw inside Start..End. Unqualified
                                            // items are passed false and flagged with
                                            // ShowOverProof so an over-limit mark is drawn.
                                            var randomValue = CommonUtils.CreateRandomNumber(!item.Unqualified, randomPrecisionArg, projectRandomSetting.StartValue, projectRandomSetting.EndValue, projectRandomSetting.MinValue, projectRandomSetting.MaxValue);
                                            projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = randomValue.ToString(), ShowOverProof = item.Unqualified });
                                        } else {
                                            // With auto fill off, the records still carry their
                                            // axes but have blank results, so the written sheet
                                            // lists the points without values.
                                            projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = string.Empty, ShowOverProof = false });
                                        }
                                    } else {
                                        //不按单位工程规则自动填写随机数
                                        string result;
                                        if (autoFillRandom) {
                                            // Main-control projects get the main-control default
                                            // for every point, including points flagged
                                            // unqualified.
                                            if (project.IsPrimary) {
                                                result = PrimaryProjectResultDefaultContent;
                                            } else {
                                                if (item.Unqualified) {
                                                    result = CommonProjectResultDefaultUnqualifiedContent;
                                                } else {
                                                    result = CommonProjectResultDefaultContent;
                                                }
                                            }
                                        } else {
                                            result = string.Empty;
                                        }
                                        projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = result, ShowOverProof = false });
                                    }
                                }
                                projects.Add(projectModel);
                            } else {
                                // Reached for full checks and for projects whose count is missing
                                // or below 1, since a null count compares false; no Records list
                                // is set, so the layouts write a full-check row or skip the
                                // project.
                                projects.Add(new ProjectModel {
                                    IsPrimary = project.IsPrimary,
                                    Name = project.Name.Filter(),
                                    Number = project.Number,
                                    CheckRecordContent = checkRecordContent,
                                    DesignRoleContent = designRoleContent,
                                    CheckAmount = checkAmount,
                                    IsFullCheck = isFull,
                                    RandomSetting = projectRandomSetting == null ? null : new ProjectModel.RandomSettingModel {
                                        StartValue = projectRandomSetting.StartValue,
                                        EndValue = projectRandomSetting.EndValue,
                                        MaxValue = projectRandomSetting.MaxValue,
                                        MinValue = projectRandomSetting.MinValue
                                    }
                                });
                            }
                        }
                    } else if (JianTF != null) {
                        // Same ordering rule as for Jian projects, keyed on the amount cell first
                        // and the check amount cell second.
                        var sortedTfProjects = JianTF.Projects.OrderBy(m => m.AmountPosition?.Sheet ?? m.CheckAmountPosition?.Sheet ?? 0, true, m => m.AmountPosition?.Row ?? m.CheckAmountPosition?.Row ?? 0, true);
                        foreach (var tfProject in sortedTfProjects) {
                            // Unlike the Jian branch, no multi-band setting is read for this form
                            // kind, so the project's single setting is used as configured.
                            var tfProjectRandomSetting = tfProject.RandomSetting;

                            //取检查记录计数信息数字：全数检查 检查数量 合格点数
                            GetProjectCheckAndPassAmountInJian(checkRecordFormatContent, cell, tfProject.RecordPosition, tfProject.CheckAmountPosition, tfProject.Name, out bool isFull, out var checkAmount, out var passAmount);

                            int checkAmountInt = 0;
                            if (checkAmount != null) {
                                checkAmountInt = Convert.ToInt32(Math.Floor(checkAmount.Value));
                            }

                            // Read from the unqualified amount cell; text that is empty or not an
                            // integer falls back to the pass amount parsed from the record text.
                            var unqualifiedStr = CellUtils.GetCellString(cell, tfProject.UnqualifiedAmountPosition);
                            int passAmountInt;
                            // In this branch an explicit unqualified count overrides the pass
                            // amount read from the check record text. For example, check 10 with
                            // unqualified 3 gives pass 7.
                            if (!string.IsNullOrEmpty(unqualifiedStr) && int.TryParse(unqualifiedStr, out int unquality)) {
                                passAmountInt = checkAmountInt - unquality;
                            } else {
                                if (passAmount != null) {
                                    passAmountInt = Convert.ToInt32(Math.Floor(passAmount.Value));
                                } else {
                                    passAmountInt = checkAmountInt;
                                }
                            }
                            // A negative check amount is raised to 0, which sends the project to
                            // the branch without per-point records.
                            if (checkAmountInt < 0) {
                                checkAmountInt = 0;
                            }
                            // Pass is capped at the check amount so that the unqualified count is
                            // never negative.
                            if (passAmountInt > checkAmountInt) {
                                passAmountInt = checkAmountInt;
                            }

                            CellPosition designRolePosition = null;
                            // The design requirement here is the cell right of the record cell,
                            // not right of a total or minimum amount cell.
                            if (tfProject.RecordPosition != null) {
                                designRolePosition = CellUtils.GetNextPosition(cell, tfProject.RecordPosition, CellUtils.NextPositionDirection.Right);
                            }
                            string designRoleContent = designRolePosition != null ? CellUtils.GetCellString(cell, designRolePosition) : string.Empty;
                            string checkRecordContent = tfProject.RecordPosition != null ? CellUtils.GetCellString(cell, tfProject.RecordPosition) : string.Empty;
                            // Same rule as the Jian branch: full checks and counts below 1 get no
                            // per-point records.
                            if (!isFull && !(checkAmountInt < 1)) {
                                ProjectModel projectModel = new ProjectModel {
                                    IsPrimary = tfProject.IsPrimary,
                                    Name = tfProject.Name.Filter(),
                                    Number = tfProject.Number,
                                    CheckRecordContent = checkRecordContent,
                                    DesignRoleContent = designRoleContent,
                                    CheckAmount = checkAmountInt,
                                    IsFullCheck = isFull,
                                    RandomSetting = tfProjectRandomSetting == null ? null : new ProjectModel.RandomSettingModel {
                                        StartValue = tfProjectRandomSetting.StartValue,
                                        EndValue = tfProjectRandomSetting.EndValue,
                                        MaxValue = tfProjectRandomSetting.MaxValue,
                                        MinValue = tfProjectRandomSetting.MinValue
                                    },
                                    Records = new List<ProjectModel.YuanProjectRecord>()
                                };
                                Dictionary<string, List<string>> availablePartAxises = new Dictionary<string, List<string>>();
                                foreach (var item in inputPartAxises) {
                                    if (item.Value != null && item.Value.Length > 0) {
                                        var key = item.Key;
                                        var value = CollectionUtils.Intermingle(new List<string>(item.Value));
                                        availablePartAxises.Add(key, value);
                                    }
                                }

                                List<JianProjectPartItem> partItems = new List<JianProjectPartItem>();
                                // Saved per-part amounts are used whole here; they are not
                                // narrowed to the related parts as in the Jian branch.
                                var partCheckAmountArray = (JianData?.CheckAmounts)?.XFind(m => m.Position.EqualPosition(tfProject.CheckAmountPosition))?.PartAmount;
                                // Related parts come from the project's RelationParts list rather
                                // than from per-part amount settings.
                                var aboutParts = filledParts.XFindAll(m => {
                                    var relationParts = tfProject.RelationParts;
                                    if (relationParts == null) {
                                        return false;
                                    }
                                    return relationParts.XAny(m2 => m2 == m);
                                });
                                if (partCheckAmountArray?.Count > 0) {
                                    foreach (var item in partCheckAmountArray) {
                                        var part = item.Key;
                                        var amount = item.Value;
                                        for (int i = 0; i < amount; i++) {
                                            partItems.Add(new JianProjectPartItem { Part = part });
                                        }
                                    }
                                    if (partItems.Count < checkAmountInt) {
                                        var residue = checkAmountInt - partItems.Count;
                                        for (int i = 0; i < residue; i++) {
                                            partItems.Add(new JianProjectPartItem());
                                        }
                                    }
                                    if (partItems.Count > checkAmountInt) {
                                        partItems = partItems.Take(checkAmountInt);
                                    }
                                } else if (aboutParts?.Count > 0) {
                                    var partAmountsSetting = new List<XKeyValuePair<string, int>>();
                                    foreach (var partKey in aboutParts) {
                                        var partAxis = availablePartAxises.GetDictionaryValue(partKey);
                                        if (partAxis?.Count > 0) {
                                            partAmountsSetting.Add(new XKeyValuePair<string, int>(partKey, partAxis.Count));
                                        }
                                    }
                                    if (partAmountsSetting.Sum(m => m.Value) > 0) {
                                        if (partAmountsSetting.Sum(m => m.Value) > checkAmountInt) {
                                            int perPartAmount = NumberUtils.IfLtBecome(checkAmountInt / partAmountsSetting.Count, 1, 1);
                                            while (partAmountsSetting.Sum(m => m.Value) > checkAmountInt) {
                                                var maxAmountItem = partAmountsSetting.OrderByDesc(m => m.Value).XFind(m => m.Value > perPartAmount);
                                                if (maxAmountItem != null) {
                                                    maxAmountItem.Value -= 1;
                                                } else {
                                                    break;
                                                }
                                            }
                                        }
                                        foreach (var item in partAmountsSetting) {
                                            for (int i = 0; i < item.Value; i++) {
                                                partItems.Add(new JianProjectPartItem { Part = item.Key });
                                            }
                                        }
                                    }
                                    if (partItems.Count < checkAmountInt) {
                                        var residue = checkAmountInt - partItems.Count;
                                        for (int i = 0; i < residue; i++) {
                                            partItems.Add(new JianProjectPartItem());
                                        }
                                    }
                                    if (partItems.Count > checkAmountInt) {
                                        partItems = partItems.Take(checkAmountInt);
                                    }
                                } else {
                                    for (int i = 0; i < checkAmountInt; i++) {
                                        partItems.Add(new JianProjectPartItem());
                                    }
                                }
                                for (int i = 0; i < partItems.Count; i++) {
                                    partItems[i].OrderIndex = i;
                                }

                                if (passAmountInt < checkAmountInt) {
                                    partItems = partItems.Intermingle();
                                    for (int i = 0; i < checkAmountInt - passAmountInt; i++) {
                                        partItems[i].Unqualified = true;
                                    }
                                    partItems = partItems.OrderByAsc(m => m.OrderIndex);
                                }

                                //分配轴线
                                for (int i = 0; i < partItems.Count; i++) {
                                    var axis = availablePartAxises.GetDictionaryValue(partItems[i].Part);
                                    if (axis?.Count > 0) {
                                        partItems[i].Axis = axis[0];
                                        axis.RemoveAt(0);
                                    }
                                }

                                foreach (var item in partItems) {
                                    var randomSetting = tfProject.RandomSetting;
                                    if (randomSetting != null) {
                                        //自动填写随机数
                                        if (autoFillRandom) {
                                            var randomPrecisionArg = randomSetting.StartValue == 0 && randomSetting.EndValue == 2 ? randomLess2Precision : randomPrecision;
                                            var randomValue = CommonUtils.CreateRandomNumber(!item.Unqualified, randomPrecisionArg, randomSetting.StartValue, randomSetting.EndValue, randomSetting.MinValue, randomSetting.MaxValue);
                                            projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = randomValue.ToString(), ShowOverProof = item.Unqualified });
                                        } else {
                                            projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = string.Empty, ShowOverProof = false });
                                        }
                                    } else {
                                        //不按单位工程规则自动填写随机数
                                        string result;
                                        if (autoFillRandom) {
                                            if (tfProject.IsPrimary) {
                                                result = PrimaryProjectResultDefaultContent;
                                            } else {
                                                if (item.Unqualified) {
                                                    result = CommonProjectResultDefaultUnqualifiedContent;
                                                } else {
                                                    result = CommonProjectResultDefaultContent;
                                                }
                                            }
                                        } else {
                                            result = string.Empty;
                                        }
                                        projectModel.Records.Add(new ProjectModel.YuanProjectRecord { Part = item.Axis, Result = result, ShowOverProof = false });
                                    }
                                }
                                projects.Add(projectModel);
                            } else {
                                // No Records list is set, so the layouts write a single full-check
                                // row for it or skip it altogether.
                                projects.Add(new ProjectModel {
                                    IsPrimary = tfProject.IsPrimary,
                                    Name = tfProject.Name.Filter(),
                                    Number = tfProject.Number,
                                    CheckRecordContent = checkRecordContent,
                                    DesignRoleContent = designRoleContent,
                                    CheckAmount = checkAmountInt,
                                    IsFullCheck = isFull,
                                    RandomSetting = tfProjectRandomSetting == null ? null : new ProjectModel.RandomSettingModel {
                                        StartValue = tfProjectRandomSetting.StartValue,
                                        EndValue = tfProjectRandomSetting.EndValue,
                                        MaxValue = tfProjectRandomSetting.MaxValue,
                                        MinValue = tfProjectRandomSetting.MinValue
                                    }
                                });
                            }
                        }
                    }
                }
                // Projects are returned in the sorted form order, and every layout writes its rows
                // in this order.
                return projects;
            }

            /// <summary>
            /// Acceptance-basis text read from the form; the Guangdong layout splits it into a name
            /// and a number for its basis column.
            /// </summary>
            protected virtual string YsyjContent {
                get {
                    return _ysyjContent;
                }
            }

            /// <summary>
            /// When off, results stay blank and only names, numbers, parts and full-check rows are
            /// written.
            /// </summary>
            protected virtual bool AutoFillRandom {
                get {
                    return _autoFillRandom;
                }
            }

            protected virtual AxCell Cell {
                get {
                    return _cell;
                }
            }

            protected virtual string YuanCode {
                get {
                    return _yuanCode;
                }
            }

            /// <summary>
            /// Read by the common layout when grouping records into rows and when deciding whether
            /// to write sub-cells.
            /// </summary>
            protected virtual bool SplitCell {
                get {
                    return _splitCell;
                }
            }

            /// <summary>
            /// Inspection-lot name; the header cells append 检验批质量验收记录 to it for the title, and the
            /// category cells show it alone.
            /// </summary>
            protected virtual string JianName {
                get {
                    return _infoJianName;
                }
            }

            protected virtual string JianNumber {
                get {
                    return _infoJianNumber;
                }
            }

            protected virtual string JianTableNumber {
                get {
                    // The serial number is padded to three digits. For example, number 0101 with
                    // serial 7 gives 0101007.
                    return _infoJianNumber + _infoSerialNumber.ToString("D3");
                }
            }

            /// <summary>
            /// First two characters of the lot number, written by the common layout into the cells
            /// found by their link code.
            /// </summary>
            protected virtual string JianNumberPrefix2 {
                get {
                    return _infoJianNumber.Left(2);
                }
            }

            /// <summary>
            /// First four characters of the lot number, written the same way as the two-character
            /// prefix.
            /// </summary>
            protected virtual string JianNumberPrefix4 {
                get {
                    return _infoJianNumber.Left(4);
                }
            }

            protected virtual int InfoSerialNumber {
                get {
                    return _infoSerialNumber;
                }
            }

            protected virtual string InfoName {
                get {
                    return _infoName;
                }
            }

            protected virtual string BuZiName {
                get {
                    return _infoBuZiName;
                }
            }

            /// <summary>
            /// First path level, or null when the path is null or empty.
            /// </summary>
            protected virtual string BuName {
                get {
                    return _fbfxPath?.FirstOrDefault();
                }
            }

            /// <summary>
            /// Second path level, or null when the path has fewer than two levels.
            /// </summary>
            protected virtual string ZiName {
                get {
                    return _fbfxPath?.Length >= 2 ? _fbfxPath[1] : null;
                }
            }

            /// <summary>
            /// Third path level, or null when the path has fewer than three levels.
            /// </summary>
            protected virtual string XiangName {
                get {
                    return _fbfxPath?.Length >= 3 ? _fbfxPath[2] : null;
                }
            }

            /// <summary>
            /// Never null after construction, because the constructor always assigns the list the
            /// extractor returns, which may be empty.
            /// </summary>
            protected virtual List<ProjectModel> YuanProjects {
                get {
                    return _yuanProjects;
                }
            }

            /// <summary>
            /// Chooses what continuation rows show for the number and name: the original text, 同上,
            /// or a merge with the row above.
            /// </summary>
            protected YuanSameProjectOutputMode SameAsAboveMethod {
                get {
                    return _sameAsAboveMethod;
                }
            }

            /// <summary>
            /// Used for main-control results of text-only projects and of full-check rows when auto
            /// fill is on.
            /// </summary>
            protected virtual string PrimaryProjectResultDefaultContent {
                get {
                    if (!string.IsNullOrEmpty(_yuanCheckSituationFormatContent)) {
                        // The format is split on | into fields. When field 0 is "0", fields 1 and
                        // 2 are the main-control and general defaults; otherwise fields 3 and 4
                        // are. At least five fields are needed in that case.
                        string[] defaultContentArr = _yuanCheckSituationFormatContent.Split('|');
                        string defaultContent;
                        if (defaultContentArr[0] == "0") {
                            defaultContent = defaultContentArr[1];
                        } else {
                            defaultContent = defaultContentArr[3];
                        }
                        return defaultContent;
                    } else {
                        return FHYQ;
                    }
                }
            }

            /// <summary>
            /// Same field layout as the main-control default above, using field 2 or field 4.
            /// </summary>
            protected virtual string CommonProjectResultDefaultContent {
                get {
                    if (!string.IsNullOrEmpty(_yuanCheckSituationFormatContent)) {
                        string[] defaultContentArr = _yuanCheckSituationFormatContent.Split('|');
                        string defaultContent;
                        if (defaultContentArr[0] == "0") {
                            defaultContent = defaultContentArr[2];
                        } else {
                            defaultContent = defaultContentArr[4];
                        }
                        return defaultContent;
                    } else {
                        return HG;
                    }
                }
            }

            /// <summary>
            /// Fixed text rather than a field of the format string; a layout may override it.
            /// </summary>
            protected virtual string CommonProjectResultDefaultUnqualifiedContent {
                get {
                    return BHG;
                }
            }

            /// <summary>
            /// Every layout reads the same template bytes through this property.
            /// </summary>
            protected byte[] YuanCellContent {
                get {
                    return _yuanCellContent;
                }
            }

            /// <summary>
            /// Set only when the form is a Jian form; null for every other form.
            /// </summary>
            protected virtual Jian Jian {
                get {
                    return _jian;
                }
            }

            /// <summary>
            /// Set only when the form is a JianTF form and not also a Jian form.
            /// </summary>
            protected virtual JianTF JianTF {
                get {
                    return _jianTF;
                }
            }

            /// <summary>
            /// Set for either form kind; for other forms it stays null, which makes the
            /// saved-amount lookups give nothing.
            /// </summary>
            protected virtual JianData JianData {
                get {
                    return _jianData;
                }
            }

            protected virtual bool AutoFillTableNumber {
                get {
                    return _autoFillTableNumber;
                }
            }

            /// <summary>
            /// The plain values are copied first; the form-dependent state is then read from the
            /// cell in a fixed order.
            /// </summary>
            public YuanHandlerBase(InitModel initData) {
                _yuanCode = initData.YuanCode;
                _cell = initData.Cell;
                _infoName = initData.InfoName;
                _infoSerialNumber = initData.InfoSerialNumber;
                _infoJianName = initData.InfoJianName;
                _infoJianNumber = initData.InfoJianNumber;
                _infoBuZiName = initData.InfoBuZiName;
                _fbfxPath = initData.InfoFbfxPath;

                _splitCell = initData.SplitCell;
                _randomLess2Precision = initData.RandomLess2Precision;
                _randomPrecision = initData.RandomPrecision;
                _autoFillRandom = initData.AutoFillRandom;
                _yuanCellContent = initData.YuanCellContent;
                _yuanCheckSituationFormatContent = initData.YuanCheckSituationFormatContent;
                _sameAsAboveMethod = initData.SameProjectOutputMode;
                _autoFillTableNumber = initData.AutoFillTableNumber;

                // Loads the inspection-lot form into the shared cell first, because the project
                // extraction and the acceptance-basis lookup below both read from that form.
                // Derived handlers then replace the cell content with the record template, so this
                // order must not change.
                var cell = initData.Cell;
                CellUtils.SetContent(cell, initData.InfoCellContent);
                string checkRecordFormatContent;
                // Jian detection is tried first, so a form that both checks would accept is
                // treated as a Jian form.
                if (JianUtils.IsJian(cell)) {
                    _jian = JianUtils.GetJian(cell);
                    _jianData = JianDataUtils.GetJianData(cell);
                    checkRecordFormatContent = initData.CheckRecordFormatContent;
                } else if (JianTFUtils.IsJian(cell)) {
                    _jianTF = JianTFUtils.GetJian(cell);
                    _jianData = JianDataUtils.GetJianData(cell);
                    checkRecordFormatContent = initData.TFCheckRecordFormatContent;
                } else {
                    // Other forms get no format string, and the extractor returns no projects for
                    // them.
                    checkRecordFormatContent = null;
                }
                _yuanProjects = ExtractYuanProject(cell, checkRecordFormatContent, initData.PartAxises, initData.RandomLess2Precision, initData.RandomPrecision, initData.AutoFillRandom);
                _ysyjContent = GetYsyjContent(cell);
            }

            /// <summary>
            /// One check point: its part, its assigned axis and whether it is flagged to fail.
            /// OrderIndex keeps the original order across the shuffle.
            /// </summary>
            private class JianProjectPartItem {
                public int OrderIndex { get; set; }

                /// <summary>
                /// 检查部位
                /// </summary>
                public string Part { get; set; }

                public string Axis { get; set; }

                public string Result { get; set; }

                /// <summary>
                /// Set on check-minus-pass items picked at random; these draw out-of-band values or
                /// the unqualified text.
                /// </summary>
                public bool Unqualified { get; set; }
            }

            /// <summary>
            /// Result of extraction: one per form project, in form order. Only projects with
            /// per-point results have a Records list; full-check and empty projects leave it null.
            /// </summary>
            public class ProjectModel {
                /// <summary>
                /// Main-control projects; the Ningbo layout writes them in their own area, and
                /// their default result text differs from general projects.
                /// </summary>
                public bool IsPrimary { get; set; }

                public string Number { get; set; }

                public string Name { get; set; }

                public string DesignRoleContent { get; set; }

                /// <summary>
                /// Parsed count for Jian projects and floored count for JianTF projects; null when
                /// no count could be read.
                /// </summary>
                public double? CheckAmount { get; set; }

                /// <summary>
                /// True when the amount cell starts with 全; such projects never get a Records list.
                /// </summary>
                public bool IsFullCheck { get; set; }

                public string CheckRecordContent { get; set; }

                /// <summary>
                /// Null for text-only projects. With split cells on, the common layout then writes
                /// one default-text row instead of spreading points.
                /// </summary>
                public RandomSettingModel RandomSetting { get; set; }

                public List<YuanProjectRecord> Records { get; set; }

                /// <summary>
                /// Deviation cell text from a matched multi-band setting; JianTF projects never set
                /// it.
                /// </summary>
                public string MultiRandomAllowOffsetContent { get; set; }

                /// <summary>
                /// Holds a copy of the four band values, taken when the project model is built.
                /// </summary>
                public class RandomSettingModel {
                    public double StartValue { get; set; }

                    public double EndValue { get; set; }

                    public double MinValue { get; set; }

                    public double MaxValue { get; set; }
                }

                /// <summary>
                /// One check point: Part holds the assigned axis, Result the number or text, and
                /// ShowOverProof asks for an over-limit mark.
                /// </summary>
                public class YuanProjectRecord {
                    public string Part { get; set; }

                    public string Result { get; set; }

                    public bool ShowOverProof { get; set; }
                }
            }

            /// <summary>
            /// Carries the command's values to the handler constructors; nothing is checked here.
            /// </summary>
            public class InitModel {
                public string YuanCode { get; set; }

                public AxCell Cell { get; set; }

                public string InfoName { get; set; }

                public int InfoSerialNumber { get; set; }

                public string InfoJianName { get; set; }

                public string InfoJianNumber { get; set; }

                public string InfoBuZiName { get; set; }

                /// <summary>
                /// Path from the top level down; see BuName, ZiName and XiangName.
                /// </summary>
                public string[] InfoFbfxPath { get; set; }

                public byte[] InfoCellContent { get; set; }

                /// <summary>
                /// Part key to entered axis names, already trimmed by Handle.
                /// </summary>
                public Dictionary<string, string[]> PartAxises { get; set; }

                /// <summary>
                /// Format for the record text of Jian forms; the next one is used for JianTF forms.
                /// </summary>
                public string CheckRecordFormatContent { get; set; }

                public string TFCheckRecordFormatContent { get; set; }

                /// <summary>
                /// Pipe-separated default texts; empty means the built-in 符合要求 and 合格.
                /// </summary>
                public string YuanCheckSituationFormatContent { get; set; }

                /// <summary>
                /// Decimal places for bands of exactly 0 to 2; RandomPrecision applies to every
                /// other band.
                /// </summary>
                public int RandomLess2Precision { get; set; }

                public int RandomPrecision { get; set; }

                public bool AutoFillRandom { get; set; }

                public byte[] YuanCellContent { get; set; }

                public bool SplitCell { get; set; }

                public YuanSameProjectOutputMode SameProjectOutputMode { get; set; }

                public bool AutoFillTableNumber {
                    get; set;
                }
            }
        }

        #region 重建验收

        #region 宁波原始记录方法

        /// <summary>
        /// The Ningbo layout has separate main-control rows and general rows, with up to
        /// SplitAmount points per general row.
        /// </summary>
        private class NiBoYuanHandler : YuanHandlerBase {
            /// <summary>
            /// Area variable names in the template; each resolves to a column of cells, one per row
            /// on a page.
            /// </summary>
            private const string AreaPrimaryNumber = "验收规范条文编号1[]";
            private const string AreaPrimaryProject = "验收项目1[]";
            /// <summary>
            /// The clear handler also matches this exact name, so this result area can be blanked.
            /// </summary>
            private const string AreaPrimaryResult = "检查部位及验收情况[]";
            private const string AreaCommonNumber = "验收规范条文编号2[]";
            private const string AreaCommonProject = "验收项目2[]";

            /// <summary>
            /// Cells of each area, indexed by row within a page; the sheet is set on each write.
            /// </summary>
            List<CellPosition> _primaryNumberPositions;
            List<CellPosition> _primaryProjectPositions;
            List<CellPosition> _primaryResultPositions;
            List<CellPosition> _commonNumberPositions;
            List<CellPosition> _commonProjectPositions;
            /// <summary>
            /// Header cells, each found by variable name and by link code.
            /// </summary>
            List<CellPosition> _pageTotalCellPositions;
            List<CellPosition> _pageIndexCellPositions;
            List<CellPosition> _jianNameCellPositions;
            List<CellPosition> _jianNumberCellPositions;
            List<CellPosition> _buZiNameCellPositions;
            List<CellPosition> _xiangNameCellPositions;

            /// <summary>
            /// Rows to write, built in the constructor from the projects; each item fills one
            /// template row.
            /// </summary>
            List<PrimaryWriteItem> _primaryItems;
            List<CommonWriteItem> _commonItems;

            /// <summary>
            /// Records per general row; for example, 23 records make rows of 10, 10 and 3.
            /// </summary>
            private const int SplitAmount = 10;

            /// <summary>
            /// Writes the header cells on every sheet: page number, page total, lot title, lot
            /// number and the two name cells. It runs after paging, so the sheet count includes the
            /// copied pages.
            /// </summary>
            private void WriteInfo(AxCell cell, int pageCount) {
                if (_pageIndexCellPositions?.Count > 0) {
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        // Page numbers are 1-based, matching the 第N页 sheet labels.
                        var value = (i + 1).ToString();
                        foreach (var position in _pageIndexCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_pageTotalCellPositions?.Count > 0) {
                    var value = pageCount.ToString();
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _pageTotalCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNameCellPositions?.Count > 0) {
                    var value = JianName + "检验批质量验收记录";
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNumberCellPositions?.Count > 0) {
                    // The table number when auto fill is on, otherwise the plain lot number.
                    var value = AutoFillTableNumber ? JianTableNumber : JianNumber;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNumberCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_buZiNameCellPositions?.Count > 0) {
                    var value = BuZiName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _buZiNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_xiangNameCellPositions?.Count > 0) {
                    // XiangName is null with fewer than three path levels, and then only 分项 is
                    // written.
                    var value = XiangName + "分项";
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _xiangNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes one main-control row; rowIndex must be below every area's cell count, which
            /// BuildYuan checks first.
            /// </summary>
            private void WritePrimaryItem(AxCell cell, PrimaryWriteItem item, int sheetIndex, int rowIndex) {
                if (_primaryNumberPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _primaryNumberPositions[rowIndex].Col, Row = _primaryNumberPositions[rowIndex].Row };
                    CellUtils.SetCellString(cell, position, item.Number);
                }
                if (_primaryProjectPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _primaryProjectPositions[rowIndex].Col, Row = _primaryProjectPositions[rowIndex].Row };
                    CellUtils.SetCellString(cell, position, item.Name);
                }
                if (_primaryResultPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _primaryResultPositions[rowIndex].Col, Row = _primaryResultPositions[rowIndex].Row };
                    CellUtils.SetCellString(cell, position, item.Result);
                }
            }

            /// <summary>
            /// Writes one general row: the number and name in their areas, then up to SplitAmount
            /// part and result pairs beside the project cell.
            /// </summary>
            private void WriteCommonItem(AxCell cell, CommonWriteItem item, int sheetIndex, int rowIndex) {
                if (_commonNumberPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _commonNumberPositions[rowIndex].Col, Row = _commonNumberPositions[rowIndex].Row };
                    CellUtils.SetCellString(cell, position, item.Number);
                }
                if (_commonProjectPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _commonProjectPositions[rowIndex].Col, Row = _commonProjectPositions[rowIndex].Row };
                    CellUtils.SetCellString(cell, position, item.Name);
                }
                if (_commonProjectPositions?.Count > 0) {
                    var position = new CellPosition { Sheet = sheetIndex, Col = _commonProjectPositions[rowIndex].Col, Row = _commonProjectPositions[rowIndex].Row };
                    // Records beyond SplitAmount would not be written, but the constructor never
                    // puts more than SplitAmount into one item.
                    for (int i = 0; i < Math.Min(SplitAmount, item.Records?.Count ?? 0); i++) {
                        var record = item.Records[i];

                        // Parts go in the cells to the right of the project cell, and results go
                        // one row down in the same columns.
                        var partPosition = CellUtils.GetNextPosition(cell, position, CellUtils.NextPositionDirection.Right, i + 1);
                        var resutPosition = CellUtils.GetNextPosition(cell, position, CellUtils.NextPositionDirection.DownRight, i + 1);

                        CellUtils.SetCellString(cell, partPosition, record.Part);
                        CellUtils.SetCellString(cell, resutPosition, record.Result);
                        // An over-limit point gets an image mark on its result cell; any other
                        // point has an existing mark deleted.
                        if (record.ShowOverProof) {
                            CellUtils.SetCellShangJiaoImage(cell, resutPosition);
                        } else {
                            CellUtils.DeleteImage(cell, resutPosition);
                        }
                    }
                }
            }

            /// <summary>
            /// Turns the projects into write items, then loads the template and finds its areas and
            /// header cells.
            /// </summary>
            public NiBoYuanHandler(InitModel initData) : base(initData) {
                _primaryItems = new List<PrimaryWriteItem>();
                _commonItems = new List<CommonWriteItem>();
                if (YuanProjects != null) {
                    var primaryProjects = YuanProjects.FindAll(m => m.IsPrimary);
                    foreach (var project in primaryProjects) {
                        if (project.Records?.Count > 0) {
                            // Main-control rows show only the first record's result; the other
                            // points are not written.
                            _primaryItems.Add(new PrimaryWriteItem { Number = project.Number, Name = project.Name, Result = project.Records[0].Result });
                        } else if (project.IsFullCheck) {
                            // A full-check main row gets the default text when auto fill is on,
                            // else blank; a project with neither records nor a full check is
                            // dropped.
                            _primaryItems.Add(new PrimaryWriteItem { Number = project.Number, Name = project.Name, Result = AutoFillRandom ? PrimaryProjectResultDefaultContent : String.Empty });
                        }
                    }
                    var commonProjects = YuanProjects.FindAll(m => !m.IsPrimary);
                    foreach (var project in commonProjects) {
                        if (project.Records?.Count > 0) {
                            // General items are cut into chunks of SplitAmount records, one
                            // template row per chunk.
                            for (int i = 0; i < project.Records.Count; i += SplitAmount) {
                                var item = new CommonWriteItem { Name = project.Name, Number = project.Number, Records = new List<CommonWriteItem.RecordModel>() };
                                for (int j = i; j < Math.Min(i + SplitAmount, project.Records.Count); j++) {
                                    var record = project.Records[j];
                                    item.Records.Add(new CommonWriteItem.RecordModel { Part = record.Part, Result = record.Result, ShowOverProof = record.ShowOverProof });
                                }
                                _commonItems.Add(item);
                            }
                        } else if (project.IsFullCheck) {
                            // A full-check general row has one record whose part is 全数.
                            var item = new CommonWriteItem {
                                Name = project.Name,
                                Number = project.Number,
                                Records = new List<CommonWriteItem.RecordModel> {
                                        new CommonWriteItem.RecordModel {
                                            Part = QUANSHU,
                                            Result = AutoFillRandom ? CommonProjectResultDefaultContent : String.Empty
                                        }
                                    }
                            };
                            _commonItems.Add(item);
                        }
                    }
                }

                var cell = Cell;
                // Replaces the form in the cell with the record template; every position below is
                // read from the template.
                CellUtils.SetContent(cell, YuanCellContent);
                // Each area name resolves to an area and then to its list of cells.
                _primaryNumberPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaPrimaryNumber));
                _primaryProjectPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaPrimaryProject));
                _primaryResultPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaPrimaryResult));
                _commonNumberPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaCommonNumber));
                _commonProjectPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaCommonProject));
                // Each header item is found by its link code and its variable name.
                _pageTotalCellPositions = GetLinkPositions(cell, "e140212", "总共页[]");
                _pageIndexCellPositions = GetLinkPositions(cell, "e140213", "第几页[]");
                _jianNameCellPositions = GetLinkPositions(cell, "e140202", "检验批名称[]");
                _jianNumberCellPositions = GetLinkPositions(cell, "e140205", "检验批编号[]");
                _xiangNameCellPositions = GetLinkPositions(cell, "e140210", "分项工程名称[]");
                _buZiNameCellPositions = GetLinkPositions(cell, "e140211", "分部(子分部)工程名称[]");
            }



            /// <summary>
            /// Checks the area sizes, works out the page count, copies sheet 0 for each extra page,
            /// writes the items, then the header cells.
            /// </summary>
            public override byte[] BuildYuan() {
                // With nothing to write, the template is returned unchanged.
                if (_primaryItems.Count == 0 && _commonItems.Count == 0) {
                    return YuanCellContent;
                }

                // Main-control rows per page come from the number area; the project and result
                // areas must match it.
                int primaryRowCount = _primaryNumberPositions.Count;
                // Every main-control area must hold the same number of cells as the number area.
                // Otherwise the row indexes would go past the shorter areas.
                if (primaryRowCount == 0 || _primaryNumberPositions.Count != primaryRowCount || _primaryProjectPositions.Count != primaryRowCount || _primaryResultPositions.Count != primaryRowCount) {
                    throw new BizException("该表页主控项目区域变量设置错误");
                }

                // General rows per page come from the general number area, and the general project
                // area must match it.
                int commonLieCount = _commonNumberPositions.Count;
                if (commonLieCount == 0 || _commonNumberPositions.Count != commonLieCount || _commonProjectPositions.Count != commonLieCount) {
                    throw new BizException("该表页一般项目区域变量设置错误");
                }

                // Main-control items and general items are paged independently. The sheet count is
                // the larger of the two, so the shorter list leaves later pages blank.
                int primaryPageCount = (_primaryItems.Count + primaryRowCount - 1) / primaryRowCount;
                int commonPageCount = (_commonItems.Count + commonLieCount - 1) / commonLieCount;
                // For example, 7 main items with 5 rows give 2 pages and 3 general items with 4
                // rows give 1, so 2 sheets are used.
                int pageCount = Math.Max(primaryPageCount, commonPageCount);

                var cell = Cell;
                // Every page is copied from sheet 0 after it is labelled, so sheet 0 must still be
                // the unwritten template at this point.
                cell.SetSheetLabel(0, "第1页");

                if (pageCount > 1) {
                    for (int i = 1; i < pageCount; i++) {
                        CommonUtils.CopySheet(cell, 0, i);
                        cell.SetSheetLabel(i, $"第{i + 1}页");
                    }
                }

                // Item i goes to sheet i / rows and row i % rows; item 7 with 5 rows lands on
                // sheet 1, row 2.
                for (int i = 0; i < _primaryItems.Count; i++) {
                    var item = _primaryItems[i];
                    var sheet = i / primaryRowCount;
                    var thisPageIndex = i % primaryRowCount;//这页的序号
                    WritePrimaryItem(cell, item, sheet, thisPageIndex);
                }

                for (int i = 0; i < _commonItems.Count; i++) {
                    var item = _commonItems[i];
                    var sheet = i / commonLieCount;
                    var thisPageIndex = i % commonLieCount;//这页的序号
                    WriteCommonItem(cell, item, sheet, thisPageIndex);
                }

                // Runs after every page exists, so each copied sheet gets its own page number and
                // the total.
                WriteInfo(cell, pageCount);
                return CellUtils.GetContent(cell);
            }

            /// <summary>
            /// One main-control row: number, name and a single result text.
            /// </summary>
            private class PrimaryWriteItem {
                public string Number { get; set; }
                public string Name { get; set; }
                public string Result { get; set; }
            }

            /// <summary>
            /// One general row, holding up to SplitAmount records.
            /// </summary>
            private class CommonWriteItem {
                public string Number { get; set; }
                public string Name { get; set; }
                public List<RecordModel> Records { get; set; }

                public class RecordModel {
                    public string Part { get; set; }
                    public string Result { get; set; }
                    public bool ShowOverProof { get; set; }
                }
            }
        }
        #endregion

        #region 国标方法

        /// <summary>
        /// The default layout writes one project row, or one split chunk, per template row, and
        /// pages by the row count of the number or project column.
        /// </summary>
        private class CommonYuanHandler : YuanHandlerBase {
            /// <summary>
            /// Per-row columns of the template: number, project, part and result. Each list has one
            /// entry per page row.
            /// </summary>
            List<CellPosition> _bhCellPositions;
            List<CellPosition> _xmCellPositions;
            List<CellPosition> _bwCellPositions;
            List<CellPosition> _resultCellPositions;

            /// <summary>
            /// Extra per-row columns; here they only take part in the row-count check, and the
            /// Guangdong layout writes them.
            /// </summary>
            List<CellPosition> _ysgdCellPositions;
            List<CellPosition> _ysyjmcCellPositions;
            List<CellPosition> _sgyjgdCellPositions;
            /// <summary>
            /// Header cells, found by variable name and link code, written on every sheet by
            /// WriteInfo.
            /// </summary>
            List<CellPosition> _pageTotalCellPositions;
            List<CellPosition> _pageIndexCellPositions;

            List<CellPosition> _jianNameCellPositions;
            List<CellPosition> _jianCategoryNameCellPositions;
            List<CellPosition> _jianPartCellPositions;
            List<CellPosition> _jianNumberCellPositions;
            List<CellPosition> _jianNumber2CellPositions;
            List<CellPosition> _jianNumber4CellPositions;
            List<CellPosition> _buNameCellPositions;
            List<CellPosition> _ziNameCellPositions;
            List<CellPosition> _xiangNameCellPositions;
            List<CellPosition> _buZiNameCellPositions;
            /// <summary>
            /// 验收情况记录首格拆分后的子格数量
            /// </summary>
            private int _resultCellCanSplitCellAmount;
            /// <summary>
            /// 拆分格子的元素数量,注：拆分的格子数量并不会因为结果数量有变动
            /// </summary>
            /// <param name="cell"></param>
            /// <returns></returns>
            private int? GetResultCellSplitCellAmount(AxCell cell) {
                var resultCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收情况记录[]"));
                if (resultCellPositions?.Count > 0) {
                    var firstCellPosition = resultCellPositions[0];
                    // Unmerging changes the template in the cell. BuildYuan reloads
                    // YuanCellContent before writing, so this probe leaves no trace in the output.
                    var firstCellArea = CellUtils.UnMergeCells(cell, firstCellPosition);
                    var positions = CellUtils.GetCellPositions(cell, firstCellArea);
                    // The count of sub-cells in the unmerged first result cell; for example, 10
                    // when it spans ten single cells.
                    return positions.Count;
                } else {
                    // No result area: the caller turns null into 0, which BuildYuan rejects when
                    // split cells are on.
                    return null;
                }
            }

            /// <summary>
            /// 写验收分项记录行
            /// </summary>
            /// <param name="itemEnvironment"></param>
            /// <param name="writeItem"></param>
            protected virtual void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                AxCell cell = itemEnvironment.Cell;
                // The row within the page and the sheet come from BuildYuan dividing the item
                // index by the page row count.
                int rowIndex = itemEnvironment.CurrentPageRowIndex;//当前列的序号
                int sheetIndex = itemEnvironment.CurrentPageIndex;

                // Derived layouts keep their own lists from the template; these base lists are the
                // ones written here.
                var bhCellPositions = _bhCellPositions;
                var xmCellPositions = _xmCellPositions;
                var bwCellPositions = _bwCellPositions;
                var resultCellPositions = _resultCellPositions;

                //编号
                if (bhCellPositions.Count > 0) {
                    // rowIndex is within range, because BuildYuan checked every existing column
                    // against the page row count.
                    var cellPosition = bhCellPositions[rowIndex];
                    cellPosition.Sheet = sheetIndex;
                    // Row 0 of a page always writes the full number, even for a continuation row,
                    // so that every page can be read on its own.
                    if (rowIndex > 0 && writeItem.SameAsAbove) {
                        string str;
                        // The mode decides what a continuation row shows: the number again, 同上, or
                        // nothing after merging into the cell above.
                        switch (SameAsAboveMethod) {
                            case YuanSameProjectOutputMode.WriteOriginal:
                                str = writeItem.Number;
                                break;
                            case YuanSameProjectOutputMode.WriteTongShang:
                                str = TS;
                                break;
                            // Merging with the row above leaves the text of the first row covering
                            // both rows.
                            case YuanSameProjectOutputMode.MergeCell:
                                MergeUpCell(cell, cellPosition);
                                str = string.Empty;
                                break;
                            default:
                                // Any other mode value stops the build with an exception.
                                throw new ArgumentOutOfRangeException("SameAsAboveMethod");
                        }
                        if (!String.IsNullOrEmpty(str)) {
                            CellUtils.SetCellString(cell, cellPosition, str);
                        }
                    } else {
                        var str = writeItem.Number;
                        if (!String.IsNullOrEmpty(str)) {
                            CellUtils.SetCellString(cell, cellPosition, str);
                        }
                    }
                }

                //验收项目
                if (xmCellPositions.Count > 0) {
                    // Same rule as the number column, applied to the name, which may carry the
                    // deviation text in 【】.
                    var cellPosition = xmCellPositions[rowIndex];
                    cellPosition.Sheet = sheetIndex;
                    if (rowIndex > 0 && writeItem.SameAsAbove) {
                        string str;
                        switch (SameAsAboveMethod) {
                            case YuanSameProjectOutputMode.WriteOriginal:
                                str = writeItem.Name;
                                break;
                            case YuanSameProjectOutputMode.WriteTongShang:
                                str = TS;
                                break;
                            case YuanSameProjectOutputMode.MergeCell:
                                MergeUpCell(cell, cellPosition);
                                str = string.Empty;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("SameAsAboveMethod");
                        }
                        if (!String.IsNullOrEmpty(str)) {
                            CellUtils.SetCellString(cell, cellPosition, str);
                        }
                    } else {
                        var str = writeItem.Name;
                        if (!String.IsNullOrEmpty(str)) {
                            CellUtils.SetCellString(cell, cellPosition, str);
                        }
                    }
                }

                //验收部位
                if (bwCellPositions.Count > 0) {
                    // The part column shows only the first record's axis, even when the row holds
                    // several points.
                    var cellPosition = bwCellPositions[rowIndex];
                    cellPosition.Sheet = sheetIndex;
                    // Every WriteItemModel built in BuildYuan has at least one record, so
                    // FirstOrDefault is never null here.
                    CellUtils.SetCellString(cell, cellPosition, writeItem.Records.FirstOrDefault().Part);
                }

                //记录
                if (resultCellPositions.Count > 0) {
                    var cellPosition = resultCellPositions[rowIndex];
                    cellPosition.Sheet = sheetIndex;
                    // Sub-cells are used only for rows built from per-point records and only when
                    // splitting is on. Each unmerged result cell must have the same number of
                    // parts as the first one measured in the template.
                    if (writeItem.CanSplit && SplitCell) {
                        //拆分子格
                        var area = CellUtils.UnMergeCells(cell, cellPosition);
                        var positions = CellUtils.GetCellPositions(cell, area);
                        if (positions.Count != _resultCellCanSplitCellAmount) {
                            throw new BizException(string.Format("拆分格式子数不一致,检测值：{0} 实际值：{1}", _resultCellCanSplitCellAmount, positions.Count));
                        }

                        // Sub-cells are filled left to right by record index; extra sub-cells on a
                        // short last row stay untouched, so 3 records fill 3 of 10.
                        for (int i = 0; i < positions.Count; i++) {
                            if (writeItem.Records?.Count > i) {
                                var record = writeItem.Records[i];
                                CellUtils.SetCellString(cell, positions[i], record.Result);
                                if (record.ShowOverProof) {
                                    CellUtils.SetCellShangJiaoImage(cell, positions[i]);
                                } else {
                                    CellUtils.DeleteImage(cell, positions[i]);
                                }
                            }
                        }
                        // The top border is removed on continuation rows, so the split rows of one
                        // project read as one block.
                        if (rowIndex > 0 && writeItem.SameAsAbove) {
                            CellUtils.DrawGridLine(cell, area, GridLineBorderType.Up, GridLineType.None);
                        }
                    } else {
                        // Unsplit rows write only the first record's result and its mark.
                        CellUtils.SetCellString(cell, cellPosition, writeItem.Records.FirstOrDefault().Result);
                        if (writeItem.Records.FirstOrDefault().ShowOverProof) {
                            CellUtils.SetCellShangJiaoImage(cell, cellPosition);
                        } else {
                            CellUtils.DeleteImage(cell, cellPosition);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes each header item on every sheet; items whose cells are missing are skipped.
            /// Derived layouts may add to it after calling this.
            /// </summary>
            protected virtual void WriteInfo(WriteInfoEnvironment environment) {
                AxCell cell = environment.Cell;

                if (_pageIndexCellPositions?.Count > 0) {
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        var value = (i + 1).ToString();
                        foreach (var position in _pageIndexCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_pageTotalCellPositions?.Count > 0) {
                    var value = environment.PageCount.ToString();
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _pageTotalCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNameCellPositions?.Count > 0) {
                    var value = JianName + "检验批质量验收记录";
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                // Category cells get the lot name without the title suffix.
                if (_jianCategoryNameCellPositions?.Count > 0) {
                    var value = JianName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianCategoryNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianPartCellPositions?.Count > 0) {
                    // Part cells get the info name.
                    var value = InfoName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianPartCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNumberCellPositions?.Count > 0) {
                    var value = AutoFillTableNumber ? JianTableNumber : JianNumber;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNumberCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNumber2CellPositions?.Count > 0) {
                    // First two characters of the lot number; the next block writes the first
                    // four.
                    var value = JianNumberPrefix2;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNumber2CellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_jianNumber4CellPositions?.Count > 0) {
                    var value = JianNumberPrefix4;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _jianNumber4CellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_buNameCellPositions?.Count > 0) {
                    var value = BuName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _buNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_ziNameCellPositions?.Count > 0) {
                    var value = ZiName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _ziNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_xiangNameCellPositions?.Count > 0) {
                    var value = XiangName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _xiangNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }

                if (_buZiNameCellPositions?.Count > 0) {
                    var value = BuZiName;
                    for (int i = 0; i < cell.GetTotalSheets(); i++) {
                        foreach (var position in _buZiNameCellPositions) {
                            CellUtils.SetCellString(cell, new CellPosition {
                                Col = position.Col,
                                Row = position.Row,
                                Sheet = i
                            }, value);
                        }
                    }
                }
            }

            /// <summary>
            /// Loads the template, finds its areas and header cells, and measures the split count
            /// last, because that probe changes the cell.
            /// </summary>
            public CommonYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
                _xmCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收项目[]"));
                _bwCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收部位[]"));
                _resultCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收情况记录[]"));

                _ysgdCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收规定[]"));
                _ysyjmcCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收依据名称[]"));
                _sgyjgdCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "施工依据规定[]"));

                _pageTotalCellPositions = GetLinkPositions(cell, "e140212", "总共页[]");
                _pageIndexCellPositions = GetLinkPositions(cell, "e140213", "第几页[]");

                _jianNameCellPositions = GetLinkPositions(cell, "e140202", "检验批名称[]");
                _jianCategoryNameCellPositions = GetLinkPositions(cell, "e140203", "检验批目录名称[]");
                _jianPartCellPositions = GetLinkPositions(cell, "e140204", "检验批部位[]");
                _jianNumberCellPositions = GetLinkPositions(cell, "e140205", "检验批编号[]");
                // These two are found by link code only.
                _jianNumber2CellPositions = GetLinkPositions(cell, "e140206", null);

                _jianNumber4CellPositions = GetLinkPositions(cell, "e140207", null);
                _buNameCellPositions = GetLinkPositions(cell, "e140208", "分部工程名称[]");
                _ziNameCellPositions = GetLinkPositions(cell, "e140209", "子分部工程名称[]");
                _xiangNameCellPositions = GetLinkPositions(cell, "e140210", "分项工程名称[]");
                _buZiNameCellPositions = GetLinkPositions(cell, "e140211", "分部(子分部)工程名称[]");

                // 0 when the template has no result area.
                _resultCellCanSplitCellAmount = GetResultCellSplitCellAmount(cell) ?? 0;
            }


            /// <summary>
            /// Groups records into row items, reloads the template, checks the column sizes, copies
            /// sheet 0 for each page, writes item by item, then writes the header cells.
            /// </summary>
            public override byte[] BuildYuan() {
                AxCell cell = Cell;
                // Rows to write, in order; one project may span several rows.
                List<WriteItemModel> editResultRecludeItems = new List<WriteItemModel>();
                // Counts projects that produce rows and becomes ProjectIndex; editItemIndex counts
                // rows and becomes ItemIndex.
                int editProjectIndex = 0;
                int editItemIndex = 0;
                foreach (var project in YuanProjects) {
                    if (project.Records?.Count > 0) {
                        int splitAmount;
                        // With splitting off, every record gets its own row.
                        if (SplitCell) {
                            splitAmount = _resultCellCanSplitCellAmount;
                        } else {
                            //未开启拆分格子
                            splitAmount = 1;
                        }
                        // splitAmount is 0 when split cells are on but the template has no
                        // 验收情况记录[] area. That state is rejected here.
                        if (!(splitAmount > 0)) {
                            throw new InvalidOperationException($"{nameof(splitAmount)} error,{splitAmount}");
                        }
                        // With split cells on, a project that has no random band cannot spread
                        // points across sub-cells. It collapses to one unsplit row that keeps the
                        // first record's part and gets the default text.
                        if (splitAmount > 1 && project.RandomSetting == null) {
                            //拆分格子时不是采用随机数算法的，只写首个结果
                            var resultStr = AutoFillRandom ? project.IsPrimary ? PrimaryProjectResultDefaultContent : CommonProjectResultDefaultContent : string.Empty;
                            var editItem = new WriteItemModel {
                                Project = project,
                                ProjectIndex = editProjectIndex,
                                ItemIndex = editItemIndex++,
                                SameAsAbove = false,
                                CanSplit = false,
                                Records = new List<WriteItemModel.RecordModel> {
                                    new WriteItemModel.RecordModel {
                                        Part=project.Records.FirstOrDefault().Part,
                                        Result = resultStr
                                    }
                                }
                            };
                            editResultRecludeItems.Add(editItem);
                        } else {
                            var randomSetting = project.RandomSetting;
                            // Axes are queued in record order and dequeued one per record, so each
                            // row's parts line up with its results.
                            Queue<string> usedAxises = new Queue<string>(project.Records.Mapping(m => m.Part));

                            // Records are grouped into rows of splitAmount. Only the first row of
                            // a project has SameAsAbove false. For example, 23 records with 10
                            // sub-cells make rows of 10, 10 and 3.
                            for (int j = 0; j < project.Records.Count; j += splitAmount) {
                                // The second chunk, j = 10 with 10 sub-cells, sets SameAsAbove and
                                // becomes a continuation row.
                                var editItem = new WriteItemModel {
                                    Project = project,
                                    ProjectIndex = editProjectIndex,
                                    ItemIndex = editItemIndex++,
                                    SameAsAbove = j > 0,
                                    Records = new List<WriteItemModel.RecordModel>(),
                                    CanSplit = true
                                };

                                for (int k = j; k < Math.Min(j + splitAmount, project.Records.Count); k++) {
                                    var record = project.Records[k];
                                    var axis = usedAxises.Dequeue();

                                    editItem.Records.Add(new WriteItemModel.RecordModel {
                                        Part = axis,
                                        Result = record.Result,
                                        ShowOverProof = record.ShowOverProof
                                    });
                                }
                                editResultRecludeItems.Add(editItem);
                            }
                        }
                        // Only projects that produced rows advance the index, so skipped projects
                        // leave no gap in the numbering.
                        editProjectIndex++;
                    } else if (project.IsFullCheck) {
                        var resultStr = AutoFillRandom ? project.IsPrimary ? PrimaryProjectResultDefaultContent : CommonProjectResultDefaultContent : string.Empty;
                        editResultRecludeItems.Add(new WriteItemModel {
                            Project = project,
                            ProjectIndex = editProjectIndex,
                            ItemIndex = editItemIndex++,
                            Records = new List<WriteItemModel.RecordModel> {
                                new WriteItemModel.RecordModel {
                                    Part = QUANSHU,
                                    Result = resultStr,
                                    ShowOverProof = false
                                }
                            },
                            SameAsAbove = false
                        });
                        editProjectIndex++;
                    }
                }

                // Reloads the template because the constructor's split-cell probe unmerged the
                // first result cell. Writing onto the unreloaded sheet would start from a changed
                // layout.
                CellUtils.SetContent(cell, YuanCellContent);
                // The number column sets rows per page; if the template has none, the project
                // column does.
                int normalRecordRowCount = _bhCellPositions.Count;
                if (normalRecordRowCount == 0) {
                    normalRecordRowCount = _xmCellPositions.Count;
                }
                // Every column area that exists must have the same row count as the reference area
                // (编号, or else 验收项目). Areas with no cells are ignored.
                if (!(normalRecordRowCount > 0 && (_bhCellPositions.Count <= 0 || _bhCellPositions.Count == normalRecordRowCount) && (_xmCellPositions.Count <= 0 || _xmCellPositions.Count == normalRecordRowCount) && (_bwCellPositions.Count <= 0 || _bwCellPositions.Count == normalRecordRowCount) && (_resultCellPositions.Count <= 0 || _resultCellPositions.Count == normalRecordRowCount) && (_ysgdCellPositions.Count <= 0 || _ysgdCellPositions.Count == normalRecordRowCount) && (_ysyjmcCellPositions.Count <= 0 || _ysyjmcCellPositions.Count == normalRecordRowCount) && (_sgyjgdCellPositions.Count <= 0 || _sgyjgdCellPositions.Count == normalRecordRowCount))) {
                    throw new BizException("该表页区域变量设置错误");
                }
                // Ceiling division. For example, 23 rows on a 10-row page give 3 pages. Page 0 is
                // then copied for each extra page before anything is written.
                int pageCount = (editResultRecludeItems.Count + normalRecordRowCount - 1) / normalRecordRowCount;

                // Sheet 0 is labelled before copying, and each copy then gets its own label.
                cell.SetSheetLabel(0, "第1页");

                if (pageCount > 1) {
                    for (int i = 1; i < pageCount; i++) {
                        CommonUtils.CopySheet(cell, 0, i);
                        cell.SetSheetLabel(i, $"第{i + 1}页");
                    }
                }

                // Item i goes to sheet i / rows and row i % rows; item 23 with 10 rows goes to
                // sheet 2, row 3.
                for (int i = 0; i < editResultRecludeItems.Count; i++) {
                    var item = editResultRecludeItems[i];
                    var sheetIndex = i / normalRecordRowCount;
                    var thisPageIndex = i % normalRecordRowCount;//这页的序号
                    WriteItem(new WriteItemEnvironment {
                        Cell = cell,
                        PageCount = pageCount,
                        CurrentPageIndex = sheetIndex,
                        PageRowCount = normalRecordRowCount,
                        CurrentPageRowIndex = thisPageIndex,
                    }, item);
                }

                // Header cells are written after paging so every copy gets them.
                WriteInfo(new WriteInfoEnvironment {
                    Cell = cell,
                    PageCount = pageCount,
                });

                return CellUtils.GetContent(cell);
            }


            /// <summary>
            /// One template row: the project, its order indexes, and up to split-count records.
            /// </summary>
            public class WriteItemModel {
                public ProjectModel Project { get; set; }

                /// <summary>
                /// Zero-based row counter over all rows and pages; the Heilongjiang layout numbers
                /// rows from it.
                /// </summary>
                public int ItemIndex { get; set; }

                /// <summary>
                /// Zero-based project counter; the Shandong layout numbers projects from it.
                /// </summary>
                public int ProjectIndex { get; set; }//分项下标

                /// <summary>
                /// 验收项目编号
                /// </summary>
                public string Number {
                    get {
                        // Read from the project, so every row of one project shares the number.
                        return Project.Number;
                    }
                }

                /// <summary>
                /// 验收项目名称
                /// </summary>
                public string Name {
                    get {
                        // When a multi-band deviation cell was read, its text is shown in 【】 after
                        // the project name.
                        return String.IsNullOrEmpty(Project.MultiRandomAllowOffsetContent) ? Project.Name : (Project.Name + "【" + Project.MultiRandomAllowOffsetContent + "】");
                    }
                }

                public List<RecordModel> Records { get; set; }

                /// <summary>
                /// True for the second and later rows of one project.
                /// </summary>
                public bool SameAsAbove { get; set; }

                /// <summary>
                /// False for full-check rows and collapsed rows, which always write unsplit.
                /// </summary>
                public bool CanSplit { get; set; }

                public class RecordModel {
                    public string Part { get; set; }

                    public string Result { get; set; }

                    public bool ShowOverProof { get; set; }
                }
            }

            /// <summary>
            /// Where a row goes: the sheet, the row within the page and the page size.
            /// </summary>
            public class WriteItemEnvironment {
                public AxCell Cell { get; set; }

                /// <summary>
                /// 页数
                /// </summary>
                public int PageCount { get; set; }

                /// <summary>
                /// 当前页下标
                /// </summary>
                public int CurrentPageIndex { get; set; }

                /// <summary>
                /// 每页列行数
                /// </summary>
                public int PageRowCount { get; set; }

                /// <summary>
                /// 当前分行下标
                /// </summary>
                public int CurrentPageRowIndex { get; set; }
            }

            /// <summary>
            /// Only the page count is passed to the header writer.
            /// </summary>
            public class WriteInfoEnvironment {
                public AxCell Cell { get; set; }

                /// <summary>
                /// 页数
                /// </summary>
                public int PageCount { get; set; }
            }
        }
        #endregion

        #region 福建方法
        /// <summary>
        /// Uses the common layout unchanged.
        /// </summary>
        private class FuJianYuanHandler : CommonYuanHandler {
            public FuJianYuanHandler(InitModel initData) : base(initData) {
            }
        }
        #endregion

        #region 福建市政原始记录(一行多列)方法
        /// <summary>
        /// Uses the common layout unchanged.
        /// </summary>
        private class FunJian2YuanHandler : CommonYuanHandler {
            public FunJian2YuanHandler(InitModel initData) : base(initData) {
            }
        }
        #endregion

        #region 内蒙古原始记录方法
        /// <summary>
        /// Uses the common layout unchanged.
        /// </summary>
        private class NeiMengGuYuanHandler : CommonYuanHandler {
            public NeiMengGuYuanHandler(InitModel initData) : base(initData) {
            }
        }
        #endregion

        #region 新疆原始记录方法
        /// <summary>
        /// Common layout with its own table number format.
        /// </summary>
        private class XinJiangYuanHandler : CommonYuanHandler {
            public XinJiangYuanHandler(InitModel initData) : base(initData) {
            }

            protected override string JianTableNumber {
                get {
                    // Produces a value such as C0101-007 for number 0101 and serial 7.
                    return "C" + JianNumber + "-" + InfoSerialNumber.ToString("D3");
                }
            }
        }
        #endregion

        #region 广西原始记录方法
        /// <summary>
        /// Common layout with a prefixed table number.
        /// </summary>
        private class GuangXiYuanHandler : CommonYuanHandler {
            public GuangXiYuanHandler(InitModel initData) : base(initData) {
            }

            protected override string JianTableNumber {
                get {
                    // Produces a value such as 桂建质0101007.
                    return "桂建质" + base.JianTableNumber;
                }
            }
        }
        #endregion

        #region 国标原始记录方法
        /// <summary>
        /// Uses the common layout unchanged.
        /// </summary>
        private class GuoBiaoYuanHandler : CommonYuanHandler {
            public GuoBiaoYuanHandler(InitModel initData) : base(initData) {
            }
        }
        #endregion

        #region 湖北原始记录方法
        /// <summary>
        /// Uses the common layout unchanged.
        /// </summary>
        private class HuBeiYuanHandler : CommonYuanHandler {
            public HuBeiYuanHandler(InitModel initData) : base(initData) {
            }
        }
        #endregion

        #region 山西原始记录方法

        /// <summary>
        /// Common layout plus a statistics column and blank numbers on continuation rows.
        /// </summary>
        private class ShanXiYuanHandler : CommonYuanHandler {
            /// <summary>
            /// Own lists, read from a fresh template load; they hide the base fields of the same
            /// names.
            /// </summary>
            List<CellPosition> _bhCellPositions;
            List<CellPosition> _resultCellPositions;
            /// <summary>
            /// 统计栏位置的列值
            /// </summary>
            private int? _statPositionCol;

            /// <summary>
            /// Loads the template again, because the base constructor's split probe left the first
            /// result cell unmerged.
            /// </summary>
            public ShanXiYuanHandler(InitModel initData) : base(initData) {
                var cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);

                _resultCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "验收情况记录[]"));
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
                if (_resultCellPositions?.Count > 0) {
                    // The statistics column is taken as the column just left of the first result
                    // cell, and is applied to every row at that column.
                    var statPosition = CellUtils.GetNextPosition(cell, _resultCellPositions[0], CellUtils.NextPositionDirection.Left);
                    // With no cell to the left, the column stays unset and no statistics are
                    // written.
                    if (statPosition != null) {
                        _statPositionCol = statPosition.Col;
                    }
                }
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                //如果行数不一致，则不成功
                if (_resultCellPositions.Count != itemEnvironment.PageRowCount) {
                    throw new BizException("记录列行数不一致");
                }

                // The base writes first; this layer then blanks and merges on top.
                base.WriteItem(itemEnvironment, writeItem);
                AxCell cell = itemEnvironment.Cell;
                var bhCellPositions = _bhCellPositions;
                //编号
                if (bhCellPositions.Count > 0) {
                    // A copy of the position is built here, so the base list's entries are not
                    // changed by this write.
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    // Continuation rows below the top of a page get a blank number, whatever the
                    // same-project mode wrote.
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        CellUtils.SetCellString(cell, cellPosition, string.Empty);
                    }
                }

                //统计列
                if (_statPositionCol.HasValue) {
                    // The row comes from the result cell and the column from the stored statistics
                    // column.
                    var statPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _statPositionCol.Value, Row = _resultCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    // Every written row gets 合格 in the statistics column. Continuation rows are
                    // then merged into the row above.
                    CellUtils.SetCellString(cell, statPosition, HG);
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        MergeUpCell(cell, statPosition);
                    }
                }
            }
        }
        #endregion

        #region 山东原始记录方法

        /// <summary>
        /// Common layout whose number column shows a running project number.
        /// </summary>
        private class ShanDongYuanHandler : CommonYuanHandler {
            List<CellPosition> _bhCellPositions;

            public ShanDongYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_bhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    string str;
                    // Numbering follows the project, not the row. Continuation rows are blanked
                    // even at the top of a page, overwriting what the base wrote.
                    if (writeItem.SameAsAbove) {
                        str = "";
                    } else {
                        // For example, the third project with records or a full check shows 3.
                        str = (writeItem.ProjectIndex + 1).ToString();
                    }
                    CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, str);
                }
            }
        }
        #endregion

        #region 广东原始记录方法
        /// <summary>
        /// Common layout plus three basis columns and a combined path in the sub-division cell.
        /// </summary>
        private class GuangDongYuanHandler : CommonYuanHandler {
            private const string GUANGDONG_AREA_YSYJMC = "验收依据名称[]";
            private const string GUANGDONG_AREA_YSGD = "验收规定[]";
            private const string GUANGDONG_AREA_SGYJGD = "施工依据规定[]";
            List<CellPosition> _ysyjmcCellPositions;
            List<CellPosition> _ysgdCellPositions;
            List<CellPosition> _sgyjgdCellPositions;
            /// <summary>
            /// A single cell rather than a list; WriteInfo overwrites it on each page.
            /// </summary>
            CellPosition _buZiNameCellPosition;

            /// <summary>
            /// Name and number parsed from the form's basis text; both stay null when that text is
            /// missing.
            /// </summary>
            private string _ysyjName;
            private string _ysyjNumber;
            public GuangDongYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _ysyjmcCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, GUANGDONG_AREA_YSYJMC));
                _ysgdCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, GUANGDONG_AREA_YSGD));
                _sgyjgdCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, GUANGDONG_AREA_SGYJGD));

                _buZiNameCellPosition = CellUtils.GetCellPositionByCellVar(cell, "分部(子分部)工程名称[]");

                var ysyjContent = YsyjContent;
                if (!String.IsNullOrEmpty(ysyjContent)) {
                    // The basis text is split after the closing 》, so the name keeps its brackets
                    // and the rest becomes the number. Without 》, the whole text is the name.
                    var index = ysyjContent.IndexOf("》");
                    if (index >= 0) {
                        _ysyjName = ysyjContent.Substring(0, index + 1);
                        _ysyjNumber = ysyjContent.Substring(index + 1);
                    } else {
                        _ysyjName = ysyjContent;
                        _ysyjNumber = String.Empty;
                    }
                }
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                // Each of these optional columns, when present, must match the page row count
                // before anything is written.
                if (_ysyjmcCellPositions.Count > 0 && _ysyjmcCellPositions.Count != itemEnvironment.PageRowCount) {
                    throw new BizException("验收依据名称列行数不一致");
                }
                if (_ysgdCellPositions.Count > 0 && _ysgdCellPositions.Count != itemEnvironment.PageRowCount) {
                    throw new BizException("验收规定列行数不一致");
                }
                if (_sgyjgdCellPositions.Count > 0 && _sgyjgdCellPositions.Count != itemEnvironment.PageRowCount) {
                    throw new BizException("施工依据规定列行数不一致");
                }
                base.WriteItem(itemEnvironment, writeItem);

                AxCell cell = itemEnvironment.Cell;

                if (_ysyjmcCellPositions.Count > 0) {
                    CellPosition position = _ysyjmcCellPositions[itemEnvironment.CurrentPageRowIndex];
                    position.Sheet = itemEnvironment.CurrentPageIndex;
                    // For example, name 《X》, number GB1 and item 5.1 give 《X》/GB1/5.1; null parts
                    // show as empty.
                    var content = _ysyjName + "/" + _ysyjNumber + "/" + writeItem.Number;
                    CellUtils.SetCellString(cell, position, content);
                    // Continuation rows merge into the cell above, so one project shows the basis
                    // once.
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        MergeUpCell(cell, position);
                    }
                }

                // The design requirement is shown only for projects with a random band; text-only
                // projects leave it blank.
                var designRoleContent = writeItem.Project.RandomSetting != null ? writeItem.Project.DesignRoleContent : string.Empty;
                if (_ysgdCellPositions.Count > 0) {
                    CellPosition position = _ysgdCellPositions[itemEnvironment.CurrentPageRowIndex];
                    position.Sheet = itemEnvironment.CurrentPageIndex;
                    CellUtils.SetCellString(cell, position, designRoleContent);
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        MergeUpCell(cell, position);
                    }
                }

                if (_sgyjgdCellPositions.Count > 0) {
                    CellPosition position = _sgyjgdCellPositions[itemEnvironment.CurrentPageRowIndex];
                    position.Sheet = itemEnvironment.CurrentPageIndex;
                    CellUtils.SetCellString(cell, position, designRoleContent);
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        MergeUpCell(cell, position);
                    }
                }
            }

            protected override void WriteInfo(WriteInfoEnvironment environment) {
                base.WriteInfo(environment);
                if (_buZiNameCellPosition != null) {
                    // Overwrites the base value in this one cell with the three path levels joined
                    // by /. Missing levels show as empty segments.
                    var buZiNameValue = BuName + "/" + ZiName + "/" + XiangName;
                    // Loops over PageCount rather than the sheet count, so the cell is written
                    // once on each page that BuildYuan made.
                    for (int i = 0; i < environment.PageCount; i++) {
                        CellUtils.SetCellString(environment.Cell, new CellPosition { Sheet = i, Col = _buZiNameCellPosition.Col, Row = _buZiNameCellPosition.Row }, buZiNameValue);
                    }
                }
            }
        }
        #endregion

        #region 甘肃方法
        /// <summary>
        /// Common layout with blank numbers on continuation rows below the top of a page.
        /// </summary>
        private class GanSuYuanHandler : CommonYuanHandler {
            List<CellPosition> _bhCellPositions;

            public GanSuYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_bhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, string.Empty);
                    }
                }
            }
        }
        #endregion

        #region 市政国标城市污水厂2017原始记录

        /// <summary>
        /// Common layout with blank numbers on continuation rows below the top of a page.
        /// </summary>
        private class GuoBiaoShiZhengWuShuiChangYuanHandler : CommonYuanHandler {
            List<CellPosition> _bhCellPositions;

            public GuoBiaoShiZhengWuShuiChangYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_bhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, string.Empty);
                    }
                }
            }
        }

        #endregion

        #region 重庆原始记录方法

        /// <summary>
        /// Common layout with blank continuation numbers and shifted sub-division and item names.
        /// </summary>
        private class ChongQingYuanHandler : CommonYuanHandler {
            List<CellPosition> _bhCellPositions;
            string _ziName;
            string _xiangName;

            public ChongQingYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));

                var buZiNameStr = BuZiName;
                //分部(子分部)工程名称格式：钢筋混凝土工程(深基坑土方工程)
                if (String.IsNullOrEmpty(buZiNameStr) || (buZiNameStr.IndexOf("(") < 0 && buZiNameStr.IndexOf("（") < 0)) {
                    _ziName = string.Empty;
                    _xiangName = base.ZiName;
                } else {
                    // With a bracket, levels two and three are used as they are.
                    _ziName = base.ZiName;
                    _xiangName = base.XiangName;
                }
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_bhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, string.Empty);
                    }
                }
            }

            /// <summary>
            /// These overrides feed the common WriteInfo, so its sub-division and item cells get
            /// the shifted names.
            /// </summary>
            protected override string ZiName {
                get {
                    return _ziName;
                }
            }

            protected override string XiangName {
                get {
                    return _xiangName;
                }
            }
        }
        #endregion

        #region 黑龙江房建原始记录方法

        /// <summary>
        /// Common layout with an H-prefixed table number and a running row-number column.
        /// </summary>
        private class HeiRongJianFangJianYuanHandler : CommonYuanHandler {
            /// <summary>
            /// Area for the row-number column.
            /// </summary>
            const string AreaXuHao = "序号[]";
            List<CellPosition> _xhCellPositions;

            public HeiRongJianFangJianYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _xhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, AreaXuHao));
            }

            protected override string JianTableNumber {
                get {
                    // Produces a value such as H0101007.
                    return "H" + base.JianTableNumber;
                }
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_xhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _xhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _xhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    // Numbers every written row in order across all pages, continuation rows
                    // included.
                    CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, (writeItem.ItemIndex + 1).ToString());
                }
            }
        }
        #endregion

        #region 黑龙江市政原始记录方法
        /// <summary>
        /// Common layout with blank numbers on continuation rows below the top of a page.
        /// </summary>
        private class HeiRongJianShiZhengYuanHandler : CommonYuanHandler {
            List<CellPosition> _bhCellPositions;

            public HeiRongJianShiZhengYuanHandler(InitModel initData) : base(initData) {
                AxCell cell = Cell;
                CellUtils.SetContent(cell, YuanCellContent);
                _bhCellPositions = CellUtils.GetCellPositions(cell, CellUtils.GetAreaVarArea(cell, "编号[]"));
            }

            protected override void WriteItem(WriteItemEnvironment itemEnvironment, WriteItemModel writeItem) {
                base.WriteItem(itemEnvironment, writeItem);
                if (_bhCellPositions.Count > 0) {
                    var cellPosition = new CellPosition { Sheet = itemEnvironment.CurrentPageIndex, Col = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Col, Row = _bhCellPositions[itemEnvironment.CurrentPageRowIndex].Row };
                    if (itemEnvironment.CurrentPageRowIndex > 0 && writeItem.SameAsAbove) {
                        CellUtils.SetCellString(itemEnvironment.Cell, cellPosition, string.Empty);
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
