namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 获取wbs版本命令。<br />
    /// </summary>
    class GetWbsVersionCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置返回版本。<br />
        /// </summary>
        public long ReturnVersion { get; set; }
    }
}
