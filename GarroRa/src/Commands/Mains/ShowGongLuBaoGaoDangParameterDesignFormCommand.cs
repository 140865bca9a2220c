using AxCELL50LibU;
using GarroRa.Models;
using System;

namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 显示公路报告单参数设计窗体命令。<br />
    /// </summary>
    class ShowGongLuBaoGaoDangParameterDesignFormCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置工作表。<br />
        /// </summary>
        public AxCell Cell { get; set; }

        /// <summary>
        /// 获取或设置表格信息。<br />
        /// </summary>
        public InfoModel Info { get; set; }

        /// <summary>
        /// 获取或设置填写表格操作。<br />
        /// </summary>
        public Action<AxCell> FillInfoAction { get; set; }
    }
}
