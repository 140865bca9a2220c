namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 设置缺省报验单命令。<br />
    /// </summary>
    class SetDefaultBydCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置表格Id。<br />
        /// </summary>
        public string TableId { get; set; }
    }
}
