namespace GarroRa.Commands.Apis.Axis
{
    /// <summary>
    /// 添加某个单位工程下的轴线
    /// </summary>
    class AddAxisCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string AxisName { get; set; }

        /// <summary>
        /// 返回轴线Id
        /// </summary>
        public long ReturnId { get; set; }
    }
}
