using NY.Common.Bus;
using GarroRa.Models;
using System;
using System.Collections.Generic;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 批量设定计划完成日期
    /// </summary>
    public class SetBatchPlannedCompletionDateCommand : Command
    {
        /// <summary>
        /// 包ID列表
        /// </summary>
        public List<long> Ids { get; set; }

        /// <summary>
        /// 计划完成日期
        /// </summary>
        public DateTime? PlannedCompletionDate { get; set; }
    }
}
