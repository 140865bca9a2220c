using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 开启单位工程设置窗口
    /// </summary>
    public class ShowProjectSettingFormCommand : Command
    {
        /// <summary>
        /// 是否是空白单位工程模式
        /// </summary>
        public bool IsNullProject { get; set; }
    }
}
