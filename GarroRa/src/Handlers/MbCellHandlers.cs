/*
 * Stores template cell bytes and XML templates as local files found by id through PathUtils. The
 * getters leave their result unset when the file is absent. XML templates are kept on disk as
 * Base64 text of their UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;
using NY.Common.Bus;
using NY.Common.Utils;
using GarroRa.Commands.MbCells;
using GarroRa.Utils;

namespace GarroRa.Handlers
{
    class MbCellHandlers :
          ICommandHandler<GetCellCommand>,
        ICommandHandler<SaveCellCommand>,
        ICommandHandler<GetXmlTemplateCommand>,
        ICommandHandler<SaveXmlTemplateCommand>
    {
        public void Handle(GetCellCommand command)
        {
            var path = PathUtils.GetMbCellPath(command.CellInfoId);
            if (!File.Exists(path)) return;
            command.ReturnCellData = File.ReadAllBytes(path);
        }


        /// <summary>
        /// Ignored for read-only logins; null or empty data throws, and an existing file is
        /// overwritten.
        /// </summary>
        public void Handle(SaveCellCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            if (command.CellData == null || command.CellData.Length == 0)
            {
                throw new ArgumentNullException("CellData");
            }
            var path = PathUtils.GetMbCellPath(command.CellInfoId);
            IOUtils.CreateDirectoryForFileIfNot(path);
            File.WriteAllBytes(path, command.CellData);
        }

        public void Handle(GetXmlTemplateCommand command)
        {
            var path = PathUtils.GetMbXmlTemplatePath(command.TemplateId);
            if (!File.Exists(path)) return;
            var base64 = File.ReadAllText(path, Encoding.UTF8);
            // Reverses the save encoding: for example, stored "PGEvPg==" decodes to the bytes of
            // "<a/>" and then back to that text.
            command.ReturnTemplate = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        public void Handle(SaveXmlTemplateCommand command)
        {
            var path = PathUtils.GetMbXmlTemplatePath(command.TemplateId);
            IOUtils.CreateDirectoryForFileIfNot(path);
            // A null Template throws from Encoding.GetBytes before anything is written.
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(command.Template));
            File.WriteAllText(path, base64, Encoding.UTF8);
        }
    }
}
