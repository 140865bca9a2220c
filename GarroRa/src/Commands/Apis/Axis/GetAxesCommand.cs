using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Axis
{
    /// <summary>
    /// 获取某个单位工程下的轴线列表
    /// </summary>
    class GetAxesCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 返回所有轴线列表
        /// </summary>
        public List<Models.AxisModel> ReturnAxisModelList { get; set; }
    }
}
