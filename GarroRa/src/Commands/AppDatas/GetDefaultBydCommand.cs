namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 获取缺省报验单命令。<br />
    /// </summary>
    class GetDefaultBydCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回表格Id。<br />
        /// </summary>
        public string ReturnTableId { get; set; }
    }
}
