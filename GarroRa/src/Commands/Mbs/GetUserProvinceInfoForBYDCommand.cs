namespace GarroRa.Commands.Mbs
{
    /// <summary>
    /// 为报验单获取用户单位信息命令。<br />
    /// </summary>
    class GetUserProvinceInfoForBYDCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回省标。<br />
        /// </summary>
        public string ReturnProvinceStandard { get; set; }
    }
}
