using NY.Common.Bus;

namespace NYAppCommon.Commands.CenterForms
{
    /// <summary>
    /// 用于表格打开后 写入内容到单元格
    /// </summary>
    public class SaveCellIfOpenCommand : Command
    {
    }
}
