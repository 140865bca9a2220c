using System;

namespace GarroRa.Commands.Apis.Master
{
    /// <summary>
    /// 保存建设项目资料编制类型
    /// </summary>
    class SaveProjectInformationTypeCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 建设项目Id
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
    }
}
