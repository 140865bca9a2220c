/*
 * Handles commands that read and update small per-application lists, each stored as a JSON array
 * of strings in its own file (search keywords, replace keywords, replace texts), plus one default
 * value stored as plain text. The Get handlers read the file only if it exists and put the result
 * on the command, so a missing file leaves the command's return property unchanged. The Append
 * handlers load the current list, or start with an empty one, move the given entry to the front
 * and rewrite the whole file. The effect is a most-recently-used list without repeats.
 */
using Newtonsoft.Json;
using NY.Common.Bus;
using GarroRa.Commands.AppDatas;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarroRa.Handlers
{
    class AppDataHandlers :
        ICommandHandler<GetSearchKeywordsCommand>,
        ICommandHandler<GetReplaceKeywordsCommand>,
        ICommandHandler<GetReplaceTextsCommand>,
        ICommandHandler<AppendSearchKeywordCommand>,
        ICommandHandler<AppendReplaceTextCommand>,
        ICommandHandler<AppendReplaceKeywordCommand>,
        ICommandHandler<GetDefaultBydCommand>,
        ICommandHandler<SetDefaultBydCommand>
    {

        /// <summary>
        /// The file must hold a JSON array of strings; if it is missing, ReturnKeywordList keeps
        /// whatever value the command already had.
        /// </summary>
        public void Handle(GetSearchKeywordsCommand command)
        {
            var file = PathUtils.GetSearchKeywordFilePath();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                var list = JsonConvert.DeserializeObject<List<string>>(data);
                command.ReturnKeywordList = list;
            }
        }

        /// <summary>
        /// A null or empty keyword is ignored. Otherwise the stored list is loaded, the keyword is
        /// moved to the front, and the whole list is written back.
        /// </summary>
        public void Handle(AppendSearchKeywordCommand command)
        {
            if (string.IsNullOrEmpty(command.Keywords))
                return;
            var file = PathUtils.GetSearchKeywordFilePath();

            List<string> list = new List<string>();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                // A file whose JSON deserializes to null is treated as an empty list, so the
                // insert below never runs on null.
                list = JsonConvert.DeserializeObject<List<string>>(data) ?? new List<string>();
            }
            // Remove takes out an existing copy before the insert, so the entry appears only once:
            // ["a","b","c"] with "b" becomes ["b","a","c"], and with "d" becomes
            // ["d","a","b","c"].
            list.Remove(command.Keywords);
            list.Insert(0, command.Keywords);
            File.WriteAllText(file, JsonConvert.SerializeObject(list), Encoding.UTF8);
        }

        /// <summary>
        /// Same read path as the search keywords, but against the replace-keyword file.
        /// </summary>
        public void Handle(GetReplaceKeywordsCommand command)
        {
            var file = PathUtils.GetReplaceKeywordFilePath();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                var list = JsonConvert.DeserializeObject<List<string>>(data);
                command.ReturnKeywordList = list;
            }
        }

        /// <summary>
        /// Same read path, against the replace-text file, and the result goes into ReturnTextList.
        /// </summary>
        public void Handle(GetReplaceTextsCommand command)
        {
            var file = PathUtils.GetReplaceTextFilePath();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                var list = JsonConvert.DeserializeObject<List<string>>(data);
                command.ReturnTextList = list;
            }
        }

        /// <summary>
        /// Same move-to-front update as the search keywords, but it writes the replace-keyword file
        /// shared with the Get handler above.
        /// </summary>
        public void Handle(AppendReplaceKeywordCommand command)
        {
            if (string.IsNullOrEmpty(command.Keywords))
                return;
            var file = PathUtils.GetReplaceKeywordFilePath();

            List<string> list = new List<string>();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                list = JsonConvert.DeserializeObject<List<string>>(data) ?? new List<string>();
            }
            list.Remove(command.Keywords);
            list.Insert(0, command.Keywords);
            File.WriteAllText(file, JsonConvert.SerializeObject(list), Encoding.UTF8);
        }

        /// <summary>
        /// Same move-to-front update, keyed on command.Text instead of Keywords, against the
        /// replace-text file.
        /// </summary>
        public void Handle(AppendReplaceTextCommand command)
        {
            if (string.IsNullOrEmpty(command.Text))
                return;
            var file = PathUtils.GetReplaceTextFilePath();

            List<string> list = new List<string>();
            if (File.Exists(file))
            {
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                list = JsonConvert.DeserializeObject<List<string>>(data) ?? new List<string>();
            }
            list.Remove(command.Text);
            list.Insert(0, command.Text);
            File.WriteAllText(file, JsonConvert.SerializeObject(list), Encoding.UTF8);
        }

        public void Handle(GetDefaultBydCommand command)
        {
            var file = PathUtils.GetDefaultBydFilePath();
            if (File.Exists(file))
            {
                // The default is kept as raw text, not JSON, so the whole file content becomes
                // ReturnTableId exactly as SetDefaultBydCommand wrote it.
                var data = File.ReadAllText(file, Encoding.UTF8) ?? String.Empty;
                command.ReturnTableId = data;
            }
        }

        public void Handle(SetDefaultBydCommand command)
        {
            var file = PathUtils.GetDefaultBydFilePath();
            // Overwrites the file with the table id as plain text; the Get handler above returns
            // this text unchanged.
            File.WriteAllText(file, command.TableId, Encoding.UTF8);
        }
    }
}
