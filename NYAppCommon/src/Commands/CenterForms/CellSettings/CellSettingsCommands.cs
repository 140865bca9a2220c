using NY.Common.Bus;

namespace NYAppCommon.Commands.CenterForms.CellSettings
{
    /// <summary>
    /// 平顶表
    /// </summary>
    public class ShowPingDingBiaoSettingCommand : Command
    {
    }

    /// <summary>
    /// 合格率
    /// </summary>
    public class ShowHglSettingCommand : Command
    {
    }

    /// <summary>
    /// 报告单
    /// </summary>
    public class ShowBaoGaoDangSettingCommand : Command
    {
    }

    /// <summary>
    /// 检特
    /// </summary>
    public class ShowJianTFSettingCommand : Command
    {
    }

    /// <summary>
    /// 变量管理
    /// </summary>
    public class ShowCellVarManageCommand : Command
    {
    }

    /// <summary>
    /// 检测记录评定记录
    /// </summary>
    public class ShowJianSettingCommand : Command
    {
    }

    /// <summary>
    /// 高级随机设置
    /// </summary>
    public class ShowMultipleRandomSettingCommand : Command
    {
    }

    /// <summary>
    /// 最基础的单元格设置 SimpleSetting
    /// </summary>
    public class ShowRandomSettngCommand : Command
    {
    }
}
