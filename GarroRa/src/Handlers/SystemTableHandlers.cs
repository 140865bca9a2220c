/*
 * Holds two lists of system tables that commands read or replace wholesale. The constructor turns
 * null into empty lists, but the setters store whatever they receive, including null. The getters
 * return the stored list objects themselves, so callers that change them change what later calls
 * see.
 */
using System.Collections.Generic;
using NY.Common.Bus;
using GarroRa.Commands.SystemTables;
using GarroRa.Models;

namespace GarroRa.Handlers
{
    class SystemTableHandlers :
        ICommandHandler<GetYuanShiTablesCommand>,
        ICommandHandler<GetBaoYanTablesCommand>,
        ICommandHandler<SetYuanShiTablesCommand>,
        ICommandHandler<SetBaoYanTablesCommand>
    {
        private List<SystemTableModel> _yuanShiTables;
        private List<SystemTableModel> _baoYanTables;
        public SystemTableHandlers(List<SystemTableModel> yuanShiTables, List<SystemTableModel> baoYanTables)
        {
            _yuanShiTables = yuanShiTables ?? new List<SystemTableModel>();
            _baoYanTables = baoYanTables ?? new List<SystemTableModel>();
        }
        public void Handle(GetYuanShiTablesCommand command)
        {
            command.ReturnTables = _yuanShiTables;
        }

        public void Handle(GetBaoYanTablesCommand command)
        {
            command.ReturnTables = _baoYanTables;
        }

        public void Handle(SetYuanShiTablesCommand command)
        {
            _yuanShiTables = command.Tables;
        }

        public void Handle(SetBaoYanTablesCommand command)
        {
            _baoYanTables = command.Tables;
        }
    }
}
