using AxCELL50LibU;
using GarroRa.Models;

namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 显示公路评定表参数设计窗体命令。<br />
    /// </summary>
    class ShowGongLuPingDingBiaoParameterDesignFormCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置工作表。<br />
        /// </summary>
        public AxCell Cell { get; set; }

        /// <summary>
        /// 获取或设置表格信息。<br />
        /// </summary>
        public InfoModel Info { get; set; }
    }
}
