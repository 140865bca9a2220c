using GarroRa.Models;

namespace GarroRa.Commands.Apis.Wbs
{
    /// <summary>
    /// 更新节点名称的命令。<br />
    /// </summary>
    class UpdateNodeNameCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置所属部件Id。<br />
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 获取或设置Id。<br />
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 获取或设置名称。<br />
        /// </summary>
        public string Name { get; set; }
    }
}
