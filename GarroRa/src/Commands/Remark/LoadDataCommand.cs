using GarroRa.Models;

namespace GarroRa.Commands.Remark
{
    /// <summary>
    /// 签字说明页面读取数据命令。<br />
    /// </summary>
    class LoadDataCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料节点。<br />
        /// </summary>
        public UniteMbNodeModel MbNode { get; set; }
    }
}
