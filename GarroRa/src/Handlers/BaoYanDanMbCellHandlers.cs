using System;
using System.IO;
using NY.Common.Bus;
using NY.Common.Utils;
using GarroRa.Commands.MbCellCache.BaoYanDanMbCells;
using GarroRa.Utils;

namespace GarroRa.Handlers
{
    /// <summary>
    /// Locally cached report-sheet (BaoYanDan) template forms, keyed by cell file id: the same
    /// cache as SelfMbCellHandlers. Reads are allowed in read-only mode; saves and deletes are
    /// skipped there without error.
    /// </summary>
    class BaoYanDanMbCellHandlers :
        ICommandHandler<GetBaoYanDanMbCellCommand>,
        ICommandHandler<SaveBaoYanDanMbCellCommand>,
        ICommandHandler<DeleteBaoYanDanMbCellCommand>
    {
        public void Handle(GetBaoYanDanMbCellCommand command)
        {
            var path = PathUtils.GetBaoYanDanMbCellPath(command.CellFileId);
            if (!File.Exists(path)) return;
            command.ReturnCellData = File.ReadAllBytes(path);
        }

        public void Handle(SaveBaoYanDanMbCellCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            if (command.CellData == null || command.CellData.Length == 0)
            {
                throw new ArgumentNullException("CellData");
            }
            var path = PathUtils.GetBaoYanDanMbCellPath(command.CellFileId);
            IOUtils.CreateDirectoryForFileIfNot(path);
            File.WriteAllBytes(path, command.CellData);
        }

        public void Handle(DeleteBaoYanDanMbCellCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            var path = PathUtils.GetBaoYanDanMbCellPath(command.CellFileId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
