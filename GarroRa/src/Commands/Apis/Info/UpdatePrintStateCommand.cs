namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 修改资料节点的打印状态
    /// </summary>
    class UpdatePrintStateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点或资料包Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 是否已打印
        /// </summary>
        public bool Printed { get; set; }
    }
}
