using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 切换展示模式
    /// </summary>
    internal class TurnViewModeCommand : Command
    {
        /// <summary>
        /// 展示类型
        /// </summary>
        public ViewMode Mode { get; set; }

        /// <summary>
        /// Kept in the same order as GetCurrentViewModeCommand.ViewMode; the two are separate types
        /// and do not convert implicitly.
        /// </summary>
        public enum ViewMode
        {
            /// <summary>
            /// 目标台账模式
            /// </summary>
            Mb,

            /// <summary>
            /// 包管理模式
            /// </summary>
            Package,

            /// <summary>
            /// 融合项目管理模式
            /// </summary>
            CustomProject,

            /// <summary>
            /// 分项管理模式
            /// </summary>
            Wbs
        }
    }
}
