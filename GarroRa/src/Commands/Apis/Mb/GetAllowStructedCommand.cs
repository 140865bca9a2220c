namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 判断当前登录的企业是否允许导出结构化数据
    /// </summary>
    class GetAllowStructedCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public bool ReturnResult { get; set; }
    }
}
