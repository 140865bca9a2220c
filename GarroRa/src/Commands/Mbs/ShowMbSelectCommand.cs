namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 显示资料选择窗口命令。<br />
    /// </summary>
    class ShowMbSelectCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否允许开启空项目的资料。<br />
        /// </summary>
        public bool IsNullProject { get; set; } = false;
    }
}
