/*
 * Declares the commands for filling shared parts of a table: link contents, part names,
 * report-form information, serial numbers, dates, random measured values, test-block statistics,
 * pass-rate recalculation and capacity. Each command only carries data: the target AxCell plus the
 * inputs a handler needs. Callers supply project data through XFunc delegates or ready-made
 * settings objects from BraroRia.BaoYan. Most commands use settable properties. FillRandomCommand,
 * UpdateRandomStatInfoCommand and UpdatePZHGLCommand take their inputs through constructors and
 * expose them read-only; only MultiplePingDingPosition can still be set after construction.
 */
using System;
using AxCELL50LibU;
using BraroRia.BaoYan;
using BraroRia.Formulas;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.Common
{
    /// <summary>
    /// 填写联动默认内容（a* 与 d1* 联动）
    /// </summary>
    public class FillLinkDefaultContentCommand : Command
    {
        public AxCell Cell { get; set; }
        /// <summary>
        /// AllFill and LimitedSheet are independent inputs; the nullable LimitedSheet lets a caller
        /// leave the sheet unspecified.
        /// </summary>
        public bool AllFill { get; set; }
        public int? LimitedSheet { get; set; }
        /// <summary>
        /// 联动编码 -> 第一个值
        /// </summary>
        public XFunc<string, string> GetLinkFirstValueFunc { get; set; }
    }

    /// <summary>
    /// 向指定联动编码的格子写入内容
    /// </summary>
    public class FillLinkContentCommand : Command
    {
        public AxCell Cell { get; set; }
        public string LinkCode { get; set; }
        /// <summary>
        /// This is the text to write into the cells carrying LinkCode.
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// 填写部位（e3、e12、e902）
    /// </summary>
    public class FillPartNameCommand : Command
    {
        public AxCell Cell { get; set; }
        public string PartName { get; set; }
        public XFunc<string> GetProjectInfoFbfxBuZiName { get; set; }
        /// <summary>
        /// This has the same type that BydWorkNameDataSettings.GetBaoYanSettingFromCell returns,
        /// and that method yields null when the table holds no e902 settings.
        /// </summary>
        public BydWorkNameDataSettings PrimaryWorkNameDataSettingsModel { get; set; }
    }

    /// <summary>
    /// 新建主表时填写表头信息
    /// </summary>
    public class FillInfoForCreatePrimaryTableCommand : Command
    {
        public AxCell Cell { get; set; }
        public string PartName { get; set; }
        public XFunc<string> GetProjectInfoFbfxName { get; set; }
        public XFunc<string> GetProjectInfoFbfxBuZiName { get; set; }
        public XFunc<string> GetProjectInfoFbfxNumber { get; set; }
        /// <summary>
        /// All three project-info values come through delegates, while the part name is passed
        /// directly.
        /// </summary>
        public BydWorkNameDataSettings PrimaryWorkNameDataSettingsModel { get; set; }
    }

    /// <summary>
    /// 填写报验单信息（按表格中保存的报验设置）
    /// </summary>
    public class FillBaoYanInfoCommand : Command
    {
        public AxCell Cell { get; set; }
        public XFunc<string> GetTableNameFunc { get; set; }
        public XFunc<string> GetPartFunc { get; set; }
        /// <summary>
        /// FillTableTitle is a separate switch from TableTitle, so a title string can be carried
        /// without being applied.
        /// </summary>
        public bool FillTableTitle { get; set; }
        public string TableTitle { get; set; }
    }

    /// <summary>
    /// 填写报验单信息（不读取报验设置）
    /// </summary>
    public class FillBaoYanInfo2Command : Command
    {
        /// <summary>
        /// This has exactly the same properties as FillBaoYanInfoCommand; only the type differs.
        /// </summary>
        public AxCell Cell { get; set; }
        public XFunc<string> GetTableNameFunc { get; set; }
        public XFunc<string> GetPartFunc { get; set; }
        public bool FillTableTitle { get; set; }
        public string TableTitle { get; set; }
    }

    /// <summary>
    /// 按报验单表名、工程名设置填写
    /// </summary>
    public class FillBydInfoCommand : Command
    {
        public AxCell Cell { get; set; }
        /// <summary>
        /// Each settings object comes from its own cell variable, and either may be null when the
        /// table holds none.
        /// </summary>
        public BydTableNameDataSettings BydTableNameDataSettingsModel { get; set; }
        public BydWorkNameDataSettings BydWorkNameDataSettingsModel { get; set; }
        public bool FillTableTitle { get; set; }
        public string TableTitle { get; set; }
    }

    /// <summary>
    /// 由表格数据生成报验单默认设置
    /// </summary>
    public class CreateBydDefaultDataSettingsViaDataCommand : Command
    {
        public DefaultDataFromParm ParamModel { get; set; }
        /// <summary>
        /// ResultModel holds one settings object of each kind, the same pair
        /// CreateBydEmptyDataSettings can build for the e902 and e901 link codes.
        /// </summary>
        public ResultModel ReturnResult { get; set; }

        public class DefaultDataFromParm
        {
            public AxCell Cell { get; set; }
            /// <summary>
            /// These two strings are the inputs that
            /// BydWorkNameDataSettings.ConfirmWorkNameSettingFormType takes, where an empty part
            /// name selects the table-name form.
            /// </summary>
            public string PartNameFromInfo { get; set; }
            public string FbfxNameFromInfo { get; set; }
        }

        public class ResultModel
        {
            public BydWorkNameDataSettings BydWorkNameDataSettings { get; set; }
            public BydTableNameDataSettings BydTableNameDataSettings { get; set; }
        }
    }

    /// <summary>
    /// 填写流水号
    /// </summary>
    public class FillSerialNumberCommand : Command
    {
        public AxCell Cell { get; set; }
        /// <summary>
        /// Nullable, so the command can be sent without a serial number.
        /// </summary>
        public int? SerialNumber { get; set; }
    }

    /// <summary>
    /// 填写日期（e1）
    /// </summary>
    public class FillDateTimeCommand : Command
    {
        public AxCell Cell { get; set; }
        public DateTime? DateTime { get; set; }
        public int? LimitedSheet { get; set; }
        /// <summary>
        /// A settable int next to the inputs, named as the slot for a fill count.
        /// </summary>
        public int ReturnFillAmount { get; set; }
    }

    /// <summary>
    /// 填写报验日期（e13、edw001001001001）
    /// </summary>
    public class FillBaoYanDateTimeCommand : Command
    {
        public AxCell Cell { get; set; }
        public DateTime? DateTime { get; set; }
        public int ReturnFillAmount { get; set; }
    }

    /// <summary>
    /// 生成随机数
    /// </summary>
    public class FillRandomCommand : Command
    {
        /// <summary>
        /// jianCheckResultFormat is the only optional parameter, which is why it comes last, and it
        /// defaults to null.
        /// </summary>
        public FillRandomCommand(AxCell cell, RandomFillingRangeType fillRange, XFunc<int> getPassPercentFunc
            , int randomDecimalDigits, int less2RandomDecimalDigits, int passRateDecimalDigits
            , string checkRecordFormatContent, bool unPassRandomNumberShowTag, string tfCheckRecordFormatContent
            , XFunc<int> getTFPrimaryProjectQualifiedPercentFunc, XFunc<int> getTFCommonProjectQualifiedPercentFunc
            , RandomFailNumberIconType randomFailNumberIcon, double noPassMultiple
            , string jianCheckRecordAllCapacityFormat, string jianCheckResultFormat = null)
        {
            // The properties below are getter-only, so this constructor is the only place they can
            // be assigned.
            Cell = cell;
            FillRange = fillRange;
            GetPassPercentFunc = getPassPercentFunc;
            RandomDecimalDigits = randomDecimalDigits;
            Less2RandomDecimalDigits = less2RandomDecimalDigits;
            PassRateDecimalDigits = passRateDecimalDigits;
            CheckRecordFormatContent = checkRecordFormatContent;
            UnPassRandomNumberShowTag = unPassRandomNumberShowTag;
            TFCheckRecordFormatContent = tfCheckRecordFormatContent;
            GetTFPrimaryProjectQualifiedPercentFunc = getTFPrimaryProjectQualifiedPercentFunc;
            GetTFCommonProjectQualifiedPercentFunc = getTFCommonProjectQualifiedPercentFunc;
            RandomFailNumberIcon = randomFailNumberIcon;
            NoPassMultiple = noPassMultiple;
            JianCheckRecordAllCapacityFormat = jianCheckRecordAllCapacityFormat;
            JianCheckResultFormat = jianCheckResultFormat;
        }

        public AxCell Cell { get; }
        public RandomFillingRangeType FillRange { get; }
        public XFunc<int> GetPassPercentFunc { get; }
        public int RandomDecimalDigits { get; }
        public int Less2RandomDecimalDigits { get; }
        public int PassRateDecimalDigits { get; }
        public string CheckRecordFormatContent { get; }
        public bool UnPassRandomNumberShowTag { get; }
        public string TFCheckRecordFormatContent { get; }
        public XFunc<int> GetTFPrimaryProjectQualifiedPercentFunc { get; }
        public XFunc<int> GetTFCommonProjectQualifiedPercentFunc { get; }
        public RandomFailNumberIconType RandomFailNumberIcon { get; }
        /// <summary>
        /// RandomExecuteParameter has a same-named value, which MultiplePingDingModel passes on as
        /// OverweightMultiples.
        /// </summary>
        public double NoPassMultiple { get; }
        public string JianCheckRecordAllCapacityFormat { get; }
        public string JianCheckResultFormat { get; }
        /// <summary>
        /// 勾选的多评定格子（只生成该格子的多评定区域）
        /// </summary>
        public CellPosition MultiplePingDingPosition { get; set; }
    }

    /// <summary>
    /// 生成试块统计数据
    /// </summary>
    public class FillTestNumberCommand : Command
    {
        public AxCell Cell { get; set; }
    }

    /// <summary>
    /// 重新统计各评定区域的合格率
    /// </summary>
    public class UpdateRandomStatInfoCommand : Command
    {
        /// <summary>
        /// Both values are fixed at construction, and the command exposes no setters.
        /// </summary>
        public UpdateRandomStatInfoCommand(AxCell cell, int passRateDecimalDigits)
        {
            Cell = cell;
            PassRateDecimalDigits = passRateDecimalDigits;
        }

        public AxCell Cell { get; }
        public int PassRateDecimalDigits { get; }
    }

    /// <summary>
    /// 更新平均合格率
    /// </summary>
    public class UpdatePZHGLCommand : Command
    {
        /// <summary>
        /// This has the same shape as UpdateRandomStatInfoCommand: a cell and a pass-rate
        /// precision, both read-only.
        /// </summary>
        public UpdatePZHGLCommand(AxCell cell, int passRateDecimalDigits)
        {
            Cell = cell;
            PassRateDecimalDigits = passRateDecimalDigits;
        }

        public AxCell Cell { get; }
        public int PassRateDecimalDigits { get; }
    }

    /// <summary>
    /// 填写检验批容量
    /// </summary>
    public class FillCapacityCommand : Command
    {
        public AxCell Cell { get; set; }
        public string Capacity { get; set; }
    }
}
