namespace GarroRa.Commands.Apis.Signature
{
    /// <summary>
    /// 查询当前签字是否允许再次提交命令。<br />
    /// </summary>
    class GetSubmittableStatusCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置部件Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置签字节点Id。<br />
        /// </summary>
        public long MbNodeId { get; set; }

        /// <summary>
        /// 获取或设置返回是否允许提交。<br />
        /// </summary>
        public bool ReturnSubmittable { get; set; }
    }
}
