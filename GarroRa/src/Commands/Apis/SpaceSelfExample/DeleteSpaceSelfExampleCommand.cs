namespace GarroRa.Commands.Apis.SpaceSelfExample
{
    /// <summary>
    /// 删除全局样例命令
    /// </summary>
    class DeleteSpaceSelfExampleCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 样例Id
        /// </summary>
        public long ExampleId { get; set; }
    }
}
