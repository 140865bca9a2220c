namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 显示工作表命令。<br />
    /// </summary>
    public class ShowHasTableCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取设置是否打开工作表。<br />
        /// </summary>
        public bool HasTable { get; set; } = true;

        /// <summary>
        /// 获取或设置为false时，显示节点关联的资料工作表。<br />
        /// </summary>
        public bool IsMbMode { get; set; } = true;
    }
}
