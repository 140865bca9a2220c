using NY.Common.Bus;
using NY.Common.Delegates;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 展示添加表格窗口
    /// </summary>
    internal class ShowAddTableCommand : Command
    {
        /// <summary>
        /// 获取显示表头内容的回调
        /// </summary>
        public XFunc<byte[]> GetCellDataFunc { get; set; }

        /// <summary>
        /// 打开窗口后是否将信息填充为整个工程的
        /// </summary>
        public bool FillAllProjectInfo { get; set; }
    }
}
