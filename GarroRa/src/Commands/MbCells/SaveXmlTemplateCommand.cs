using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.MbCells
{
    /// <summary>
    /// 保存XML模板
    /// </summary>
    internal class SaveXmlTemplateCommand : Command
    {
        /// <summary>
        /// 模板ID
        /// </summary>
        public long TemplateId { get; set; }

        /// <summary>
        /// 模板内容
        /// </summary>
        public string Template { get; set; }
    }
}
