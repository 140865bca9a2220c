namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 修改资料或资料包的名称
    /// </summary>
    class UpdateTitleCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 资料节点或资料包的Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
    }
}
