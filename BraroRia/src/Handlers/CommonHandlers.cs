/*
 * Responds to a family of fill and update commands against an AxCell spreadsheet control. Most
 * handlers walk the cell's link models from LinkUtils.GetCellLinkModels, skip links with no note,
 * match the note against fixed codes, and write a computed string into that link's position. The
 * random and test handlers parse each link's formula strings with Analyzer.AnalyzeModel and run
 * only those models whose exact runtime type is in a static list built once in the static
 * constructor. The pass-rate and capacity handlers locate cells by cell-variable name instead of
 * by link note. The class keeps no instance state; the two static type lists are the only shared
 * data.
 */
using System;
using NY.Cell;
using BraroRia.Links;
using System.Collections.Generic;
using NY.Common.Bus;
using BraroRia.Commands.Common;
using System.Linq;
using NY.Common.Utils;
using BraroRia.Jians.JianUnity;
using BraroRia.Jians.JianTF;
using System.Text;
using System.Diagnostics;
using BraroRia.Formulas;
using NY.Common.Delegates;
using BraroRia.BaoYan;
using NY.Cell.Models;

namespace BraroRia.Handlers
{
    /// <summary>
    /// One ICommandHandler implementation per command type, each a separate Handle overload. Since
    /// there are no instance fields, the outcome of a call depends only on the command and the cell
    /// it carries.
    /// </summary>
    public class CommonHandlers :
        ICommandHandler<FillLinkDefaultContentCommand>
        , ICommandHandler<FillLinkContentCommand>
        , ICommandHandler<FillPartNameCommand>
        , ICommandHandler<FillInfoForCreatePrimaryTableCommand>
        , ICommandHandler<FillBaoYanInfoCommand>
        , ICommandHandler<FillBaoYanInfo2Command>
        , ICommandHandler<FillBydInfoCommand>
        , ICommandHandler<CreateBydDefaultDataSettingsViaDataCommand>
        , ICommandHandler<FillSerialNumberCommand>
        , ICommandHandler<FillDateTimeCommand>
        , ICommandHandler<FillBaoYanDateTimeCommand>
        , ICommandHandler<FillRandomCommand>
        , ICommandHandler<FillTestNumberCommand>
        , ICommandHandler<UpdatePZHGLCommand>
        , ICommandHandler<UpdateRandomStatInfoCommand>
		, ICommandHandler<FillCapacityCommand>
    {
        /// <summary>
        /// Builds a new string of the same length by visiting each character once. Each ASCII digit
        /// '0' to '9' is replaced by one character from a fixed run of private-use code points,
        /// U+E03F for '0' up to U+E048 for '9'. For example, "07" becomes two replacement
        /// characters. An empty input returns an empty string.
        /// </summary>
        private string TransformNumberWithFrame(string text)
        {
            var newText = new StringBuilder();
            foreach (var t in text)
            {
                if (t == '0')
                {
                    newText.Append("\uE03F");
                    continue;
                }
                if (t == '1')
                {
                    newText.Append("\uE040");
                    continue;
                }
                if (t == '2')
                {
                    newText.Append("\uE041");
                    continue;
                }
                if (t == '3')
                {
                    newText.Append("\uE042");
                    continue;
                }
                if (t == '4')
                {
                    newText.Append("\uE043");
                    continue;
                }
                if (t == '5')
                {
                    newText.Append("\uE044");
                    continue;
                }
                if (t == '6')
                {
                    newText.Append("\uE045");
                    continue;
                }
                if (t == '7')
                {
                    newText.Append("\uE046");
                    continue;
                }
                if (t == '8')
                {
                    newText.Append("\uE047");
                    continue;
                }
                if (t == '9')
                {
                    newText.Append("\uE048");
                    continue;
                }
                // Any character that is not an ASCII digit, including a sign or a full-width
                // digit, is copied unchanged.
                newText.Append(t);
            }
            return newText.ToString();
        }

        /// <summary>
        /// Generates random values for each link that carries formulas. The only formulas executed
        /// are those whose parsed model is one of the two types in _randomFormulaTypes. All options
        /// are passed through to the model inside a RandomExecuteParameter. Links without formulas
        /// and formula strings that do not parse are skipped. Once every link has been processed,
        /// the average pass rate is recomputed a single time.
        /// </summary>
        private void BuildRandom(AxCELL50LibU.AxCell cell
            , RandomFillingRangeType fillRange
            , XFunc<int> getPassPercentFunc
            , int randomPrecision
            , int randomLess2Precision
            , int passRateDecimalDigits
            , bool unPassRandomNumberShowTag = false
            , RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.MoRen
            , double noPassMultiple = 1.3
            , CellPosition multiplePingDingPosition = null)
        {
            var links = LinkUtils.GetCellLinkModels(cell);
            foreach (var linkModel in links)
            {
                if (!CollectionUtils.HasLength(linkModel.Formula))
                {
                    continue;
                }
                // One parameter object is built per link and shared by every formula on that link.
                // Those formulas therefore see the same sheet, column, row and options.
                var rp = new RandomExecuteParameter()
                {
                    Cell = cell
                    ,Col = linkModel.Col
                    ,Row = linkModel.Row
                    ,Sheet = linkModel.Sheet
                    ,RandomFillingRange = fillRange
                    ,GetPassPercentFunc = getPassPercentFunc
                    ,RandomPrecision = randomPrecision
                    ,RandomLess2Precision = randomLess2Precision
                    ,PassRateDecimalDigits = passRateDecimalDigits
                    ,UnPassRandomNumberShowTag = unPassRandomNumberShowTag
                    ,FailNumberIcon = randomFailNumberIconType
                    ,NoPassMultiple = noPassMultiple
                    ,MultiplePingDingPosition = multiplePingDingPosition
                };
                foreach (var formulaString in linkModel.Formula)
                {
                    var model = Analyzer.AnalyzeModel(formulaString);
                    if (model == null)
                    {
                        continue;
                    }
                    // Membership is tested against the exact runtime type with Contains, so a
                    // subclass of either model type would not run here.
                    if (_randomFormulaTypes.Contains(model.GetType()))
                    {
                        model.Execute(rp);
                    }
                }
            }
            // This runs after the loop so the average covers every value just generated, using the
            // same number of pass-rate decimal digits.
            SinglePingDingModel.UpdateAveratePassRate(cell, passRateDecimalDigits);
        }

        /// <summary>
        /// Splits the code into two-character groups and wraps each group in '-'. For example,
        /// "0102" gives count 2 and returns "-01-02-". For an odd length such as "01023", count is
        /// Floor(5/2)=2, so the last character is dropped and the result is "-01-02-". A
        /// one-character code gives count 0 and returns just "-". A null or empty code returns an
        /// empty string.
        /// </summary>
        private string GetYNSZNumber(string code)
        {
            var str = string.Empty;
            if (!string.IsNullOrEmpty(code))
            {
                var count = Convert.ToInt32(Math.Floor(code.Length/2.0));
                for (var i = 0; i < count; i++)
                {
                    str += "-";
                    // i is always below count, so i*2 is at most Length-2 and the Substring start
                    // stays in range.
                    str += StringUtils.Left(code.Substring(i*2), 2);
                }
                str += "-";
            }
            return str;
        }

        /// <summary>
        /// Follows the same traversal as BuildRandom but takes a plain ExecuteParameter and a
        /// caller-supplied type list. The average pass rate is not recomputed afterwards.
        /// </summary>
        private void ExecuteFormula(AxCELL50LibU.AxCell cell, List<Type> limitedFormulaTypes)
        {
            var links = LinkUtils.GetCellLinkModels(cell);
            foreach (var linkModel in links)
            {
                if (!CollectionUtils.HasLength(linkModel.Formula))
                {
                    continue;
                }
                var ep = new ExecuteParameter()
                {
                    Cell = cell
                    , Col = linkModel.Col
                    , Row = linkModel.Row
                    , Sheet = linkModel.Sheet
                };
                foreach (var formulaString in linkModel.Formula)
                {
                    var model = Analyzer.AnalyzeModel(formulaString);
                    if (model == null)
                    {
                        continue;
                    }
                    if (limitedFormulaTypes.Contains(model.GetType()))
                    {
                        model.Execute(ep);
                    }
                }
            }
        }

        /// <summary>
        /// These are the exact model types BuildRandom will execute. The list is written only by
        /// the static constructor.
        /// </summary>
        private static List<Type> _randomFormulaTypes;
        /// <summary>
        /// Runs once, before the first use of the class, and fills both type lists.
        /// _testFormulaTypes is gathered by reflection over every type in FormulaModelBase's
        /// assembly. A type is kept only when it is concrete and derives from both FormulaModelBase
        /// and TestModelBase.
        /// </summary>
        static CommonHandlers()
        {
            var list = new List<Type>();
            list.Add(typeof (SinglePingDingModel));
            list.Add(typeof (MultiplePingDingModel));
            _randomFormulaTypes = list;

            _testFormulaTypes = new List<Type>();
            var types = typeof (FormulaModelBase).Assembly.GetTypes();
            foreach (var type in types)
            {
                // Abstract types are skipped because a parsed model's GetType() is always a
                // concrete type, so an abstract entry could never match.
                if (type.IsAbstract)
                {
                    continue;
                }
                if (!typeof(FormulaModelBase).IsAssignableFrom(type))
                {
                    continue;
                }
                // A type reaches this check only after passing the FormulaModelBase test, so the
                // list holds types that satisfy both bases.
                if (typeof (TestModelBase).IsAssignableFrom(type))
                {
                    _testFormulaTypes.Add(type);
                }
            }
        }

        /// <summary>
        /// Populated only in the static constructor and consumed by ExecuteTestFormula.
        /// </summary>
        private static List<Type> _testFormulaTypes;

        /// <summary>
        /// Runs every test formula model found by reflection on every link of the cell.
        /// </summary>
        private void ExecuteTestFormula(AxCELL50LibU.AxCell cell)
        {
            ExecuteFormula(cell, _testFormulaTypes);
        }

        /// <summary>
        /// This link code starts with "a" but is excluded from default filling in
        /// FillLinkDefaultContentCommand. The comparison is exact and case-sensitive.
        /// </summary>
        private const string JianCapacityLinkCode = "a114";

        /// <summary>
        /// Fills each link cell that is editable and not fixed data with the first option from its
        /// link content. Cells whose note starts with "a" (case-insensitive, excluding
        /// JianCapacityLinkCode) are filled when empty, or always when AllFill is set. Cells whose
        /// note starts with "d1" are filled only when empty, regardless of AllFill. Any other note
        /// is left alone. The written value can be null when the lookup returns null or contains
        /// only empty lines.
        /// </summary>
        public void Handle(FillLinkDefaultContentCommand command)
        {
            var cell = command.Cell;
            var fillAll = command.AllFill;
            var limitedSheet = command.LimitedSheet;
            var items = LinkUtils.GetCellLinkModels(cell);
            // A link's content is its options, one a line: its first non-empty line is written, or null.
            string GetLinkFirstValue(string code) => command?.GetLinkFirstValueFunc(code)?
                .Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            foreach (var item in items)
            {
                // A null LimitedSheet means every sheet is processed.
                if (limitedSheet.HasValue && item.Sheet != limitedSheet.Value)
                {
                    continue;
                }
                var note = item.Note;
                if (string.IsNullOrEmpty(note))
                {
                    continue;
                }
                var inputType = CellUtils.GetInputType(cell, item.Sheet, item.Col, item.Row);
                if (inputType == InputType.FixedData)
                {
                    continue;
                }
                // Emptiness is tested after removing CR, LF and spaces, so a cell holding only
                // those characters counts as empty. A cell holding only tabs does not.
                var v = (cell.GetCellString(item.Col, item.Row, item.Sheet) ?? string.Empty)
                    .Replace("\r", "")
                    .Replace("\n", "")
                    .Replace(" ", "");
                    if (note.StartsWith("a", StringComparison.OrdinalIgnoreCase))
                    {
                        if (note != JianCapacityLinkCode)
                        {
                            // With fillAll set, existing content is overwritten.
                            if (string.IsNullOrEmpty(v) || fillAll)
                            {
                                var value = GetLinkFirstValue(note);
                                cell.SetCellString(item.Col, item.Row, item.Sheet, value);
                            }
                        }
                    }
                    else if (note.StartsWith("d1", StringComparison.OrdinalIgnoreCase))
                    {
                        // A "d1" link never overwrites a value that is already present.
                        if (string.IsNullOrEmpty(v))
                        {
                            var value = GetLinkFirstValue(note);
                            cell.SetCellString(item.Col, item.Row, item.Sheet, value);
                        }
                    }
            }
        }

        /// <summary>
        /// Writes Content into every link cell, on any sheet, whose note exactly equals LinkCode,
        /// unless the cell's input type is FixedData. Existing text is overwritten, and several
        /// cells sharing the code all receive the same value. A null Content is passed straight to
        /// SetCellString.
        /// </summary>
        public void Handle(FillLinkContentCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                var note = item.Note;
                if (string.IsNullOrEmpty(note))
                {
                    continue;
                }
                var inputType = CellUtils.GetInputType(cell, item.Sheet, item.Col, item.Row);
                if (inputType == InputType.FixedData)
                {
                    continue;
                }
                    // The match is ordinal and case-sensitive, unlike the prefix checks in
                    // FillLinkDefaultContentCommand.
                    if (note == command.LinkCode)
                    {
                        cell.SetCellString(item.Col, item.Row, item.Sheet, command.Content);
                    }
            }
        }

        /// <summary>
        /// Writes the part name into three link codes. "e3" gets PartName, or an empty string when
        /// it is null. "e12" is written only when the name delegate exists; it receives the
        /// delegate's text followed by PartName. "e902" is written only when a settings model is
        /// supplied, and is built from that model alone.
        /// </summary>
        public void Handle(FillPartNameCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                if (item.Note == "e3")
                {
                    cell.SetCellString(item.Col, item.Row, item.Sheet, command.PartName ?? string.Empty);
                }
                else if (item.Note == "e12")
                {
                    if (command.GetProjectInfoFbfxBuZiName != null)
                    {
                        var value = string.Empty;
                        if (command.PartName != null)
                        {
                            // String concatenation treats a null as empty. For example, delegate
                            // output "B" with PartName "A" writes "BA". When PartName is null, the
                            // cell is set to an empty string rather than left as it was.
                            value = command.GetProjectInfoFbfxBuZiName?.Invoke() + command.PartName;
                        }
                        cell.SetCellString(item.Col, item.Row, item.Sheet, value);
                    }
                }
                else if (item.Note == "e902")
                {
                    if (command.PrimaryWorkNameDataSettingsModel != null)
                    {
                        // Each half falls back to its own default when null. For example,
                        // PartNameDefault null, PartNameDefaultEmpty "X" and AdditionalContent "Y"
                        // produce "XY".
                        var value = (command.PrimaryWorkNameDataSettingsModel.PartNameDefault ?? command.PrimaryWorkNameDataSettingsModel.PartNameDefaultEmpty)
                            + (command.PrimaryWorkNameDataSettingsModel.AdditionalContent ?? command.PrimaryWorkNameDataSettingsModel.AdditionalContentDefault);
                        cell.SetCellString(item.Col, item.Row, item.Sheet, value);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the four link codes used when a primary table is created. Unmatched notes are
        /// skipped, and a null result is written as an empty string. This differs from
        /// FillPartNameCommand in two ways. "e12" is filled even without the name delegate, so the
        /// cell gets just PartName. "e902" falls back to PartName when no settings model is given.
        /// </summary>
        public void Handle(FillInfoForCreatePrimaryTableCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                bool canFill;
                string fillContent;
                switch (item.Note)
                {
                    case "e60101":
                        canFill = true;
                        fillContent = command.GetProjectInfoFbfxName?.Invoke();
                        break;
                    case "e12":
                        canFill = true;
                        fillContent = (command.GetProjectInfoFbfxBuZiName?.Invoke() ?? string.Empty)
                            + command.PartName;
                        break;
                    case "e60207":
                        canFill = true;
                        // The number is grouped by GetYNSZNumber; for example, "010203" is written
                        // as "-01-02-03-". A missing delegate yields "", which is written as an
                        // empty cell.
                        fillContent = GetYNSZNumber(
                            command.GetProjectInfoFbfxNumber?.Invoke() ?? string.Empty);
                        break;
                    case "e902":
                        canFill = true;
                        fillContent = command.PrimaryWorkNameDataSettingsModel != null ?
                            ((command.PrimaryWorkNameDataSettingsModel.PartNameDefault ?? command.PrimaryWorkNameDataSettingsModel.PartNameDefaultEmpty)
                            + (command.PrimaryWorkNameDataSettingsModel.AdditionalContent ?? command.PrimaryWorkNameDataSettingsModel.AdditionalContentDefault)) : command.PartName;
                        break;
                    default:
                        canFill = false;
                        fillContent = null;
                        break;
                }
                if (canFill)
                {
                    CellUtils.SetCellString(cell, item.Position, fillContent ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Writes the nullable SerialNumber in several shapes, selected by link code. The first
        /// three codes zero-pad to 2, 3 or 1 digits. The next two pad and then map digits through
        /// TransformNumberWithFrame. The e4030x codes each write one decimal digit, from ones up to
        /// ten-millions. PadLeft never truncates, so 1234 under "e40101" stays "1234". A null
        /// serial yields null for every code, which clears each matching cell to an empty string.
        /// </summary>
        public void Handle(FillSerialNumberCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                // Filling is on by default. Only the default branch turns it off, so every listed
                // code writes even when its content is null.
                bool canFill = true;
                string fillContent;
                switch (item.Note)
                {
                    case "e40101":
                        fillContent = command.SerialNumber?.ToString().PadLeft(2, '0');
                        break;
                    case "e40102":
                        fillContent = command.SerialNumber?.ToString().PadLeft(3, '0');
                        break;
                    case "e40103":
                        fillContent = command.SerialNumber?.ToString().PadLeft(1, '0');
                        break;
                    case "e40401":
                        fillContent = command.SerialNumber.HasValue ? TransformNumberWithFrame(command.SerialNumber.ToString().PadLeft(2, '0')) : null;
                        break;
                    case "e40402":
                        fillContent = command.SerialNumber.HasValue ? TransformNumberWithFrame(command.SerialNumber.ToString().PadLeft(3, '0')) : null;
                        break;
                    case "e40301":
                        // Lifted int? arithmetic keeps null as null, and ?.ToString() then yields
                        // null instead of throwing.
                        fillContent = (command.SerialNumber % 10)?.ToString();
                        break;
                    case "e40302":
                        // % and / share precedence and evaluate left to right, giving (n % 100) /
                        // 10. For example, 1234 % 100 = 34 and 34 / 10 = 3. With serial 7, this
                        // code writes "0".
                        fillContent = (command.SerialNumber % 100/10)?.ToString();
                        break;
                    case "e40303":
                        fillContent = (command.SerialNumber % 1000/100)?.ToString();
                        break;
                    case "e40304":
                        fillContent = (command.SerialNumber % 10000/1000)?.ToString();
                        break;
                    case "e40305":
                        fillContent = (command.SerialNumber % 100000/10000)?.ToString();
                        break;
                    case "e40306":
                        fillContent = (command.SerialNumber % 1000000/100000)?.ToString();
                        break;
                    case "e40307":
                        fillContent = (command.SerialNumber % 10000000/1000000)?.ToString();
                        break;
                    case "e40308":
                        fillContent = (command.SerialNumber % 100000000/10000000)?.ToString();
                        break;
                    default:
                        canFill = false;
                        fillContent = null;
                        break;
                }
                if (canFill)
                {
                    CellUtils.SetCellString(cell, item.Position, fillContent ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Fills the table-name, work-name and title codes under control of the BaoYan setting
        /// stored on the cell. "e901" without a setting writes the table name. With a setting,
        /// "e901" writes the table name plus suffix only when TableNameAutoFill is on, and is
        /// otherwise untouched. "e902" is written only when a setting exists with WorkNameAutoFill
        /// on; it receives part, table name and suffix. "e903" is written only when FillTableTitle
        /// is set.
        /// </summary>
        public void Handle(FillBaoYanInfoCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                bool canFill;
                string fillContent;
                // The setting is read once per link with a non-empty note. Only the "e901" and
                // "e902" branches use it.
                var setting = BaoYanModel.GetBaoYanSetting(cell);
                switch (item.Note)
                {
                    case "e901":
                        if (setting != null)
                        {
                            if (setting.TableNameAutoFill)
                            {
                                canFill = true;
                                fillContent = (command.GetTableNameFunc?.Invoke() ?? string.Empty) 
                                + (setting.TableNameAutoFillSubffix);
                            }
                            else
                            {
                                canFill = false;
                                fillContent = null;
                            }
                        }
                        else
                        {
                            canFill = true;
                            fillContent = command.GetTableNameFunc?.Invoke();
                        }
                        break;
                    case "e902":
                        if (setting != null)
                        {
                            if (setting.WorkNameAutoFill)
                            {
                                canFill = true;
                                fillContent = (command.GetPartFunc?.Invoke() ?? string.Empty) + (command.GetTableNameFunc?.Invoke() ?? string.Empty)
                                + setting.WorkNameAutoFillSubffix;
                            }
                            else
                            {
                                canFill = false;
                                fillContent = null;
                            }
                        }
                        else
                        {
                            canFill = false;
                            fillContent = null;
                        }
                        
                        break;
                    case "e903":
                        if (command.FillTableTitle)
                        {
                            canFill = true;
                            fillContent = command.TableTitle;
                        }
                        else
                        {
                            canFill = false;
                            fillContent = null;
                        }
                        break;
                    default:
                        canFill = false;
                        fillContent = null;
                        break;
                }
                if (canFill)
                {
                    CellUtils.SetCellString(cell, item.Position, fillContent ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Fills the same three codes as FillBaoYanInfoCommand but ignores any stored setting.
        /// "e901" and "e902" are always written, with no suffixes. A null delegate or a null return
        /// contributes an empty string. "e903" still depends on FillTableTitle.
        /// </summary>
        public void Handle(FillBaoYanInfo2Command command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                bool canFill;
                string fillContent;
                switch (item.Note)
                {
                    case "e901":
                        canFill = true;
                        fillContent = command.GetTableNameFunc?.Invoke() ?? "";
                        break;
                    case "e902":
                        canFill = true;
                        fillContent = (command.GetPartFunc?.Invoke() ?? string.Empty) + command.GetTableNameFunc?.Invoke();
                        break;
                    case "e903":
                        if (command.FillTableTitle)
                        {
                            canFill = true;
                            fillContent = command.TableTitle;
                        }
                        else
                        {
                            canFill = false;
                            fillContent = null;
                        }
                        break;
                    default:
                        canFill = false;
                        fillContent = null;
                        break;
                }
                if (canFill)
                {
                    CellUtils.SetCellString(cell, item.Position, fillContent ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Returns default Byd settings through the command's ReturnResult, which is replaced with
        /// a fresh ResultModel on every call. Each settings object stays null unless its
        /// CreateBydEmptyDataSettings call returns true for the cell. The work-name form type is
        /// chosen from the Fbfx name and part name taken from info, and both names become its
        /// defaults. The table-name settings always use the table-name-plus-additional-content
        /// form, with the Fbfx name as default.
        /// </summary>
        public void Handle(CreateBydDefaultDataSettingsViaDataCommand command)
        {
            command.ReturnResult = new CreateBydDefaultDataSettingsViaDataCommand.ResultModel();
            command.ReturnResult.BydWorkNameDataSettings = null;
            command.ReturnResult.BydTableNameDataSettings = null;

            BydWorkNameDataSettings workNameSettings;
            if (BydWorkNameDataSettings.CreateBydEmptyDataSettings(command.ParamModel.Cell, out workNameSettings))
            {
                workNameSettings.formType = BydWorkNameDataSettings.ConfirmWorkNameSettingFormType(
                    command.ParamModel.FbfxNameFromInfo, command.ParamModel.PartNameFromInfo);
                workNameSettings.TableNameDefault = command.ParamModel.FbfxNameFromInfo;
                workNameSettings.PartNameDefault = command.ParamModel.PartNameFromInfo;
                command.ReturnResult.BydWorkNameDataSettings = workNameSettings;
            }

            BydTableNameDataSettings tableSettings;
            if (BydTableNameDataSettings.CreateBydEmptyDataSettings(command.ParamModel.Cell, out tableSettings))
            {
                tableSettings.FormType = TableNameSettingFormType.TableNameSettingsWithTableNameAndAdditionalContentForm;
                tableSettings.TableNameDefault = command.ParamModel.FbfxNameFromInfo;
                command.ReturnResult.BydTableNameDataSettings = tableSettings;
            }
        }

        /// <summary>
        /// Writes Byd table and work names according to each settings model's FillType. NeverSet
        /// joins the default pieces. AutoFill prefers the current value over the default for each
        /// piece. ManualInput uses the typed text, then its default, then "". For example, AutoFill
        /// with TableName null, TableNameDefault "X" and AdditionalContent "Y" writes "XY" to
        /// "e901". A missing settings model skips that code.
        /// </summary>
        public void Handle(FillBydInfoCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Note))
                {
                    continue;
                }
                bool canFill;
                // The initial null is what remains when FillType or formType matches no case.
                // Because canFill is already true at that point, the cell is cleared to an empty
                // string.
                string fillContent = null;
                switch (item.Note)
                {
                    case "e901":
                        if (command.BydTableNameDataSettingsModel == null)
                        {
                            canFill = false;
                            break;
                        }
                        canFill = true;
                        switch (command.BydTableNameDataSettingsModel.FillType)
                        {
                            case BydDataSettingsFillModeType.NeverSet:
                                fillContent = command.BydTableNameDataSettingsModel.TableNameDefault
                                    + command.BydTableNameDataSettingsModel.AdditionalContentDefault;
                                break;
                            case BydDataSettingsFillModeType.AutoFill:
                                fillContent = (command.BydTableNameDataSettingsModel.TableName
                                    ?? command.BydTableNameDataSettingsModel.TableNameDefault)
                                    + command.BydTableNameDataSettingsModel.AdditionalContent;
                                break;
                            case BydDataSettingsFillModeType.ManualInput:
                                fillContent = command.BydTableNameDataSettingsModel.ManualInputText
                                    ?? command.BydTableNameDataSettingsModel.ManualInputTextDefault
                                    ?? "";
                                break;
                        }
                        break;
                    case "e902":
                        if (command.BydWorkNameDataSettingsModel == null)
                        {
                            canFill = false;
                            break;
                        }
                        canFill = true;
                        switch (command.BydWorkNameDataSettingsModel.FillType)
                        {
                            case BydDataSettingsFillModeType.NeverSet:
                                // formType decides which pieces make up the work name: part, table
                                // and additional content; part and additional content; or table
                                // and additional content.
                                switch (command.BydWorkNameDataSettingsModel.formType)
                                {
                                    case WorkNameSettingFormType.WorkNameSettingsWithAllForm:
                                        fillContent = (command.BydWorkNameDataSettingsModel.PartNameDefault ?? command.BydWorkNameDataSettingsModel.PartNameDefaultEmpty)
                                            + command.BydWorkNameDataSettingsModel.TableNameDefault
                                            + command.BydWorkNameDataSettingsModel.AdditionalContentDefault;
                                        break;
                                    case WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm:
                                        fillContent = (command.BydWorkNameDataSettingsModel.PartNameDefault ?? command.BydWorkNameDataSettingsModel.PartNameDefaultEmpty)
                                            + command.BydWorkNameDataSettingsModel.AdditionalContentDefault;
                                        break;
                                    case WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm:
                                        fillContent = command.BydWorkNameDataSettingsModel.TableNameDefault
                                            + command.BydWorkNameDataSettingsModel.AdditionalContentDefault;
                                        break;
                                }
                                break;
                            case BydDataSettingsFillModeType.AutoFill:
                                switch (command.BydWorkNameDataSettingsModel.formType)
                                {
                                    case WorkNameSettingFormType.WorkNameSettingsWithAllForm:
                                        fillContent = (command.BydWorkNameDataSettingsModel.PartNameDefault ?? command.BydWorkNameDataSettingsModel.PartNameDefaultEmpty)
                                            + (command.BydWorkNameDataSettingsModel.TableName ?? command.BydWorkNameDataSettingsModel.TableNameDefault)
                                            + (command.BydWorkNameDataSettingsModel.AdditionalContent ?? command.BydWorkNameDataSettingsModel.AdditionalContentDefault);
                                        break;
                                    case WorkNameSettingFormType.WorkNameSettingsWithPartNameAndAdditionalContentForm:
                                        fillContent = (command.BydWorkNameDataSettingsModel.PartNameDefault ?? command.BydWorkNameDataSettingsModel.PartNameDefaultEmpty)
                                            + (command.BydWorkNameDataSettingsModel.AdditionalContent ?? command.BydWorkNameDataSettingsModel.AdditionalContentDefault);
                                        break;
                                    case WorkNameSettingFormType.WorkNameSettingsWithTableNameAndAdditionalContentForm:
                                        fillContent = (command.BydWorkNameDataSettingsModel.TableName ?? command.BydWorkNameDataSettingsModel.TableNameDefault)
                                            + (command.BydWorkNameDataSettingsModel.AdditionalContent ?? command.BydWorkNameDataSettingsModel.AdditionalContentDefault);
                                        break;
                                }
                                break;
                            case BydDataSettingsFillModeType.ManualInput:
                                fillContent = command.BydWorkNameDataSettingsModel.ManualInputText
                                    ?? command.BydWorkNameDataSettingsModel.ManualInputTextDefault
                                    ?? "";
                                break;
                        }
                        break;
                    case "e903":
                        if (command.FillTableTitle)
                        {
                            canFill = true;
                            fillContent = command.TableTitle;
                        }
                        else
                        {
                            canFill = false;
                            fillContent = null;
                        }
                        break;
                    default:
                        canFill = false;
                        fillContent = null;
                        break;
                }
                if (canFill)
                {
                    CellUtils.SetCellString(cell, item.Position, fillContent ?? string.Empty);
                    // Debug.WriteLine is compiled only in builds that define DEBUG. It echoes the
                    // value read back after the write.
                    Debug.WriteLine(CellUtils.GetCellString(cell, item.Position));
                }
            }
        }

        /// <summary>
        /// Stamps one date into every "e1" link cell on the allowed sheet that is blank or holds
        /// the "年月日" placeholder. Cells with any other content are kept. The number of cells
        /// written is returned through ReturnFillAmount.
        /// </summary>
        public void Handle(FillDateTimeCommand command)
        {
            // A null DateTime falls back to the current local time. It is captured once so every
            // cell gets the same value.
            var dateTime = command.DateTime ?? DateTime.Now;
            var cell = command.Cell;
            var limitedSheet = command.LimitedSheet;
            var returnAmount = 0;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (limitedSheet.HasValue && item.Sheet != limitedSheet.Value)
                {
                    continue;
                }
                if (item.Note == "e1")
                {
                    var v = StringUtils.ClearSpaceAndMore(cell.GetCellString(item.Col, item.Row, item.Sheet));
                    // The comparison is made on the text after StringUtils.ClearSpaceAndMore, not
                    // on the raw cell string.
                    if (v == "年月日" || string.IsNullOrEmpty(v))
                    {
                        cell.SetCellString(item.Col, item.Row, item.Sheet, dateTime.ToString("yyyy年MM月dd日"));
                        returnAmount++;
                    }
                }
            }
            command.ReturnFillAmount = returnAmount;
        }

        /// <summary>
        /// Overwrites every "e13" and "edw001001001001" link cell on any sheet, whatever it holds.
        /// A date is written in year-month-day form; a null date writes the spaced "  年  月  日"
        /// placeholder. The returned amount counts both cases.
        /// </summary>
        public void Handle(FillBaoYanDateTimeCommand command)
        {
            var dateTime = command.DateTime;
            var cell = command.Cell;
            var amount = 0;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (item.Note == "e13" || item.Note == "edw001001001001")
                {
                    if (dateTime != null)
                    {
                        cell.SetCellString(item.Col, item.Row, item.Sheet, dateTime.Value.ToString("yyyy年MM月dd日"));    
                    }
                    else
                    {
                        cell.SetCellString(item.Col, item.Row, item.Sheet, "  年  月  日");    
                    }
                    
                    amount++;
                }
            }
            command.ReturnFillAmount = amount;
        }

        /// <summary>
        /// First runs the two random formula model types through BuildRandom. If the cell belongs
        /// to either Jian family, it then also builds that family's project data, using a range
        /// mapped one-to-one from FillRange. An unmapped FillRange throws
        /// ArgumentOutOfRangeException, but only after BuildRandom has already written its values.
        /// </summary>
        public void Handle(FillRandomCommand command)
        {
            BuildRandom(command.Cell, command.FillRange, command.GetPassPercentFunc
                , command.RandomDecimalDigits, command.Less2RandomDecimalDigits, command.PassRateDecimalDigits
                , command.UnPassRandomNumberShowTag, command.RandomFailNumberIcon, command.NoPassMultiple, command.MultiplePingDingPosition);
            // JianUtils is checked first, so a cell recognised by both utilities takes only this
            // branch.
            if (JianUtils.IsJian(command.Cell))
            {
                var jian = JianUtils.GetJian(command.Cell);
                // When GetJian returns null, the extra step is skipped and only the BuildRandom
                // output remains.
                if (jian != null)
                {
                    JianV41CommandHanlders.BuildRange range;
                    switch (command.FillRange)
                    {
                        case RandomFillingRangeType.All:
                            range = JianV41CommandHanlders.BuildRange.Full;
                            break;
                        case RandomFillingRangeType.HasValueCells:
                            range = JianV41CommandHanlders.BuildRange.HasContext;
                            break;
                        case RandomFillingRangeType.SelectedCells:
                            range = JianV41CommandHanlders.BuildRange.Selected;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(command.FillRange));
                    }
                    JianV41CommandHanlders.BuildProjectData(range, command.Cell, jian
                        , true, command.GetPassPercentFunc
                        , command.CheckRecordFormatContent
                        , command.RandomDecimalDigits, command.Less2RandomDecimalDigits, command.UnPassRandomNumberShowTag
                        , command.RandomFailNumberIcon
                        , command.JianCheckRecordAllCapacityFormat
                        , command.JianCheckResultFormat
                        , true);
                }
            }
            else if (JianTFUtils.IsJian(command.Cell))
            {
                var jian = JianTFUtils.GetJian(command.Cell);
                JianTFCommandHanlders.BuildRange range;
                switch (command.FillRange)
                {
                    case RandomFillingRangeType.All:
                        range = JianTFCommandHanlders.BuildRange.Full;
                        break;
                    case RandomFillingRangeType.HasValueCells:
                        range = JianTFCommandHanlders.BuildRange.HasContext;
                        break;
                    case RandomFillingRangeType.SelectedCells:
                        range = JianTFCommandHanlders.BuildRange.Selected;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(command.FillRange));
                }
                JianTFCommandHanlders.BuildProjectData(range, command.Cell, jian
                    , true, command.TFCheckRecordFormatContent
                    , command.GetTFPrimaryProjectQualifiedPercentFunc
                    , command.GetTFCommonProjectQualifiedPercentFunc);
            }
        }

        /// <summary>
        /// No random options are involved; only the reflected test model types run.
        /// </summary>
        public void Handle(FillTestNumberCommand command)
        {
            ExecuteTestFormula(command.Cell);
        }

        /// <summary>
        /// Recomputes statistics over the existing values without generating new ones, then
        /// refreshes the average pass rate once. A SinglePingDing formula always updates its area
        /// using its allowed min and max. A MultiplePingDing formula updates only when the link's
        /// own cell is typed MultiplePingDingValue and is in editing status. Both kinds go through
        /// SinglePingDingModel.UpdateStatInfo.
        /// </summary>
        public void Handle(UpdateRandomStatInfoCommand command)
        {
            var cell = command.Cell;
            var items = LinkUtils.GetCellLinkModels(cell);
            foreach (var item in items)
            {
                if (!CollectionUtils.HasLength(item.Formula))
                {
                    continue;
                }
                foreach (var formulaString in item.Formula)
                {
                    var model = Analyzer.AnalyzeModel(formulaString);
                    if (model == null)
                    {
                        continue;
                    }
                    if (model is SinglePingDingModel)
                    {
                        var singlePingDingModel = (SinglePingDingModel) model;
                        CellArea area = new CellArea()
                        {
                            Sheet = singlePingDingModel.Sheet
                            ,StartCol = singlePingDingModel.StartCol
                            ,StartRow = singlePingDingModel.StartRow
                            ,EndCol = singlePingDingModel.EndCol
                            ,EndRow = singlePingDingModel.EndRow
                        };
                        SinglePingDingModel.UpdateStatInfo(cell, area, singlePingDingModel.AllowMinValue, singlePingDingModel.AllowMaxValue
                            , command.PassRateDecimalDigits, false);
                    }
                    else if (model is MultiplePingDingModel)
                    {
                        // The type and editing checks use the link's own position, while the
                        // update covers the area named inside the model.
                        var inputType = CellUtils.GetCellType(cell, item.Col, item.Row, item.Sheet);
                        if (inputType == CellType.MultiplePingDingValue)
                        {
                            var isEditing = CellUtils.GetCheckStatusInEditing(cell, item.Col, item.Row, item.Sheet);
                            if (isEditing)
                            {
                                var multiplePingDingModel = (MultiplePingDingModel)model;
                                CellArea area = new CellArea()
                                {
                                    Sheet = multiplePingDingModel.Sheet
                                    , StartCol = multiplePingDingModel.StartCol
                                    , StartRow = multiplePingDingModel.StartRow
                                    , EndCol = multiplePingDingModel.EndCol
                                    , EndRow = multiplePingDingModel.EndRow
                                };
                                SinglePingDingModel.UpdateStatInfo(cell, area, multiplePingDingModel.AllowMinValue, multiplePingDingModel.AllowMaxValue
                                    , command.PassRateDecimalDigits, false);
                            }
                        }
                    }
                }
            }
            SinglePingDingModel.UpdateAveratePassRate(cell, command.PassRateDecimalDigits);
        }

        /// <summary>
        /// Writes the average of the individual pass rates into the average cell, both found by
        /// cell-variable names. The target is looked up under "平均合格率位置[0]", then "平均合格率[]". The
        /// sources are those cells whose name starts with "合格率位置[0]", or else "0&amp;合格率[". If the
        /// target or every source is missing, the method returns with nothing changed.
        /// </summary>
        public void Handle(UpdatePZHGLCommand command)
        {
            var cell = command.Cell;
            var averatePassRatePosition = CellUtils.GetCellPositionByCellVar(cell, "平均合格率位置[0]");
            if (averatePassRatePosition == null)
            {
                averatePassRatePosition = CellUtils.GetCellPositionByCellVar(cell, "平均合格率[]");
                if (averatePassRatePosition == null)
                {
                    return;
                }
            }
            var positions = CellUtils.GetCellPositionsByCellVarNamePrefix(cell, "合格率位置[0]");
            if (!(positions?.Count > 0))
            {
                positions = CellUtils.GetCellPositionsByCellVarNamePrefix(cell, "0&合格率[");
                if (!(positions?.Count > 0))
                {
                    return;
                }
            }
            int count = 0;
            double amountValue = 0.0;
            foreach (var position in positions)
            {
                // '%' is trimmed from both ends first and whitespace second, so "90% " and "90%"
                // both reduce to "90".
                var str = CellUtils.GetCellString(cell, position)?.Trim("%".ToCharArray())?.Trim();
                if (!string.IsNullOrEmpty(str))
                {
                    double value;
                    // double.TryParse uses the current culture. Values that do not parse are
                    // skipped and are not counted.
                    if (double.TryParse(str, out value))
                    {
                        count++;
                        amountValue += value;
                    }
                }
            }
            if (count > 0)
            {
                // The format shows 0 to 3 decimals to match PassRateDecimalDigits. Any other digit
                // count falls back to "0", a whole number.
                var format = "0";
                
                    if (command.PassRateDecimalDigits == 0)
                    {
                        format = "0";    
                    }
                    else if (command.PassRateDecimalDigits == 1)
                    {
                        format = "0.0";    
                    }
                    else if (command.PassRateDecimalDigits == 2)
                    {
                        format = "0.00";    
                    }
                    else if (command.PassRateDecimalDigits == 3)
                    {
                        format = "0.000";    
                    }
                    else
                    {
                        format = "0";
                    }
                

                // For example, "90%", "95.5%" and an empty cell give count 2 and sum 185.5, so the
                // average is 92.75. With 1 digit, Math.Round rounds the midpoint to even, giving
                // 92.8 and the text "92.8%". With 0 digits the result is "93%".
                var allPassRatePercentsByString = amountValue/count;
                if (command.PassRateDecimalDigits == 0)
                {
                    allPassRatePercentsByString = Math.Round(allPassRatePercentsByString);
                }
                else
                {
                    allPassRatePercentsByString = Math.Round(allPassRatePercentsByString, command.PassRateDecimalDigits);
                }
                CellUtils.SetCellString(cell, averatePassRatePosition, allPassRatePercentsByString.ToString(format) + "%");
            }
            else
            {
                // When no source holds a number, the average cell is cleared.
                CellUtils.SetCellString(cell, averatePassRatePosition, (string)null);
            }
        }

        /// <summary>
        /// Writes Capacity, or an empty string when it is null, into the single cell named
        /// "检验批容量[]". If no cell has that name, nothing is written.
        /// </summary>
        public void Handle(FillCapacityCommand command)
        {
            var cell = command.Cell;
            var pos = CellUtils.GetCellPositionByCellVar(cell, "检验批容量[]");
            if (pos != null)
            {
                CellUtils.SetCellString(cell, pos, command.Capacity ?? string.Empty);
            }
        }
    }
}
