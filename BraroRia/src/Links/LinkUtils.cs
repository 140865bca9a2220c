/*
 * Manages link data kept inside an AxCell as string variables, one per linked cell, named
 * "col,row,sheet" and holding a JSON CellLinkModel. Reading enumerates the cell's variables, keeps
 * LinkCode ones whose name parses as three integers, and loads each JSON into a LinkModel; writing
 * puts the note into SNote or SpecialSNote and saves it under the same naming rule. Sheet moves
 * and copies rewrite these variables because the sheet index is part of the name, and some also
 * adjust numbers inside formulas. CheckSignStatus scans the same variables for sign cells that
 * still need attention.
 */
using AxCELL50LibU;
using Newtonsoft.Json;
using BraroRia.Formulas;
using BraroRia.Utils;
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Exceptions;
using NY.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace BraroRia.Links {
    public class LinkUtils {
        /// <summary>
        /// Order is col, row, sheet, e.g. col 2, row 5, sheet 0 gives "2,5,0"; GetCellLinkVarInfo,
        /// GetLinkPositionFromVarName and CheckSignStatus parse names back in this order.
        /// </summary>
        private static string GetCellLinkName(int col, int row, int sheet) {
            return string.Format("{0},{1},{2}", col, row, sheet);
        }
        private static string GetCellLinkName(CellPosition postion) {
            return string.Format("{0},{1},{2}", postion.Col, postion.Row, postion.Sheet);
        }

        /// <summary>
        /// Gives null when the index cannot be enumerated, the variable is not a LinkCode, or its
        /// name is not exactly three integers.
        /// </summary>
        private static LinkVarInfo GetCellLinkVarInfo(AxCell cell, int varIndex) {
            string name = null;
            int type = 0;

            if (cell.EnumVar(varIndex, ref name, ref type)) {
                var varType = type.Parse<VarType>();
                if (varType == VarType.LinkCode) {
                    string[] names = name.Split(',');
                    if (names != null && names.Length == 3) {
                        int col, row, sheet;
                        if (int.TryParse(names[0], out col) && int.TryParse(names[1], out row) && int.TryParse(names[2], out sheet)) {
                            return new LinkVarInfo() {
                                Type = varType,
                                Col = col,
                                Row = row,
                                Sheet = sheet
                            };
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 获取Cell中的联动模型
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private static List<LinkVarInfo> GetCellLinkVarInfos(AxCell cell) {
            // Indices run from 0 to GetVarCount()-1, so the result follows the cell's own variable
            // order, which decides what "first" means in GetFirstContentByLinkCode.
            List<LinkVarInfo> list = new List<LinkVarInfo>();
            int varCount = cell.GetVarCount();
            for (int i = 0; i < varCount; i++) {
                var v = GetCellLinkVarInfo(cell, i);
                if (v != null) {
                    list.Add(v);
                }
            }
            return list;
        }

        //添加特殊联动一行一天排钉偷鸡先加
        private static List<string> AddSpecialLinkChange(List<string> varValue) {
            // Each entry must contain a '{' and look like "Type{p0;p1;...}": text before the first
            // '{' is the type, and text between it and the next '}' is split on ';'.
            for (int j = 0; j < varValue.Count; j++) {
                string str1 = varValue[j].Split('{')[0];
                string[] strSp = varValue[j].Split('{')[1].Split('}')[0].Split(';');
                for (int a = 0; a < strSp.Length; a++) {
                    // A part with an integer before its first '&' becomes that integer plus one,
                    // then '&', then the text after the first '&'; "2&A" becomes "3&A".
                    if (strSp[a].IndexOf('&') >= 0) {
                        int x = 0;
                        if (int.TryParse(strSp[a].Split('&')[0], out x)) {
                            x++;
                            strSp[a] = x + "&" + strSp[a].Split('&')[1];
                        }

                    }
                }
                // For the two PingDing types the fifth part, at index 4, is also raised by one
                // when it is an integer, so these entries need at least five parts:
                // "SinglePingDing{2&A;a;b;c;3}" becomes "SinglePingDing{3&A;a;b;c;4}".
                if (str1 == "SinglePingDing" || str1 == "MultiplePingDing") {
                    int num = 0;
                    if (int.TryParse(strSp[4], out num)) {
                        num++;
                        strSp[4] = num.ToString();
                    }
                }
                // Rebuilds the entry as type, '{', the parts joined by ';', and '}'; text after
                // the closing '}' is not kept. The list is changed in place and also returned.
                varValue[j] = varValue[j].Split('{')[0] + "{";
                foreach (string str in strSp) {
                    varValue[j] += str + ";";
                }
                varValue[j] = varValue[j].TrimEnd(';');
                varValue[j] += "}";
            }
            return varValue;
        }

        //添加特殊联动一行一天排钉偷鸡先删
        private static List<string> DeleteSpecialLinkChange(List<string> varValue) {
            // Mirror of AddSpecialLinkChange that lowers the same parts by one, so
            // "SinglePingDing{3&A;a;b;c;4}" returns to "SinglePingDing{2&A;a;b;c;3}"; it runs when
            // links shift one sheet forward.
            for (int j = 0; j < varValue.Count; j++) {
                string str1 = varValue[j].Split('{')[0];
                string[] strSp = varValue[j].Split('{')[1].Split('}')[0].Split(';');
                for (int a = 0; a < strSp.Length; a++) {
                    if (strSp[a].IndexOf('&') >= 0) {
                        int x = 0;
                        if (int.TryParse(strSp[a].Split('&')[0], out x)) {
                            x--;
                            strSp[a] = x + "&" + strSp[a].Split('&')[1];
                        }

                    }
                }
                if (str1 == "SinglePingDing" || str1 == "MultiplePingDing") {
                    int num = 0;
                    if (int.TryParse(strSp[4], out num)) {
                        num--;
                        strSp[4] = num.ToString();
                    }
                }
                varValue[j] = varValue[j].Split('{')[0] + "{";
                foreach (string str in strSp) {
                    varValue[j] += str + ";";
                }
                varValue[j] = varValue[j].TrimEnd(';');
                varValue[j] += "}";
            }
            return varValue;
        }

        #region Link Code Define
        /// <summary>
        /// Any code starting with 'h', in either case, counts as a sign; CheckSignStatus tests this
        /// before the narrower IsBankSign.
        /// </summary>
        private static bool IsSign(string code) {
            return code.StartsWith("h", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        /// <summary>
        /// 从变量名解析联动位置
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public static CellPosition GetLinkPositionFromVarName(string varName) {
            // Empty parts are dropped before counting, so "1,,2,3" still parses as col 1, row 2,
            // sheet 3; anything other than three integer parts gives null.
            if (string.IsNullOrEmpty(varName)) {
                return null;
            }
            string[] names = varName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (names == null || names.Length != 3) {
                return null;
            }
            int col, row, sheet;
            if (int.TryParse(names[0], out col)
                && int.TryParse(names[1], out row)
                && int.TryParse(names[2], out sheet)) {
                return new CellPosition() {
                    Col = col,
                    Row = row,
                    Sheet = sheet
                };
            }
            return null;
        }

        /// <summary>
        /// 解析CellLink
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public static LinkModel GetCellLinkModel(AxCell cell, int col, int row, int sheet) {
            // The note is chosen by IfNullOrEmptyThenBecome with SNote first and SpecialSNote as
            // the alternative; only note, formulas and Name reach the LinkModel.
            var model = CellLinkModel.Get(cell, new CellPosition() {
                Sheet = sheet,
                Row = row,
                Col = col
            });
            if (model == null) {
                return null;
            }
            var note = model.SNote.IfNullOrEmptyThenBecome(model.SpecialSNote);
            return new LinkModel(col, row, sheet, note, model.Formula) { Name = model.Name };
        }
        public static LinkModel GetCellLinkModel(AxCell cell, CellPosition position) {
            return GetCellLinkModel(cell, position.Col, position.Row, position.Sheet);
        }
        public static List<LinkModel> GetCellLinkModels(AxCell cell) {
            // Positions whose JSON is missing or unreadable are skipped, so the result can be
            // shorter than the list of link variables.
            var vars = GetCellLinkVarInfos(cell);
            if (!vars.HasLength()) {
                return new List<LinkModel>();
            }
            List<LinkModel> list = new List<LinkModel>();
            foreach (var v in vars) {
                var m = GetCellLinkModel(cell, v.Col, v.Row, v.Sheet);
                if (m != null) {
                    list.Add(m);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取第一个满足条件的编码对于的Cell内容
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetFirstContentByLinkCode(AxCell cell, string code) {
            // Matches the note by exact, case-sensitive equality and returns the text of the first
            // match in variable order, or null when no link has this code.
            var vars = GetCellLinkModels(cell);
            foreach (var v in vars) {
                if (v.Note == code) {
                    return CellUtils.GetCellString(cell, v.Position);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取联动编码对应的所有位置
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="linkCode"></param>
        /// <returns></returns>
        public static List<CellPosition> GetLinkPositions(AxCell cell, string linkCode) {
            var vars = GetCellLinkModels(cell);
            List<CellPosition> positions = new List<CellPosition>();
            foreach (var v in vars) {
                if (v.Note == linkCode) {
                    positions.Add(v.Position);
                }
            }
            return positions;
        }
        public static void ClearSheetLink(AxCell cell, int sheet) {
            // The link list is read once before any deletion, so removing variables inside the
            // loop does not disturb the iteration.
            var vars = GetCellLinkModels(cell);
            foreach (var v in vars) {
                if (v.Sheet == sheet) {
                    DeleteCellLinkModel(cell, v.GetPosition());
                }
            }
        }
        public static void SetLinkModel(AxCell cell, CellPosition position, string linkNote, List<string> formulas) {
            // Notes starting with 'e' in either case go to SpecialSNote; all others, null
            // included, go to SNote. The model written here carries no No, RandomNum or Name.
            string snote = string.Empty;
            string specialsnote = string.Empty;
            if (linkNote?.StartsWith("e", StringComparison.OrdinalIgnoreCase)??false) {
                specialsnote = linkNote;
            } else {
                snote = linkNote;
            }
            CellLinkModel.Save(new CellLinkModel() {
                Formula = formulas,
                SNote = snote,
                SpecialSNote = specialsnote
            }, cell, position);
        }
        public static void SetLinkModel(AxCell cell, CellPosition position, LinkModel linkModel) {
            // Same note split as the formula-list overload, but Name is carried over; No and
            // RandomNum are still not written.
            string snote = string.Empty;
            string specialsnote = string.Empty;
            if (linkModel.Note?.StartsWith("e", StringComparison.OrdinalIgnoreCase) ?? false) {
                specialsnote = linkModel.Note;
            } else {
                snote = linkModel.Note;
            }
            CellLinkModel.Save(new CellLinkModel() {
                Formula = linkModel.Formula,
                SNote = snote,
                SpecialSNote = specialsnote,
                Name = linkModel.Name
            }, cell, position);
        }
        public static void DeleteCellLinkModel(AxCell cell, CellPosition position) {
            // Finds the variable's index by its "col,row,sheet" name and deletes that index.
            cell.DeleteVar(cell.GetIndex(GetCellLinkName(position)));
        }
        /// <summary>
        /// 移动联动代码
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="startSheetIndex"></param>
        /// <param name="endSheetIndex"></param>
        public static void MoveSheetLinkVarForward(AxCell cell, int startSheetIndex, int endSheetIndex) {
            // Sheets go in ascending order and the link list is re-read for each one, so a link
            // moved from sheet s to s-1 is never met again, because s-1 was already handled. Each
            // link is written one sheet lower at the same col and row before its old variable is
            // deleted.
            for (int sheet = startSheetIndex; sheet <= endSheetIndex; sheet++) {
                var links = GetCellLinkModels(cell);
                foreach (var link in links) {
                    if (link.Sheet != sheet) {
                        continue;
                    }
                    if (link.Formula != null) {
                        // The '&' prefixes and PingDing fifth part are lowered by one to match the
                        // one-sheet move.
                        link.Formula = DeleteSpecialLinkChange(link.Formula);
                    }
                    SetLinkModel(cell, new CellPosition() {
                        Col = link.Col,
                        Row = link.Row,
                        Sheet = link.Sheet - 1
                    }, link);
                    DeleteCellLinkModel(cell, link.GetPosition());
                }
            }
        }
        /// <summary>
        /// 移动联动代码
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="startSheetIndex"></param>
        /// <param name="endSheetIndex"></param>
        /// <param name="moveSheet">移动的页</param>
        public static void MoveSheetVarBack(AxCell cell, int startSheetIndex, int endSheetIndex, int moveSheet = 1) {
            // moveSheet must be positive; otherwise the exception is thrown before anything
            // changes.
            if (moveSheet <= 0) {
                throw new ArgumentOutOfRangeException("moveSheet");
            }
            // Sheets go from the last down so a moved link lands on a sheet already handled and is
            // not moved twice: for moveSheet 1 over sheets 0..2, sheet 2 goes to 3, then 1 to 2,
            // then 0 to 1.
            for (int sheet = endSheetIndex; sheet >= startSheetIndex; sheet--) {
                var links = GetCellLinkModels(cell);
                foreach (var link in links) {
                    if (link.Sheet != sheet) {
                        continue;
                    }
                    if (link.Formula != null) {
                        // AddSpecialLinkChange raises the formula numbers by one whatever
                        // moveSheet is.
                        link.Formula = AddSpecialLinkChange(link.Formula);
                    }
                    SetLinkModel(cell, new CellPosition() {
                        Col = link.Col,
                        Row = link.Row,
                        Sheet = sheet + moveSheet
                    }, link);
                    // The old variable is deleted only after the new one has been written.
                    DeleteCellLinkModel(cell, new CellPosition() {
                        Col = link.Col,
                        Row = link.Row,
                        Sheet = link.Sheet
                    });
                }
            }
        }
        /// <summary>
        /// 复制联动代码
        /// </summary>
        /// <param name="fromCell"></param>
        /// <param name="fromSheetIndex"></param>
        /// <param name="toCell"></param>
        /// <param name="toSheetIndex"></param>
        public static void CopySheetVar(AxCell fromCell, int fromSheetIndex, AxCell toCell, int toSheetIndex) {
            // Copies each link of the source sheet to the same col and row on the target sheet of
            // another cell, with note, formulas and Name unchanged; formulas are not rewritten for
            // the new sheet.
            var links = GetCellLinkModels(fromCell);
            foreach (var link in links) {
                if (link.Sheet != fromSheetIndex) {
                    continue;
                }
                SetLinkModel(toCell, new CellPosition() {
                    Col = link.Col,
                    Row = link.Row,
                    Sheet = toSheetIndex
                }, link);
            }
        }
        public static LinkModel ChangeLinkModelSheet(LinkModel link, int newSheet) {
            // The same instance comes back when the sheet already matches; otherwise a new
            // LinkModel is built.
            if (link.Position.Sheet == newSheet) {
                return link;
            }
            List<string> formulas;
            // PingDing formulas are parsed, given the new sheet and serialized again; other parsed
            // formulas are kept verbatim, and formulas Analyzer cannot parse are dropped. A null
            // or empty list gives null formulas, and Name is not carried into the new model.
            if (link.Formula?.Count > 0) {
                formulas = new List<string>();
                foreach (var formula in link.Formula) {
                    var model = Analyzer.AnalyzeModel(formula);
                    if (model != null) {
                        if (model is MultiplePingDingModel) {
                            var m = (MultiplePingDingModel)model;
                            m.Sheet = newSheet;
                            formulas.Add(m.SerializeFormula());
                        } else if (model is SinglePingDingModel) {
                            var m = (SinglePingDingModel)model;
                            m.Sheet = newSheet;
                            formulas.Add(m.SerializeFormula());
                        } else {
                            formulas.Add(formula);
                        }
                    }
                }
            } else {
                formulas = null;
            }
            return new LinkModel(link.Col,link.Row,newSheet,link.Note,formulas);
        }
        /// <summary>
        /// 复制联动代码（解析公式并替换页码）
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="fromSheetIndex"></param>
        /// <param name="toSheetIndex"></param>
        public static void CopySheetVar(AxCell cell, int fromSheetIndex, int toSheetIndex) {
            // Unlike the two-cell overload, formulas are rewritten for the target sheet as in
            // ChangeLinkModelSheet, and the new list replaces link.Formula before saving; source
            // links stay in place.
            var links = GetCellLinkModels(cell);
            foreach (var link in links) {
                if (link.Sheet != fromSheetIndex) {
                    continue;
                }
                if (link.Formula?.Count > 0) {
                    List<string> formulas = new List<string>();
                    foreach (var formula in link.Formula) {
                        var model = Analyzer.AnalyzeModel(formula);
                        if (model != null) {
                            if (model is MultiplePingDingModel) {
                                var m = (MultiplePingDingModel)model;
                                m.Sheet = toSheetIndex;
                                formulas.Add(m.SerializeFormula());
                            } else if (model is SinglePingDingModel) {
                                var m = (SinglePingDingModel)model;
                                m.Sheet = toSheetIndex;
                                formulas.Add(m.SerializeFormula());
                            } else {
                                formulas.Add(formula);
                            }
                        }
                    }
                    link.Formula = formulas;
                }
                SetLinkModel(cell, new CellPosition() {
                    Col = link.Col,
                    Row = link.Row,
                    Sheet = toSheetIndex
                }, link);
            }
        }
        /// <summary>
        /// 将一张cell页插入到当前cell的第一个位置中
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="fromCellContent"></param>
        public static void InsertASheetAndVarToFirst(AxCell cell, byte[] fromCellContent) {
            // The source content is saved to a GUID-named temporary file under the template path,
            // because the sheet is inserted from a file.
            string folder = ComputerUtils.GetTemplatePath();
            string fileName = Path.Combine(folder, string.Format("{0}.tmp", Guid.NewGuid()));
            var fromCell = CellUtils.GetCell(fromCellContent);
            // A source with no sheets is rejected before anything is written.
            if (fromCell.GetTotalSheets() == 0) {
                throw new BizException("导入Cell找不到表页");
            }
            fromCell.SaveFile(fileName, 0);
            if (!File.Exists(fileName)) {
                throw new InvalidOperationException("save cell file not existst");
            }
            int totalSheet = cell.GetTotalSheets();
            int lastSheet = totalSheet - 1;
            // Existing links shift one sheet back before the insert so they keep following their
            // sheets, which all move up by one; then the source's sheet-0 links are copied to the
            // new sheet 0 and the source cell is released.
            LinkUtils.MoveSheetVarBack(cell, 0, lastSheet, 1);
            cell.InsertSheetFromFile(fileName, 0, 1, 0);
            LinkUtils.CopySheetVar(fromCell, 0, cell, 0);
            CellUtils.Release(fromCell);
        }
        /// <summary>
        /// 根据code判断是否是银行功能
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool IsBankSign(string code) {
            // Prefixes h3, h4 and h5 in either case; each of them also passes IsSign.
            return code.StartsWith("h3", StringComparison.OrdinalIgnoreCase) || code.StartsWith("h4", StringComparison.OrdinalIgnoreCase) || code.StartsWith("h5", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 验证是否有需要手动调整的签字
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static CheckResult CheckSignStatus(AxCell cell) {
            // Returns at the first problem in variable order, so at most one flag and one position
            // are set; both flags false and no position means nothing was found.
            CheckResult result = new CheckResult();
            int varCount = cell.GetVarCount();
            for (int i = 0; i < varCount; i++) {
                string varName = "";
                int varType = 0;
                if (!cell.EnumVar(i, ref varName, ref varType)) {
                    continue;
                }
                // Only variables with type code 1 and a non-empty name are checked.
                if (varType != 1 || string.IsNullOrEmpty(varName)) {
                    continue;
                }
                string[] nameArr = varName.Split(',');
                int col, row, sheet;
                // Names with fewer than three comma parts are skipped.
                if (nameArr.Length < 3 || !(int.TryParse(nameArr[0], out col) && int.TryParse(nameArr[1], out row) && int.TryParse(nameArr[2], out sheet))) {
                    continue;
                }
                string jsonstr = "";
                if (!cell.GetStringVar(varName, ref jsonstr) || string.IsNullOrEmpty(jsonstr)) {
                    continue;
                }
                var jsonModel = JsonConvert.DeserializeObject<CellLinkModel>(jsonstr);
                // Links with neither note are skipped; when both are set, SpecialSNote decides the
                // sign type, the reverse of GetCellLinkModel.
                if (string.IsNullOrEmpty(jsonModel.SNote) && string.IsNullOrEmpty(jsonModel.SpecialSNote)) {
                    continue;
                }
                string signType = jsonModel.SNote;
                if (!string.IsNullOrEmpty(jsonModel.SpecialSNote)) {
                    signType = jsonModel.SpecialSNote;
                }
                string contentText = cell.GetCellString(col, row, sheet);
                string noteText = cell.GetCellNote(col, row, sheet);
                // A sign cell with an empty cell note sets HasAdjust; a bank sign whose note is
                // set but whose cell already has content sets HasSkError.
                if (IsSign(signType)) {
                    if (string.IsNullOrEmpty(noteText)) {
                        result.HasAdjust = true;
                        result.HasErrorPosition = new CellPosition() {
                            Sheet = sheet,
                            Col = col,
                            Row = row
                        };
                        return result;
                    } else {
                        if (IsBankSign(signType)) {
                            if (!string.IsNullOrEmpty(contentText)) {
                                result.HasSkError = true;
                                result.HasErrorPosition = new CellPosition() {
                                    Sheet = sheet,
                                    Col = col,
                                    Row = row
                                };
                                return result;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 保存Cell联动代码
        /// </summary>
        internal class CellLinkModel {
            /// <summary>
            /// Stores the model as JSON under the position's "col,row,sheet" name.
            /// </summary>
            public static void Save(CellLinkModel model, AxCell cell, CellPosition position) {
                cell.DefineStringVar(GetCellLinkName(position), model.SerializeObject());
            }
            public static CellLinkModel Get(AxCell cell, CellPosition position) {
                var name = GetCellLinkName(position);
                var json = "";
                // A missing or empty variable, or JSON that fails to deserialize, gives null
                // instead of an exception.
                if (cell.GetStringVar(name, ref json) && !string.IsNullOrEmpty(json)) {
                    try {
                        return json.DeserializeObject<CellLinkModel>();
                    } catch {
                        return null;
                    }
                }
                return null;
            }

            /// <summary>
            /// 联动中要求必须是S特殊功能
            /// </summary>
            public string SpecialSNote { get; set; }
            /// <summary>
            /// 小写s单次功能
            /// </summary>
            public string SNote { get; set; }
            /// <summary>
            /// 执行的代码
            /// </summary>
            public List<string> Formula { get; set; }
            /// <summary>
            /// No and RandomNum are read by GetJianDataFromV1 for the item number and the four-part
            /// random range; neither SetLinkModel overload writes them.
            /// </summary>
            public string No { get; set; }
            public string RandomNum { get; set; }
            /// <summary>
            /// 当前格的自定义别名
            /// </summary>
            public string Name { get; set; }
        }
        /// <summary>
        /// Outcome of CheckSignStatus; HasErrorPosition holds the cell of the first problem and
        /// stays null when none is found.
        /// </summary>
        public class CheckResult {
            /// <summary>
            /// 是否有需要调整的签字
            /// </summary>
            public bool HasAdjust { get; set; }
            /// <summary>
            /// 单元格内容有误的签字
            /// </summary>
            public bool HasSkError { get; set; }
            public CellPosition HasErrorPosition { get; set; }
        }
    }
}
