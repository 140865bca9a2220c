using NY.Common.Bus;
using NY.Common.Delegates;
using GarroRa.Models.UnitProjects;
using System;
using System.Collections.Generic;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 展示表格选择窗口
    /// </summary>
    internal class ShowInfoSelectorCommand : Command
    {
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string FormTitle { get; set; }

        /// <summary>
        /// 是否是单选模式
        /// </summary>
        public bool SingleMode { get; set; }

        /// <summary>
        /// 只显示第一包表格
        /// </summary>
        public bool FirstPackageMode { get; set; }

        /// <summary>
        /// 勾选的表格
        /// </summary>
        public List<long> CheckedInfoIds { get; set; }

        /// <summary>
        /// 定位的表格ID
        /// </summary>
        public long? EnsureVisibleInfoId { get; set; }

        /// <summary>
        /// 当表格选择完毕后提交
        /// </summary>
        public Action<List<InfoSelectorNodeModel>> NodesSubmitAction { get; set; }

        /// <summary>
        /// 接口操作对象
        /// 窗口打开后，返回
        /// </summary>
        public Interactor ReturnInteractor { get; set; }

        /// <summary>
        /// Returned to the caller once the window is open, so the caller can attach a CloseAction
        /// to run when it closes.
        /// </summary>
        public class Interactor
        {
            /// <summary>
            /// 窗口关闭时将会执行的动作
            /// </summary>
            public XAction CloseAction { get; set; }

        }
    }
}
