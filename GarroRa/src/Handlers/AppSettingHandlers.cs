/*
 * Keeps the application settings in memory for the life of the handler instance. The constructor
 * loads them once, either from a JSON settings file or from built-in defaults. On load, empty
 * format strings, a zero NoPassMultiple and a null IsCopyBy are filled from the defaults, and the
 * two TF percentage ranges are clamped to fixed bounds. GetSettingsCommand copies the current
 * values into a new Setting object. SaveSettingsCommand lays the non-null command fields over the
 * current values, sends the matching number format through ChangePercisionCommand, and writes the
 * merged settings back to the file. When ClientLoginType.ReadOnly is set, a save changes nothing.
 */
using Newtonsoft.Json;
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.Utils;
using BraroRia.Commands.Jians;
using BraroRia.Models;
using GarroRa.Commands.AppSettings;
using GarroRa.Utils;
using System.IO;
using System.Text;

namespace GarroRa.Handlers
{
    /// <summary>
    /// SettingsCommand 处理类处理程序
    /// </summary>
    class AppSettingHandlers :
        ICommandHandler<GetSettingsCommand>,
        ICommandHandler<SaveSettingsCommand>
    {
        /// <summary>
        /// Primary-project range bounds: on load both ends are forced into 95..98 inclusive; the
        /// default range uses exactly these bounds.
        /// </summary>
        private const int TFPrimaryProjectQualifiedMax = 98;
        private const int TFPrimaryProjectQualifiedMin = 95;
        /// <summary>
        /// Common-project range bounds: on load both ends are forced into 85..94 inclusive; these
        /// also match the default range.
        /// </summary>
        private const int TFCommonProjectQualifiedMax = 94;
        private const int TFCommonProjectQualifiedMin = 85;

        /// <summary>
        /// Used only by the save handler, to send the new number format to other handlers.
        /// </summary>
        ICommandSender _commandSender;
        IEventPublisher _eventPublisher;
        ILogFactory _logFactory;

        /// <summary>
        /// The current settings. A save replaces this object with a new one instead of editing it.
        /// When no settings file exists it points at the _defaultData instance itself.
        /// </summary>
        DataModel _data;
        //缺省值
        DataModel _defaultData = new DataModel
        {
            AutoFillCurrentDataTime = false,
            AutoFillRandom = true,
            AutoFillTableNumber = true,
            AutoAddQrCodeToPdf = false,
            AutoAddQrCodeToPrint = false,
            JianCheckRecordFormat = "抽查{总数}处，合格{合格数}处",
            JianTFCheckRecordFormat = "抽查{总数}处，合格{合格数}处",
            JianCheckRecordAllCapacityFormat = "0|全|全|√|√",
            JianCheckResultFormat = "0|√|√|符合要求|合格",
            YuanCheckSituationFormat = "0|符合要求|合格|合格|符合要求",
            CenterPrint = true,
            SigleColorPrint = true,
            RandomDecimalDigits = 0,
            RandomLess2DecimalDigits = 1,
            RandomPassPercentStart = 80,
            RandomPassPercentEnd = 100,
            PassRateDecimalDigits = 0,
            TFPrimaryProjectRandomQualifiedPercentStart = 95,
            TFPrimaryProjectRandomQualifiedPercentEnd = 98,
            TFCommonProjectRandomQualifiedPercentStart = 85,
            TFCommonProjectRandomQualifiedPercentEnd = 94,
            OriginalRecordNumberCellSplited = false,
            OriginalRecordSameProjectOutputMode = default(YuanSameProjectOutputMode),
            OriginalRecordTable = null,
            DecimalPoint = 0,
            FailNumberIcon = 0,
            NoPassMultiple = 1.5,
            IsCopyBy = true
        };

        /// <summary>
        /// 构造函数
        /// </summary>
        public AppSettingHandlers(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _logFactory = logFactory;

            // If the file is missing, the defaults are used as they are, without the checks below;
            // they already fall inside every bound.
            var file = PathUtils.GetAppSettingsFilePath();
            if (!File.Exists(file))
                _data = _defaultData;
            else
            {
                string txt = File.ReadAllText(file, Encoding.UTF8);
                // JSON that deserializes to null falls back to the defaults. Properties missing
                // from the JSON are left at their type defaults (false, 0, null) rather than the
                // _defaultData values. That is why the checks below fill in selected fields.
                _data = JsonConvert.DeserializeObject<DataModel>(txt) ?? _defaultData;
                if (string.IsNullOrEmpty(_data.JianTFCheckRecordFormat))
                {
                    _data.JianTFCheckRecordFormat = _defaultData.JianTFCheckRecordFormat;
                }
                //项目合格百分比 检验合格百分比
                if (_data.TFPrimaryProjectRandomQualifiedPercentEnd > TFPrimaryProjectQualifiedMax ||
    _data.TFPrimaryProjectRandomQualifiedPercentEnd < TFPrimaryProjectQualifiedMin)
                {
                    // Any end value outside 95..98 is reset to the upper bound, including values
                    // that are too low: 100 becomes 98, and 90 also becomes 98.
                    _data.TFPrimaryProjectRandomQualifiedPercentEnd = TFPrimaryProjectQualifiedMax;
                }
                if (_data.TFPrimaryProjectRandomQualifiedPercentStart > TFPrimaryProjectQualifiedMax ||
     _data.TFPrimaryProjectRandomQualifiedPercentStart < TFPrimaryProjectQualifiedMin)
                {
                    // Any start value outside 95..98 is reset to the lower bound: 99 becomes 95.
                    _data.TFPrimaryProjectRandomQualifiedPercentStart = TFPrimaryProjectQualifiedMin;
                }
                // Both ends are now inside the bounds; lowering start to end guarantees start <=
                // end. For example, start 97 and end 96 become 96..96.
                if (_data.TFPrimaryProjectRandomQualifiedPercentStart > _data.TFPrimaryProjectRandomQualifiedPercentEnd)
                {
                    _data.TFPrimaryProjectRandomQualifiedPercentStart = _data.TFPrimaryProjectRandomQualifiedPercentEnd;
                }


                if (_data.TFCommonProjectRandomQualifiedPercentEnd > TFCommonProjectQualifiedMax ||
    _data.TFCommonProjectRandomQualifiedPercentEnd < TFCommonProjectQualifiedMin)
                {
                    // Same rule for the common range: an end outside 85..94 becomes 94, whether it
                    // was too high or too low.
                    _data.TFCommonProjectRandomQualifiedPercentEnd = TFCommonProjectQualifiedMax;
                }
                if (_data.TFCommonProjectRandomQualifiedPercentStart > TFCommonProjectQualifiedMax ||
     _data.TFCommonProjectRandomQualifiedPercentStart < TFCommonProjectQualifiedMin)
                {
                    // A start outside 85..94 becomes 85.
                    _data.TFCommonProjectRandomQualifiedPercentStart = TFCommonProjectQualifiedMin;
                }
                if (_data.TFCommonProjectRandomQualifiedPercentStart > _data.TFCommonProjectRandomQualifiedPercentEnd)
                {
                    // Keeps start <= end for the common range: start 93 with end 90 becomes
                    // 90..90.
                    _data.TFCommonProjectRandomQualifiedPercentStart = _data.TFCommonProjectRandomQualifiedPercentEnd;
                }

                if (string.IsNullOrEmpty(_data.JianCheckRecordAllCapacityFormat))
                {
                    // An empty string counts as unset, the same as a missing value.
                    _data.JianCheckRecordAllCapacityFormat = _defaultData.JianCheckRecordAllCapacityFormat;
                }
                if (string.IsNullOrEmpty(_data.JianCheckResultFormat))
                {
                    _data.JianCheckResultFormat = _defaultData.JianCheckResultFormat;
                }
                if (string.IsNullOrEmpty(_data.YuanCheckSituationFormat))
                {
                    _data.YuanCheckSituationFormat = _defaultData.YuanCheckSituationFormat;
                }
                // Zero is treated as unset, so a saved NoPassMultiple of 0 comes back as 1.5 after
                // the next load.
                if(_data.NoPassMultiple==0)
                {
                    _data.NoPassMultiple = _defaultData.NoPassMultiple;
                }
                // IsCopyBy is nullable only so a missing value can be told apart from false; when
                // it is missing, it becomes true.
                _data.IsCopyBy = _data.IsCopyBy != null ? _data.IsCopyBy : _defaultData.IsCopyBy;
            }
         }

        /// <summary>
        /// 获取设置项事件
        /// </summary>
        public void Handle(GetSettingsCommand command)
        {
            // Returns a copy of the current values. The range clamping happens only at load, so
            // values saved since then are returned exactly as given, even if they fall outside the
            // bounds.
            command.ReturnSetting = new GetSettingsCommand.Setting
            {
                CenterPrint = _data.CenterPrint,
                AutoFillCurrentDataTime = _data.AutoFillCurrentDataTime,
                AutoFillRandom = _data.AutoFillRandom,
                AutoFillTableNumber = _data.AutoFillTableNumber,
                AutoAddQrCodeToPdf = _data.AutoAddQrCodeToPdf,
                AutoAddQrCodeToPrint = _data.AutoAddQrCodeToPrint,
                JianCheckRecordFormat = _data.JianCheckRecordFormat,
                JianTFCheckRecordFormat = _data.JianTFCheckRecordFormat,
                OriginalRecordTable = _data.OriginalRecordTable,
                OriginalRecordNumberCellSplited = _data.OriginalRecordNumberCellSplited,
                OriginalRecordSameProjectOutputMode = _data.OriginalRecordSameProjectOutputMode,
                PassRateDecimalDigits = _data.PassRateDecimalDigits,
                RandomDecimalDigits = _data.RandomDecimalDigits,
                RandomLess2DecimalDigits = _data.RandomLess2DecimalDigits,
                RandomPassPercentEnd = _data.RandomPassPercentEnd,
                RandomPassPercentStart = _data.RandomPassPercentStart,
                SigleColorPrint = _data.SigleColorPrint,
                //项目合格百分比
                TFPrimaryProjectRandomQualifiedPercentStart = _data.TFPrimaryProjectRandomQualifiedPercentStart,
                TFPrimaryProjectRandomQualifiedPercentEnd = _data.TFPrimaryProjectRandomQualifiedPercentEnd,
                //检验合格百分比
                TFCommonProjectRandomQualifiedPercentStart = _data.TFCommonProjectRandomQualifiedPercentStart,
                TFCommonProjectRandomQualifiedPercentEnd = _data.TFCommonProjectRandomQualifiedPercentEnd,
                DecimalPoint = _data.DecimalPoint,//小数点位数
                FailNumberIcon = _data.FailNumberIcon,
                JianCheckRecordAllCapacityFormat = _data.JianCheckRecordAllCapacityFormat,
                JianCheckResultFormat = _data.JianCheckResultFormat,
                YuanCheckSituationFormat = _data.YuanCheckSituationFormat,
                NoPassMultiple = _data.NoPassMultiple,
                TableFont = _data.TableFont,
                UserFont = _data.UserFont,
                IsCopyBy = _data.IsCopyBy
            };
        }

        /// <summary>
        /// 保存设置项事件
        /// </summary>
        public void Handle(SaveSettingsCommand command)
        {
           
            // For a read-only client the save is skipped without an exception: no state change, no
            // precision command and no file write.
            if (!ClientLoginType.ReadOnly)
            {
                // Each null command field keeps the current value, so a command can update only
                // some settings. It also means a command cannot set a string setting back to null.
                this._data = new DataModel
                {
                    CenterPrint = command.CenterPrint ?? _data.CenterPrint,
                    AutoFillCurrentDataTime = command.AutoFillCurrentDataTime ?? _data.AutoFillCurrentDataTime,
                    AutoFillRandom = command.AutoFillRandom ?? _data.AutoFillRandom,
                    AutoFillTableNumber = command.AutoFillTableNumber ?? _data.AutoFillTableNumber,
                    AutoAddQrCodeToPdf = command.AutoAddQrCodeToPdf ?? _data.AutoAddQrCodeToPdf,
                    AutoAddQrCodeToPrint = command.AutoAddQrCodeToPrint ?? _data.AutoAddQrCodeToPrint,
                    JianCheckRecordFormat = command.JianCheckRecordFormat ?? _data.JianCheckRecordFormat,
                    JianTFCheckRecordFormat = command.JianTFCheckRecordFormat ?? _data.JianTFCheckRecordFormat,
                    OriginalRecordTable = command.OriginalRecordTable ?? _data.OriginalRecordTable,
                    OriginalRecordSameProjectOutputMode = command.OriginalRecordSameProjectOutputMode ?? _data.OriginalRecordSameProjectOutputMode,
                    OriginalRecordNumberCellSplited = command.OriginalRecordNumberCellSplited ?? _data.OriginalRecordNumberCellSplited,
                    SigleColorPrint = command.SigleColorPrint ?? _data.SigleColorPrint,
                    PassRateDecimalDigits = command.PassRateDecimalDigits ?? _data.PassRateDecimalDigits,
                    RandomDecimalDigits = command.RandomDecimalDigits ?? _data.RandomDecimalDigits,
                    RandomLess2DecimalDigits = command.RandomLess2DecimalDigits ?? _data.RandomLess2DecimalDigits,
                    RandomPassPercentEnd = command.RandomPassPercentEnd ?? _data.RandomPassPercentEnd,
                    RandomPassPercentStart = command.RandomPassPercentStart ?? _data.RandomPassPercentStart,
                    TFPrimaryProjectRandomQualifiedPercentStart = command.TFPrimaryProjectRandomQualifiedPercentStart ?? _data.TFPrimaryProjectRandomQualifiedPercentStart,
                    TFPrimaryProjectRandomQualifiedPercentEnd = command.TFPrimaryProjectRandomQualifiedPercentEnd ?? _data.TFPrimaryProjectRandomQualifiedPercentEnd,
                    TFCommonProjectRandomQualifiedPercentStart = command.TFCommonProjectRandomQualifiedPercentStart ?? _data.TFCommonProjectRandomQualifiedPercentStart,
                    TFCommonProjectRandomQualifiedPercentEnd = command.TFCommonProjectRandomQualifiedPercentEnd ?? _data.TFCommonProjectRandomQualifiedPercentEnd,
                    DecimalPoint = command.DecimalPoint ?? _data.DecimalPoint,
                    FailNumberIcon = command.FailNumberIcon ?? _data.FailNumberIcon,
                    JianCheckRecordAllCapacityFormat = command.JianCheckRecordAllCapacityFormat ?? _data.JianCheckRecordAllCapacityFormat,
                    JianCheckResultFormat = command.JianCheckResultFormat ?? _data.JianCheckResultFormat,
                    YuanCheckSituationFormat = command.YuanCheckSituationFormat ?? _data.YuanCheckSituationFormat,
                    NoPassMultiple = command.NoPassMultiple ?? _data.NoPassMultiple,
                    TableFont = command.TableFont ?? _data.TableFont,
                    UserFont = command.UserFont ?? _data.UserFont,
                    IsCopyBy = command.IsCopyBy ?? _data.IsCopyBy
                };
                // Turns the decimal-place count into a format string: 2 gives "0.00". Any count
                // other than 0 to 3, such as 5 or -1, falls back to "0".
                var DecimalPoint = _data.DecimalPoint;
                string numberFormat = "0";
                if (DecimalPoint == 0) numberFormat = "0";
                else if (DecimalPoint == 1) numberFormat = "0.0";
                else if (DecimalPoint == 2) numberFormat = "0.00";
                else if (DecimalPoint == 3) numberFormat = "0.000";
                // Dispatched before the file is written, so if the write below fails, the new
                // format and the new in-memory settings are already in effect.
                _commandSender.Send(new ChangePercisionCommand { Decimalpoint = numberFormat });
                var file = PathUtils.GetAppSettingsFilePath();
                // Creates the folder on the first save, since no settings file may exist yet.
                IOUtils.CreateDirectoryForFileIfNot(file);
                // The whole model is serialized, so the file holds every setting, not only the
                // ones this command changed.
                File.WriteAllText(file, JsonConvert.SerializeObject(_data), Encoding.UTF8);
            }
        }

       
        /// <summary>
        /// The on-disk shape of the settings. No JSON attributes are shown, so property names are
        /// the JSON keys. Renaming a property makes existing files load that value as its type
        /// default.
        /// </summary>
        class DataModel
        {
            public bool SigleColorPrint { get; set; }

            public bool CenterPrint { get; set; }

            public bool AutoFillTableNumber { get; set; }   //自动填写表号

            public bool AutoFillCurrentDataTime { get; set; }   //自动填写当前日期

            public bool AutoFillRandom { get; set; }    //自动填报随机数

            public bool AutoAddQrCodeToPdf { get; set; }    //生成的PDF自动添加账号二维码

            public bool AutoAddQrCodeToPrint { get; set; }    //打印时自动添加账号二维码

            public string JianCheckRecordFormat { get; set; }//检查记录文本格式

            public string JianTFCheckRecordFormat { get; set; }//检查记录文本格式

            public string JianCheckRecordAllCapacityFormat { get; set; }    //自检时全部批容量的数据 设置
            /// <summary>
            ///  设置检验情况 默认验收结论 
            /// </summary>
            public string JianCheckResultFormat { get; set; }//抽查结果格式 设置检验情况 默认验收结论 


            public string YuanCheckSituationFormat { get; set; }    //原始记录 设置检查情况




            public string OriginalRecordTable { get; set; }    //原始记录

            public bool OriginalRecordNumberCellSplited { get; set; }    //原始记录拆分为单独单元格

            public YuanSameProjectOutputMode OriginalRecordSameProjectOutputMode { get; set; }    //原始记录相同项目输出模式

            public string TableFont { get; set; }
            public string UserFont { get; set; }

            public int RandomDecimalDigits { get; set; }    //随机数字小数点后保留位数

            public int RandomLess2DecimalDigits { get; set; }   //抽取位数不足两位小数的随机数字小数点后保留位数

            /// <summary>
            /// Unlike the TF ranges, this start..end pair is never clamped or ordered on load.
            /// </summary>
            public int RandomPassPercentStart { get; set; } //随机抽取时合格概率
            public int RandomPassPercentEnd { get; set; }   //随机抽取时合格概率

            public int PassRateDecimalDigits { get; set; }  //合格率保留位数

            /// <summary>
            /// 主控项目合格百分比范围设计
            /// </summary>
            public int TFPrimaryProjectRandomQualifiedPercentStart { get; set; } //合格百分比 
            public int TFPrimaryProjectRandomQualifiedPercentEnd { get; set; } //合格百分比
            /// <summary>
            /// 一般项目合格百分比范围设计
            /// </summary>
            public int TFCommonProjectRandomQualifiedPercentStart { get; set; } //合格百分比 
            public int TFCommonProjectRandomQualifiedPercentEnd { get; set; } //合格百分比

            public int DecimalPoint { get; set; }//小数点位数

            public int FailNumberIcon { get; set; }//主控项目和允许偏差项目选中不合格处 用○或者❖符号的索引

            public double NoPassMultiple { get; set; }//不合格指标缺省倍数

            public bool? IsCopyBy { get; set; }
        }
    }
}
