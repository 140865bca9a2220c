using System;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 获取计划完成日期命令
    /// </summary>
    class GetPlannedCompletionDateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包Id
        /// </summary>
        public long InfoPackageId { get; set; }
        /// <summary>
        /// 获取或设置返回计划完成日期
        /// </summary>
        public DateTime? ReturnPlannedCompletionDate { get; set; }
    }
}
