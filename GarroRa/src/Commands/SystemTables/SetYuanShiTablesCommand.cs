/*
 * Command carrying the SystemTableModel list to set as YuanShi tables.
 */
using NY.Common.Bus;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.SystemTables
{
    internal class SetYuanShiTablesCommand : Command
    {
        public List<SystemTableModel> Tables { get; set; }
    }
}
