/*
 * Declares a data-free command type built on the bus Command base.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.Mains {
    /// <summary>
    /// 显示工程设置窗体命令
    /// </summary>
    public class ShowProjectSettingFormCommand : Command {
        /// <summary>
        /// Initializes nothing; the class declares no fields.
        /// </summary>
        public ShowProjectSettingFormCommand() {
        }
    }
}
