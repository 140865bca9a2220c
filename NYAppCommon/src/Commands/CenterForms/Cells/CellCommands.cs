using AxCELL50LibU;
using NY.Common.Bus;
using BraroRia.Formulas;

namespace NYAppCommon.Commands.CenterForms.Cells
{
    /// <summary>
    /// 添加日期链接
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class AddDateLinkCommand : Command
    {
    }

    /// <summary>
    /// 清除所有
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ClearAllCommand : Command
    {
    }

    /// <summary>
    /// 清除格式
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ClearFormatCommand : Command
    {
    }

    /// <summary>
    /// 范围取消链接
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ClearSelectCellsLinkCommand : Command
    {
    }

    /// <summary>
    /// 复制
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class CopyCommand : Command
    {
    }

    /// <summary>
    /// 剪切
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class CutCommand : Command
    {
    }

    /// <summary>
    /// 清除当前可见的表格关联Excel
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class DeleteExcelFormulaCommand : Command
    {
    }

    /// <summary>
    /// 删除图片
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class DeleteImageCommand : Command
    {
    }

    /// <summary>
    /// 删除文字
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class DeleteTextCommand : Command
    {
    }

    /// <summary>
    /// 单元格属性设置
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class EditCellPropertyCommand : Command
    {
    }

    /// <summary>
    /// 编辑单元格备注
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class EditCellRemarkCommand : Command
    {
    }

    /// <summary>
    /// 获取当前单元格
    /// [IfOpen] 单元格是打开的
    /// </summary>

    public class GetCurrentCellCommand : Command
    {
        /// <summary>
        /// Output slot set by the handler; stays null if no sheet is open to read from.
        /// </summary>
        public AxCell ReturnCell { get; set; }
    }

    /// <summary>
    /// 导入Excel
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ImportExcelCommand : Command
    {
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 插入默认图片
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class InsertDefaultImageCommand : Command
    {
        /// <summary>
        /// Selects which built-in picture is inserted into the current cell.
        /// </summary>
        public ImageType Image { get; set; }

        public enum ImageType
        {
            Sjx,
            Yx,
            Fx,
        }
    }

    /// <summary>
    /// 从截屏插入图片
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class InsertImageFromCutScreenCommand : Command
    {
    }

    /// <summary>
    /// 从文件插入图片
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class InsertImageFromFileCommand : Command
    {
    }

    /// <summary>
    /// 粘贴
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class PasteCommand : Command
    {
    }

    /// <summary>
    /// 选择性粘贴
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class PasteWhatCommand : Command
    {
    }

    /// <summary>
    /// 更新当前单元格标识名
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class UpdateCurrentCellTagNameCommand : Command
    {
    }

    /// <summary>
    /// 打印设置
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class PrintPageSetupCommand : Command
    {
    }

    /// <summary>
    /// 打印预览
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class PrintViewCommand : Command
    {
        /// <summary>
        /// Prints in one colour when true; the spelling of the name is kept as the handlers bind to
        /// it.
        /// </summary>
        public bool SigleColorPrint { get; set; }
        /// <summary>
        /// Text encoded as a QR code on the printed page; may be null when no code is wanted.
        /// </summary>
        public string QrCodeContent { get; set; }
    }

    /// <summary>
    /// 重做
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ReDoCommand : Command
    {
    }

    /// <summary>
    /// 清除复选框
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class RemoveCheckboxCommand : Command
    {
    }

    /// <summary>
    /// 全选 单元格
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class SelectAllCommand : Command
    {
    }

    /// <summary>
    /// 设置复选框
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class SetCheckBoxCommand : Command
    {
    }

    /// <summary>
    /// 设置锁定和取消锁定
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class SetLockOrUnlockCommand : Command
    {
    }

    /// <summary>
    /// 导出当前tag所有表格
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowExportCurrentTabExcelCommand : Command
    {
        /// <summary>
        /// Suggested file name shown in the save dialog; every sheet in the current tab is
        /// exported.
        /// </summary>
        public string DefaultName { get; set; }
    }

    /// <summary>
    /// 导出当前tab所有表格
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowExportCurrentTabPdfCommand : Command
    {
        public string DefaultName { get; set; }

        /// <summary>
        /// Exports in one colour when true, matching the print preview option.
        /// </summary>
        public bool SigleColor { get; set; }
    }

    /// <summary>
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowExportExcelCommand : Command
    {
        public string DefaultName { get; set; }
    }

    /// <summary>
    /// 导出PDF (实际打印 + 导出设置)
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowExportPdfCommand : Command
    {
        /// <summary>
        /// PDF export goes through actual printing, so the print options below apply to the file.
        /// </summary>
        public string DefaultName { get; set; }

        public bool SigleColor { get; set; }
        public string QrCodeContent { get; set; }
    }

    /// <summary>
    /// 撤销
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class UnDoCommand : Command
    {
    }

    /// <summary>
    /// 随机生成
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class BuildRandomCommand : Command
    {
        /// <summary>
        /// Percent pairs are start and end of a range, e.g. 80 and 95 let between 80% and 95% of
        /// generated values pass; start should not exceed end.
        /// </summary>
        public BuildRandomCommand(
            RandomFillingRangeType randomFillingRange,//范围是填表说要求
            int randomDecimalDigits,//默认生成保留几个小数
            int randomLess2DecimalDigits,//强度小于2时，随机生成保留几个小数
            int randomPassPercentStart,//合格个数比例 xx-xx
            int randomPassPercentEnd,//合格个数比例 xx-xx
            int passRateDecimalDigits,//合格率保留小数位数
            string jianCheckRecordFormat,//评定标准范围格式
            string tfJianCheckRecordFormat, // 特性任单元格式
            //结构实验室 专_项目合格数占比
            int tfPrimaryProjectRandomQualifiedPercentStart,
            int tfPrimaryProjectRandomQualifiedPercentEnd,

            //结构实验室 常_项目合格数占比
            int tfCommonProjectRandomQualifiedPercentStart,
            int tfCommonProjectRandomQualifiedPercentEnd,
            RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.MoRen, //生成不强度后☆☆标记
            double noPassMultiple = 1.5,
            string jianCheckRecordAllCapacityFormat = null,
            string jianCheckResultFormat = null)
        {
            RandomFillingRange = randomFillingRange;
            RandomDecimalDigits = randomDecimalDigits;
            RandomLess2DecimalDigits = randomLess2DecimalDigits;
            RandomPassPercentStart = randomPassPercentStart;
            RandomPassPercentEnd = randomPassPercentEnd;
            PassRateDecimalDigits = passRateDecimalDigits;
            JianCheckRecordFormat = jianCheckRecordFormat;
            TFCheckRecordFormat = tfJianCheckRecordFormat;
            //结构实验室
            TFPrimaryProjectRandomQualifiedPercentStart = tfPrimaryProjectRandomQualifiedPercentStart;
            TFPrimaryProjectRandomQualifiedPercentEnd = tfPrimaryProjectRandomQualifiedPercentEnd;
            TFCommonProjectRandomQualifiedPercentStart = tfCommonProjectRandomQualifiedPercentStart;
            TFCommonProjectRandomQualifiedPercentEnd = tfCommonProjectRandomQualifiedPercentEnd;

            RandomFailNumberIcon = randomFailNumberIconType;
            // Stored as given; nothing here checks it is positive.
            NoPassMultiple = noPassMultiple;

            JianCheckRecordAllCapacityFormat = jianCheckRecordAllCapacityFormat;
            JianCheckResultFormat = jianCheckResultFormat;
        }

        /// <summary>
        /// Decides which cells random filling covers.
        /// </summary>
        public RandomFillingRangeType RandomFillingRange { get; set; }
        public int RandomDecimalDigits { get; set; }
        public int RandomLess2DecimalDigits { get; set; }
        /// <summary>
        /// Start and end of the pass-count percent range, e.g. 90 and 100.
        /// </summary>
        public int RandomPassPercentStart { get; set; }
        public int RandomPassPercentEnd { get; set; }
        public int PassRateDecimalDigits { get; set; }
        public string JianCheckRecordFormat { get; set; }
        public string TFCheckRecordFormat { get; set; }

        public int TFPrimaryProjectRandomQualifiedPercentStart { get; set; } //结构实验室 专_合格占比
        public int TFPrimaryProjectRandomQualifiedPercentEnd { get; set; }

        public int TFCommonProjectRandomQualifiedPercentStart { get; set; } //结构实验室 常_合格占比
        public int TFCommonProjectRandomQualifiedPercentEnd { get; set; }

        /// <summary>
        /// 生成强度后三角标记
        /// </summary>
        public RandomFailNumberIconType RandomFailNumberIcon { get; set; }

        public double NoPassMultiple { get; set; }

        public string JianCheckRecordAllCapacityFormat { get; set; }

        public string JianCheckResultFormat { get; set; }
    }

    /// <summary>
    /// 导入cell为字节
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ImportCellByteCommand : Command
    {
        /// <summary>
        /// Path of a sheet file read in as bytes rather than opened as a file.
        /// </summary>
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 导入cell
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ImportCellFileCommand : Command
    {
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 插入特殊字符
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowInsertSpecialCharCommand : Command
    {
        /// <summary>
        /// Three paths the handler uses to install and load the special character set.
        /// </summary>
        public string SpecialCharInstallExeFilePath { get; set; }
        public string SpecialCharSystemFilePath { get; set; }
        public string SpecialCharSourceFilePath { get; set; }
    }

    /// <summary>
    /// 打印
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class PrintCommand : Command
    {
    }

    /// <summary>
    /// 导入Excel
    /// [IfOpen] 单元格是打开的
    /// </summary>
    public class ShowImportExcelCommand : Command
    {
    }
}
