/*
 * Reads, writes and deletes self template cell files found by CellFileId through PathUtils. A get
 * leaves ReturnCellData unset when the file is absent. Save and delete do nothing for read-only
 * logins. Save rejects null or empty data and overwrites any existing file. Deleting a missing
 * file is a no-op.
 */
using System;
using System.IO;
using NY.Common.Bus;
using NY.Common.Utils;
using GarroRa.Commands.MbCellCache.SelfMbCells;
using GarroRa.Utils;

namespace GarroRa.Handlers
{
    class SelfMbCellHandlers :
        ICommandHandler<GetCellCommand>,
        ICommandHandler<SaveCellCommand>,
        ICommandHandler<DeleteCellCommand>
    {
        public void Handle(GetCellCommand command)
        {
            var path = PathUtils.GetSelfMbCellPath(command.CellFileId);
            if (!File.Exists(path)) return;
            command.ReturnCellData = File.ReadAllBytes(path);
        }

        public void Handle(SaveCellCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            if (command.CellData == null || command.CellData.Length == 0)
            {
                throw new ArgumentNullException("CellData");
            }
            var path = PathUtils.GetSelfMbCellPath(command.CellFileId);
            IOUtils.CreateDirectoryForFileIfNot(path);
            File.WriteAllBytes(path, command.CellData);
        }

        public void Handle(DeleteCellCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            var path = PathUtils.GetSelfMbCellPath(command.CellFileId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
