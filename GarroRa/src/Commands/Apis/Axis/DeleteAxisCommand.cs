namespace GarroRa.Commands.Apis.Axis
{
    /// <summary>
    /// 删除轴线
    /// </summary>
    class DeleteAxisCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 轴线Id
        /// </summary>
        public long AxisId { get; set; }
    }
}
