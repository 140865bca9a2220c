/*
 * Returns the signed-in user's construction projects as one object holding three lists: projects
 * they created, projects of enterprise subsidiaries, and projects they joined.
 */
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Master
{
    /// <summary>
    /// 获取建设项目列表（包括我负责的、集团单位的）
    /// </summary>
    class GetProjectsWithEnterpriseCommand : NY.Common.Bus.Command
    {
        public class ProjectsInfo
        {
            /// <summary>
            /// 我创建的
            /// </summary>
            public List<Models.ProjectModel> MyProjects { get; set; }

            /// <summary>
            /// 集团下属的
            /// </summary>
            public List<Models.ProjectModel> EnterpriseProjects { get; set; }

            /// <summary>
            /// 参建的
            /// </summary>
            public List<Models.ProjectModel> JoinedProjects { get; set; }

            /// <summary>
            /// Starts every list empty, not null. Callers can iterate or add to any category with
            /// no null check, even when the handler leaves that category untouched.
            /// </summary>
            public ProjectsInfo()
            {
                MyProjects = new List<Models.ProjectModel>();
                EnterpriseProjects = new List<Models.ProjectModel>();
                JoinedProjects = new List<Models.ProjectModel>();
            }
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        public ProjectsInfo ReturnProjects { get; set; }
    }
}
