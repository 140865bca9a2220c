namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 启动资料新增命令。<br />
    /// </summary>
    class StartAddingMbCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置是否启用。<br />
        /// </summary>
        public bool Enabled { get; set; }
    }
}
