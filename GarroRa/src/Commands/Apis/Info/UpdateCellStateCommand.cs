namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 修改含<b>工具生成的云数据流</b>的资料节点状态
    /// </summary>
    class UpdateCellStateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点或资料包Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public Models.InfoState State { get; set; }
    }
}
