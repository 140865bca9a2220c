using System;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 更新计划完成日期命令
    /// </summary>
    class UpdatePlannedCompletionDateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包Id
        /// </summary>
        public long InfoPackageId { get; set; }
        /// <summary>
        /// 获取或设置计划完成日期
        /// </summary>
        public DateTime? PlannedCompletionDate { get; set; }
    }
}
