/*
 * Command carrying a target node and ReceiveLiCellAction, a callback that takes byte array data.
 */
using NY.Common.Bus;
using GarroRa.Models;
using System;

namespace GarroRa.Commands.Lis
{
    /// <summary>
    /// 加载立式
    /// </summary>
    internal class LoadDataCommand : Command
    {
        /// <summary>
        /// 加在的目标节点
        /// 默认为空，为加载根目录
        /// </summary>
        public UniteMbNodeModel MbNode { get; set; }

        public Action<byte[]> ReceiveLiCellAction { get; set; }
    }
}
