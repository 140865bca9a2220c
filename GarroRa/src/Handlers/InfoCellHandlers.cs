/*
 * Stores, fetches and deletes raw byte files keyed by FileId, at the path PathUtils.GetCellPath
 * gives. Reads have no read-only check, while saves and deletes do nothing when
 * ClientLoginType.ReadOnly is set.
 */
using Newtonsoft.Json;
using NY.Common.Bus;
using NY.Common.Utils;
using GarroRa.Commands.InfoCells;
using GarroRa.Utils;
using System;
using System.IO;

namespace GarroRa.Handlers
{
    class InfoCellHandlers :
        ICommandHandler<GetFileDataCommand>,
        ICommandHandler<SaveFileDataCommand>,
        ICommandHandler<DeleteFileDataCommand>
    {
        public void Handle(GetFileDataCommand command)
        {
            var file = PathUtils.GetCellPath(command.FileId);
            // If the file is missing, ReturnFileData keeps its previous value and no error is
            // raised.
            if (!File.Exists(file))
                return;
            command.ReturnFileData = File.ReadAllBytes(file);
        }

        public void Handle(SaveFileDataCommand command)
        {
            if (!ClientLoginType.ReadOnly)
            {
                // Empty data is rejected the same way as null. The check sits inside the read-only
                // test, so read-only clients never get this exception.
                if (command.FileData == null || command.FileData.Length == 0)
                {
                    throw new ArgumentNullException("FileData");
                }
                var file = PathUtils.GetCellPath(command.FileId);
                IOUtils.CreateDirectoryForFileIfNot(file);
                // Replaces any existing file for this FileId completely.
                File.WriteAllBytes(file, command.FileData);
            }
        }

        public void Handle(DeleteFileDataCommand command)
        {
            if (!ClientLoginType.ReadOnly)
            {
                var file = PathUtils.GetCellPath(command.FileId);
                // Deleting a FileId with no file is a no-op.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
