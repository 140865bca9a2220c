using NY.Common.Bus;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 开始临时表格区分
    /// </summary>
    public class StartAddingPackageCommand : Command
    {
        /// <summary>
        /// 是否显示添加包的按钮
        /// </summary>
        public bool Enabled { get; set; }
    }
}
