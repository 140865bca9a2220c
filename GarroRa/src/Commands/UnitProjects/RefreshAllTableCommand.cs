using NY.Common.Bus;
using NY.Common.Delegates;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 退出前全表格刷新
    /// </summary>
    public class RefreshAllTableCommand : Command
    {
        /// <summary>
        /// 是否重新构建流水号
        /// </summary>
        public bool ReBuildRandom { get; set; }

        /// <summary>
        /// 完成后的回调
        /// </summary>
        public XAction FinishAction { get; set; }
    }
}
