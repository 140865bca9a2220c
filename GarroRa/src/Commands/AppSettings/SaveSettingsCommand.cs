using NY.Common.Bus;
using BraroRia.Models;

namespace GarroRa.Commands.AppSettings
{
    /// <summary>
    /// 修改系统保存文件命令
    /// </summary>
    internal class SaveSettingsCommand : Command
    {
        /// <summary>
        /// Every field starts null; the nullable types let a handler tell "not given" apart from
        /// false or zero.
        /// </summary>
        public SaveSettingsCommand()
        {
        }

        /// <summary>
        /// Null leaves the current value as it is; this holds for every nullable field here.
        /// </summary>
        public bool? SigleColorPrint { get; set; }

        public bool? CenterPrint { get; set; }

        /// <summary>
        /// 自动填充表号
        /// </summary>
        public bool? AutoFillTableNumber { get; set; }

        /// <summary>
        /// 自动填充当前日期和时间
        /// </summary>
        public bool? AutoFillCurrentDataTime { get; set; }

        /// <summary>
        /// 自动填充流水号
        /// </summary>
        public bool? AutoFillRandom { get; set; }

        /// <summary>
        /// 输出pdf二维码
        /// </summary>
        public bool? AutoAddQrCodeToPdf { get; set; }

        /// <summary>
        /// 输出打印二维码
        /// </summary>
        public bool? AutoAddQrCodeToPrint { get; set; }

        /// <summary>
        /// 检验记录格式
        /// </summary>
        public string JianCheckRecordFormat { get; set; }

        /// <summary>
        /// 检验结果格式
        /// </summary>
        public string JianCheckResultFormat { get; set; }

        /// <summary>
        /// TF检验记录格式
        /// </summary>
        public string JianTFCheckRecordFormat { get; set; }

        /// <summary>
        /// 检验记录格式
        /// </summary>
        public string JianCheckRecordAllCapacityFormat { get; set; }

        /// <summary>
        /// 原检验情况格式
        /// </summary>
        public string YuanCheckSituationFormat { get; set; }

        /// <summary>
        /// 原始记录表格选择
        /// </summary>
        public string OriginalRecordTable { get; set; }

        /// <summary>
        /// 原始记录编号分格
        /// </summary>
        public bool? OriginalRecordNumberCellSplited { get; set; }


        /// <summary>
        /// 原始记录输出模式
        /// </summary>
        public YuanSameProjectOutputMode? OriginalRecordSameProjectOutputMode { get; set; }

        /// <summary>
        /// 归集模板表格字体
        /// </summary>
        public string TableFont { get; set; }

        /// <summary>
        /// 用户自定义字体
        /// </summary>
        public string UserFont { get; set; }

        /// <summary>
        /// 随机小数位数
        /// </summary>
        public int? RandomDecimalDigits { get; set; }

        /// <summary>
        /// 随机数小于2保留小数位数
        /// </summary>
        public int? RandomLess2DecimalDigits { get; set; }

        /// <summary>
        /// 随机区间起始
        /// </summary>
        public int? RandomPassPercentStart { get; set; }

        /// <summary>
        /// 随机区间末端
        /// </summary>
        public int? RandomPassPercentEnd { get; set; }

        /// <summary>
        /// 合格率小数位数
        /// </summary>
        public int? PassRateDecimalDigits { get; set; }

        /// <summary>
        /// TF抽检主控项目的合格率区间起始
        /// </summary>
        public int? TFPrimaryProjectRandomQualifiedPercentStart { get; set; }

        /// <summary>
        /// TF抽检主控项目的合格率区间末端
        /// </summary>
        public int? TFPrimaryProjectRandomQualifiedPercentEnd { get; set; }

        /// <summary>
        /// TF抽检一般项目的合格率区间起始
        /// </summary>
        public int? TFCommonProjectRandomQualifiedPercentStart { get; set; }

        /// <summary>
        /// TF抽检一般项目的合格率区间末端
        /// </summary>
        public int? TFCommonProjectRandomQualifiedPercentEnd { get; set; }

        /// <summary>
        /// 小数位数
        /// </summary>
        public int? DecimalPoint { get; set; }

        /// <summary>
        /// 不合格数字标识
        /// </summary>
        public int? FailNumberIcon { get; set; }

        /// <summary>
        /// Null means keep the current multiple.
        /// </summary>
        public double? NoPassMultiple { get; set; }

        /// <summary>
        /// Nullable here, just as it is in GetSettingsCommand.Setting.
        /// </summary>
        public bool? IsCopyBy { get; set; }

    }
}
