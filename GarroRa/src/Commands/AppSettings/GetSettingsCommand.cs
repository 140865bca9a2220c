using NY.Common.Bus;
using BraroRia.Models;

namespace GarroRa.Commands.AppSettings
{
    /// <summary>
    /// 获取配置文件命令
    /// </summary>
    internal class GetSettingsCommand : Command
    {
        /// <summary>
        /// The empty constructor leaves ReturnSetting null until a handler fills it in.
        /// </summary>
        public GetSettingsCommand()
        {
        }

        /// <summary>
        /// 返回值
        /// </summary>
        public Setting ReturnSetting { get; set; }

        /// <summary>
        /// A full snapshot of the settings: every value is non-nullable except IsCopyBy, unlike
        /// SaveSettingsCommand, where nearly all are nullable.
        /// </summary>
        public class Setting
        {
            /// <summary>
            /// Print in a single color.
            /// </summary>
            public bool SigleColorPrint { get; set; }

            /// <summary>
            /// Center the content when printing.
            /// </summary>
            public bool CenterPrint { get; set; }

            /// <summary>
            /// 自动填充表号
            /// </summary>
            public bool AutoFillTableNumber { get; set; }

            /// <summary>
            /// 自动填充当前日期和时间
            /// </summary>
            public bool AutoFillCurrentDataTime { get; set; }

            /// <summary>
            /// 自动填充流水号
            /// </summary>
            public bool AutoFillRandom { get; set; }

            /// <summary>
            /// 输出pdf二维码
            /// </summary>
            public bool AutoAddQrCodeToPdf { get; set; }

            /// <summary>
            /// 输出打印二维码
            /// </summary>
            public bool AutoAddQrCodeToPrint { get; set; }

            /// <summary>
            /// 检验记录格式
            /// </summary>
            public string JianCheckRecordFormat { get; set; }

            /// <summary>
            /// TF检验记录格式
            /// </summary>
            public string JianTFCheckRecordFormat { get; set; }

            /// <summary>
            /// A record format string that pairs with JianCheckRecordFormat.
            /// </summary>
            public string JianCheckRecordAllCapacityFormat { get; set; }

            /// <summary>
            /// 检验结果格式
            /// </summary>
            public string JianCheckResultFormat { get; set; }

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
            public bool OriginalRecordNumberCellSplited { get; set; }

            /// <summary>
            /// 原始记录输出模式
            /// </summary>
            public BraroRia.Models.YuanSameProjectOutputMode OriginalRecordSameProjectOutputMode { get; set; }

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
            public int RandomDecimalDigits { get; set; }

            /// <summary>
            /// 随机数小于2保留小数位数
            /// </summary>
            public int RandomLess2DecimalDigits { get; set; }

            /// <summary>
            /// 随机区间起始
            /// </summary>
            public int RandomPassPercentStart { get; set; }

            /// <summary>
            /// 随机区间末端
            /// </summary>
            public int RandomPassPercentEnd { get; set; }

            /// <summary>
            /// 合格率小数位数
            /// </summary>
            public int PassRateDecimalDigits { get; set; }

            /// <summary>
            /// TF抽检主控项目的合格率区间起始
            /// </summary>
            public int TFPrimaryProjectRandomQualifiedPercentStart { get; set; }

            /// <summary>
            /// TF抽检主控项目的合格率区间末端
            /// </summary>
            public int TFPrimaryProjectRandomQualifiedPercentEnd { get; set; }

            /// <summary>
            /// TF抽检一般项目的合格率区间起始
            /// </summary>
            public int TFCommonProjectRandomQualifiedPercentStart { get; set; }

            /// <summary>
            /// TF抽检一般项目的合格率区间末端
            /// </summary>
            public int TFCommonProjectRandomQualifiedPercentEnd { get; set; }

            /// <summary>
            /// 小数位数
            /// </summary>
            public int DecimalPoint { get; set; }

            /// <summary>
            /// 不合格数字标识
            /// </summary>
            public int FailNumberIcon { get; set; }

            /// <summary>
            /// A multiple used for values that do not pass.
            /// </summary>
            public double NoPassMultiple { get; set; }

            /// <summary>
            /// Nullable even in this snapshot, so a handler may leave it unset; callers must handle
            /// null.
            /// </summary>
            public bool? IsCopyBy { get; set; }
        }
    }
}
