namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 隐藏根节点命令
    /// </summary>
    class TurnRootHiddenCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料包节点Id
        /// </summary>
        public long Id { get; set; }
    }
}
