using NY.Common.Bus;

namespace NYAppCommon.Commands.CenterForms
{
    /// <summary>
    /// 关闭info
    /// 1. [IfOpen] 单元格 关闭前保存
    /// 2. 关闭
    /// </summary>
    public class CloseInfoCommand : Command
    {
    }
}
