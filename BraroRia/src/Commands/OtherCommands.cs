/*
 * Declares CapationUpdateCommand, which carries an item-summary table as bytes plus a delegate
 * listing the inspection lots whose capacities are to be adjusted. Each lot model reads and writes
 * its own cell content through a paired get delegate and save action. Random-regeneration options
 * travel on the same command.
 */
using System;
using System.Collections.Generic;
using AxCELL50LibU;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.Others
{
    /// <summary>
    /// 按分项汇总表调整各检验批容量
    /// </summary>
    public class CapationUpdateCommand : Command
    {
        public AxCell Cell { get; set; }
        /// <summary>
        /// 分项汇总表内容
        /// </summary>
        public byte[] XiangCellContent { get; set; }
        /// <summary>
        /// A bool-returning delegate that the sender supplies to answer whether to continue.
        /// </summary>
        public XFunc<bool> CheckContinuteFunc { get; set; }
        public XFunc<List<JianItemModel>> GetJianListFunc { get; set; }
        public bool BuildRandom { get; set; }
        public int RandomPassPercent { get; set; }
        public string JianCheckRecordFormat { get; set; }

        public class JianItemModel
        {
            /// <summary>
            /// 部位/区段
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 检验批名称
            /// </summary>
            public string FbfxName { get; set; }
            /// <summary>
            /// The byte[] returned here and the byte[] passed to SaveCellContentAction are the
            /// lot's whole cell content.
            /// </summary>
            public XFunc<byte[]> GetCellContentFunc { get; set; }
            public Action<byte[]> SaveCellContentAction { get; set; }
        }
    }
}
