/*
 * Carries no input and returns the global settings in ReturnSettings: a flat list of link entries
 * and two lists of system tables. Each link names its parent through the string ParentId, so the
 * tree is rebuilt by matching ParentId against Id.
 */
using System;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 获取全局设置
    /// </summary>
    public class GetGlobalSettingsCommand : NY.Common.Bus.Command
    {
        public class LinkModel
        {
            /// <summary>
            /// String key that other entries' ParentId refers to.
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// 父节点Id
            /// </summary>
            public string ParentId { get; set; }

            public string Name { get; set; }

            public int Type { get; set; }

            /// <summary>
            /// 属性内容
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// 默认内容
            /// </summary>
            public string DefaultContent { get; set; }

            /// <summary>
            /// Order of this entry among its siblings.
            /// </summary>
            public int SortNo { get; set; }
        }

        /// <summary>
        /// No constructor here, so any of these lists is null until the handler assigns it.
        /// </summary>
        public class GetGlobalSettingsModel
        {
            /// <summary>
            /// 主链接属性
            /// </summary>
            public List<LinkModel> Links { get; set; }

            /// <summary>
            /// 报验表列表
            /// </summary>
            public List<Models.SystemTableModel> BaoYanTables { get; set; }

            /// <summary>
            /// 原始记录表列表
            /// </summary>
            public List<Models.SystemTableModel> YuanShiTables { get; set; }
        }

        /// <summary>
        /// 返回全局设置
        /// </summary>
        public GetGlobalSettingsModel ReturnSettings { get; set; }
    }
}
