/*
 * Command requesting the BaoYan system tables; ReturnTables holds the resulting list of
 * SystemTableModel entries.
 */
using NY.Common.Bus;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.SystemTables
{
    internal class GetBaoYanTablesCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public List<SystemTableModel> ReturnTables { get; set; }
    }
}
