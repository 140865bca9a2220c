using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 获取签章提交的相关单位命令。<br />
    /// </summary>
    class GetCompanysCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置项目Id。<br />
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// 获取或设置返回单位列表。<br />
        /// </summary>
        public List<CompanyModel> ReturnCompanys { get; set; }
    }
}
