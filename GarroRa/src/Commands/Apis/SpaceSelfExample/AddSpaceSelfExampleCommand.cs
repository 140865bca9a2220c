using GarroRa.Models;

namespace GarroRa.Commands.Apis.SpaceSelfExample
{
    /// <summary>
    /// 新增全局样例命令
    /// </summary>
    class AddSpaceSelfExampleCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 获取或设置返回样例
        /// </summary>
        public SpaceSelfExampleModel ReturnExample { get; set; }
    }
}
