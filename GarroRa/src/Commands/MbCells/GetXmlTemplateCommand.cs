/*
 * Command requesting the XML template whose ID is TemplateId; ReturnTemplate holds it as a string.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.MbCells
{
    internal class GetXmlTemplateCommand : Command
    {
        /// <summary>
        /// 模板id
        /// </summary>
        public long TemplateId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public string ReturnTemplate { get; set; }
    }
}
