using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取当前视图模式
    /// </summary>
    internal class GetCurrentViewModeCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public ViewMode? ReturnMode { get; set; }

        /// <summary>
        /// Kept in the same order as TurnViewModeCommand.ViewMode; the two are separate types, so
        /// values have to be mapped across.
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
