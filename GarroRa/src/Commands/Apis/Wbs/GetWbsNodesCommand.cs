using GarroRa.Models;
using System;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 获取WBS节点命令。<br />
    /// </summary>
    class GetWbsNodesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置部件Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置WBS模型数据。<br />
        /// </summary>
        public WbsDataModel ReturnWbsDatas { get; set; }

        /// <summary>
        /// WBS模型数据。<br />
        /// </summary>
        public class WbsDataModel
        {
            /// <summary>
            /// 获取或设置版本。<br />
            /// </summary>
            public long Version { get; set; }

            /// <summary>
            /// 获取或设置WBS模型列表。<br />
            /// </summary>
            public List<WbsModel> List { get; set; }
        }
    }
}
