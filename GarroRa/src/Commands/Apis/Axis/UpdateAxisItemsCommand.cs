using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Axis
{
    /// <summary>
    /// 更新一条轴线的子项
    /// </summary>
    class UpdateAxisItemsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 轴线Id
        /// </summary>
        public long AxisId { get; set; }

        /// <summary>
        /// 子项名称
        /// </summary>
        public List<string> AxisItemNames { get; set; }
    }
}
