/*
 * Returns the user's projects in three lists: ones they created, ones managed by the currently
 * logged-in enterprise, and joined projects whose material is not yet signed for.
 */
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Master
{
    /// <summary>
    /// 获取建设项目列表（包括我创建的、我负责的、参建的）
    /// </summary>
    class GetProjectsWithJoinedCommand : NY.Common.Bus.Command
    {
        public class ProjectsInfo
        {
            /// <summary>
            /// 我创建的
            /// </summary>
            public List<Models.ProjectModel> MyProjects { get; set; }

            /// <summary>
            /// 我当前登录的企业负责的
            /// </summary>
            public List<Models.ProjectModel> ManagedStations { get; set; }

            /// <summary>
            /// 参建 且 未签收资料 的建设项目
            /// </summary>
            public List<Models.ProjectModel> JoinedProjects { get; set; }

            /// <summary>
            /// Starts every list empty, not null. A category the handler never fills still reads as
            /// an empty list.
            /// </summary>
            public ProjectsInfo()
            {
                MyProjects = new List<Models.ProjectModel>();
                ManagedStations = new List<Models.ProjectModel>();
                JoinedProjects = new List<Models.ProjectModel>();
            }
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ProjectsInfo ReturnProjects { get; set; }
    }
}
