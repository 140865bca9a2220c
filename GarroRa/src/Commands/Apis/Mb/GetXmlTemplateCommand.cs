namespace GarroRa.Commands.Apis.Mb
{
    /// <summary>
    /// 获取Xml模板
    /// </summary>
    class GetXmlTemplateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 模板Id
        /// </summary>
        public long TemplateId { get; set; }

        /// <summary>
        /// 返回的xml模板
        /// </summary>
        public string ReturnTemplate { get; set; }
    }
}
