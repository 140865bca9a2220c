/*
 * Keeps a per-project queue of locally edited cell files and pushes them to the server in the
 * background. Each save writes the bytes to a file named by a new GUID and appends an entry to an
 * in-memory list, which is persisted as JSON. The constructor loads that list and starts three
 * endless background threads that share it. The sync thread uploads one pending entry at a time
 * and then marks it deleted with a short delay. The save thread rewrites the list file when the
 * dirty flag is set, and the clear thread removes expired entries and their files. Command
 * handlers read the newest entry for a unit project, info and file type, mark entries deleted, or
 * report the pending entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using NY.Common.Logging;
using Newtonsoft.Json;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Utils;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.InfoChangedCells;
using GarroRa.Events.Infos;
using GarroRa.Models;
using GarroRa.Utils;

namespace GarroRa.Handlers
{
    class InfoChangedCellHandlers :
        ICommandHandler<GetFileDataCommand>,
        ICommandHandler<SaveFileDataCommand>,
        ICommandHandler<RemoveFileDataCommand>,
        ICommandHandler<GetFileCountCommand>,
        ICommandHandler<GetUnSyncFilesCommand>
    {
        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;
        private readonly ILogFactory _logFactory;
        private readonly ILog _log;
        private readonly long _projectId;
        /// <summary>
        /// Loaded from disk in the constructor and written back by the save thread whenever
        /// _listChanged is set. Additions, removals and flag changes are made under _listLocker,
        /// but some reads and searches happen outside the lock.
        /// </summary>
        private List<ChangedFileModel> _list = new List<ChangedFileModel>();
        /// <summary>
        /// Dirty flag set by every change that must reach disk; SaveTask checks it on each wake-up
        /// and clears it after a successful write.
        /// </summary>
        private bool _listChanged;
        private readonly object _listLocker = new object();
        /// <summary>
        /// Pause after an exception in SyncTask, SaveTask or ClearTask before the loop tries again.
        /// </summary>
        private const int ErrorWaitMilliSeconds = 2000;
        /// <summary>
        /// Used three ways: the start-up delay of SyncTask and SaveTask, SaveTask's wait timeout,
        /// and SyncTask's idle wait when nothing is pending.
        /// </summary>
        private const int SaveTaskWaitMilliSeconds = 3000;
        /// <summary>
        /// Signalled after each list change so SaveTask wakes before its timeout; being auto-reset,
        /// several Sets before one wait release that wait only once.
        /// </summary>
        private readonly AutoResetEvent _saveTaskResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Start-up delay of ClearTask and the pause between its passes (30 s).
        /// </summary>
        private const int ClearTaskWaitMilliSeconds = 30000;
        private const int SyncEmptyWaitMilliSeconds = 3000;
        /// <summary>
        /// Seconds a synced entry stays readable through GetFileDataCommand before ClearTask may
        /// drop it.
        /// </summary>
        private const int DeletedCoolingPeriod = 60;

        /// <summary>
        /// One pending cell file; Id is also the key passed to PathUtils.GetChangeCellPath for its
        /// bytes, and the class is stored as JSON, so renaming properties changes the persisted
        /// format.
        /// </summary>
        class ChangedFileModel
        {
            public string Id { get; set; }

            public long UnitProjectId { get; set; }

            public long InfoId { get; set; }

            public InfoCellFileType CellFileType { get; set; }

            /// <summary>
            /// Creation time; GetFileDataCommand uses it to pick the newest of several entries for
            /// the same key.
            /// </summary>
            public DateTime DateTime { get; set; }

            // 是否被删除了

            public bool Deleted { get; set; }

            /// <summary>
            /// DateTime.MinValue hides the entry from GetFileDataCommand at once and lets the next
            /// ClearTask pass remove it; a future time keeps it readable until then.
            /// </summary>
            public DateTime DeletedTime { get; set; } = DateTime.MinValue;

            // 提交次数
            public int SubmitTimes { get; set; }
        }

        /// <summary>
        /// Reads the JSON list file; a missing file or a file holding JSON null gives an empty
        /// list, while malformed JSON throws out of the constructor.
        /// </summary>
        private List<ChangedFileModel> GetList(long projectId)
        {
            var listPath = PathUtils.GetChangeCellListPath(projectId);
            if (File.Exists(listPath))
            {
                var txt = File.ReadAllText(listPath, Encoding.UTF8);
                return JsonConvert.DeserializeObject<List<ChangedFileModel>>(txt) ?? new List<ChangedFileModel>();
            }
            return new List<ChangedFileModel>();
        }
        /// <summary>
        /// Overwrites the whole list file each time; a null list is written as an empty JSON array.
        /// </summary>
        private void SaveList(long projectId, List<ChangedFileModel> list)
        {
            var listPath = PathUtils.GetChangeCellListPath(projectId);
            IOUtils.CreateDirectoryForFileIfNot(listPath);
            File.WriteAllText(listPath, JsonConvert.SerializeObject(list ?? new List<ChangedFileModel>()), Encoding.UTF8);
        }

        public InfoChangedCellHandlers(
            ICommandSender commandSender,
            IEventPublisher eventPublisher,
            ILogFactory logFactory,
            long projectId)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _logFactory = logFactory;
            _log = logFactory.Create<InfoChangedCellHandlers>();
            _projectId = projectId;
            // Loaded before the threads start so they see entries persisted by an earlier run.
            _list = GetList(projectId);
            // Background threads do not keep the process alive; none of the three loops has an
            // exit.
            new Thread(SyncTask) { IsBackground = true }.Start();
            new Thread(SaveTask) { IsBackground = true }.Start();
            new Thread(ClearTask) { IsBackground = true }.Start();

        }

        /// <summary>
        /// Takes the newest matching entry, deleted or not; if that entry is hidden, it returns
        /// nothing rather than falling back to an older entry. ReturnFileData stays unset when
        /// nothing is found.
        /// </summary>
        public void Handle(GetFileDataCommand command)
        {
            ChangedFileModel model;
            lock (_listLocker)
            {
                model = _list
                    .XFindAll(m =>
                        m.UnitProjectId == command.UnitProjectId &&
                        m.InfoId == command.InfoId &&
                        m.CellFileType == command.CellFileType)
                    .OrderByDesc(m => (m.DateTime))
                    .FirstOrDefault();
            }
            if (model == null) return;
            // Example: an entry synced at 10:00:00 gets DeletedTime 10:01:00, so a read at
            // 10:00:30 still returns its bytes; an entry deleted by Save or Remove carries
            // MinValue and is always skipped.
            if (model.Deleted && model.DeletedTime <= DateTime.Now) return;
            var path = PathUtils.GetChangeCellPath(_projectId, model.Id);
            // The entry can still be listed after ClearTask has deleted its file.
            if (!File.Exists(path)) return;
            command.ReturnFileData = File.ReadAllBytes(path);
        }
        /// <summary>
        /// Skipped entirely for read-only logins; empty or null data throws. Older entries for the
        /// same key are retired first so only the newest bytes get uploaded.
        /// </summary>
        public void Handle(SaveFileDataCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            if (command.FileData == null || command.FileData.Length == 0)
            {
                throw new ArgumentNullException("FileData");
            }
            lock (_listLocker)
            {
                var list = _list.XFindAll(m =>
                        m.UnitProjectId == command.UnitProjectId &&
                        m.InfoId == command.InfoId &&
                        m.CellFileType == command.CellFileType);
                if (list?.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        item.Deleted = true;
                        // MinValue rather than a future time: no cooling period, so ClearTask
                        // removes these on its next pass and SyncTask never picks them.
                        item.DeletedTime = DateTime.MinValue;
                    }
                    _listChanged = true;
                    _saveTaskResetEvent.Set();
                }
            }
            // The file is written before its entry is added, so any entry SyncTask finds already
            // has its bytes on disk.
            var newId = Guid.NewGuid().ToString();
            var path = PathUtils.GetChangeCellPath(_projectId, newId);
            IOUtils.CreateDirectoryForFileIfNot(path);
            File.WriteAllBytes(path, command.FileData);
            lock (_listLocker)
            {
                _list.Add(new ChangedFileModel
                {
                    Id = newId,
                    UnitProjectId = command.UnitProjectId,
                    InfoId = command.InfoId,
                    CellFileType = command.CellFileType,
                    DateTime = DateTime.Now
                });
                _listChanged = true;
                _saveTaskResetEvent.Set();
            }

        }
        /// <summary>
        /// Marks every entry for the key as deleted without adding one; their files disappear on
        /// the next ClearTask pass. Does nothing for read-only logins or when no entry matches.
        /// </summary>
        public void Handle(RemoveFileDataCommand command)
        {
            if (ClientLoginType.ReadOnly) return;
            lock (_listLocker)
            {
                var list = _list.XFindAll(m =>
                     m.UnitProjectId == command.UnitProjectId &&
                     m.InfoId == command.InfoId &&
                     m.CellFileType == command.CellFileType);
                if (list?.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        item.Deleted = true;
                        item.DeletedTime = DateTime.MinValue;
                    }
                    _listChanged = true;
                    _saveTaskResetEvent.Set();
                }
            }
        }

        public void Handle(GetFileCountCommand command)
        {
            lock (_listLocker)
            {
                // Counts entries not yet uploaded and not removed.
                command.ReturnAmount = _list.XFindAll(m => !m.Deleted).Count;
            }
        }

        /// <summary>
        /// Always sets a non-null list holding the file paths of entries still waiting for upload.
        /// </summary>
        public void Handle(GetUnSyncFilesCommand command)
        {
            command.ReturnUnSyncFiles = new List<string>();
            lock (_listLocker)
            {
                var list = _list.XFindAll(m => !m.Deleted);
                foreach (var item in list)
                {
                    command.ReturnUnSyncFiles.Add(PathUtils.GetChangeCellPath(_projectId, item.Id));
                }
            }
        }

        #region SyncTask
        /// <summary>
        /// Uploads one pending entry per loop. A failed upload leaves the entry non-deleted, so it
        /// is retried after ErrorWaitMilliSeconds.
        /// </summary>
        private void SyncTask()
        {
            // Joining the current thread can never complete, so this blocks for the full timeout
            // and acts as a sleep.
            Thread.CurrentThread.Join(SaveTaskWaitMilliSeconds);
            while (true)
            {
                _log.Info("do SyncTask");
                try
                {
                    var item = _list.XFind(m => !m.Deleted);
                    if (item != null)
                    {
                        // If the local file is missing, SyncToServer returns without uploading and
                        // the entry is still marked deleted below.
                        SyncToServer(item);
                        lock (_listLocker)
                        {
                            // Skipped when a Save or Remove marked the entry during the upload, so
                            // their MinValue deletion time is kept.
                            if (!item.Deleted)
                            {
                                item.Deleted = true;
                                item.DeletedTime = DateTime.Now.AddSeconds(DeletedCoolingPeriod);
                                _listChanged = true;
                                _saveTaskResetEvent.Set();
                            }
                        }
                    }
                    else
                    {
                        Thread.CurrentThread.Join(SaveTaskWaitMilliSeconds);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("do SyncTask error", ex);
                    Thread.CurrentThread.Join(ErrorWaitMilliSeconds);
                }
            }
        }
        /// <summary>
        /// Asks the server for temporary upload details under the fixed name "cell.data" and the
        /// byte length. It puts the bytes to the returned URL with its authorization and returns
        /// the server-side file path.
        /// </summary>
        private string UploadData(byte[] data)
        {
            var result = _commandSender.SendAndGetResult(
                new GetTempFileUploadInfoCommand { FileName = "cell.data", FileLength = data.Length },
                m => m.ReturnResult);
            QCloudUtils.Put(result.PutUrl, result.Authorization, data);
            return result.FilePath;
        }
        /// <summary>
        /// Uploads the file's bytes, registers them with UpdateCellCommand to get a new cell file
        /// id, then publishes UpdateCellEvent carrying that id and the uploaded bytes. Any failure
        /// throws to SyncTask before the event is published.
        /// </summary>
        private void SyncToServer(ChangedFileModel file)
        {
            _log.Info($"sync,projectId:{_projectId} data:{JsonConvert.SerializeObject(file)}");
            var path = PathUtils.GetChangeCellPath(_projectId, file.Id);
            if (!File.Exists(path))
            {
                return;
            }
            var bytes = File.ReadAllBytes(path);
            var newFilePath = UploadData(bytes);
            var newCellFileId = _commandSender.SendAndGetResult(new UpdateCellCommand
            {
                CellFileType = file.CellFileType,
                InfoId = file.InfoId,
                CellFilePath = newFilePath
            }, m => m.ReturnCellFileId);
            _log.Info($"sync success,projectId:{_projectId} cellFileId:{newCellFileId} data:{JsonConvert.SerializeObject(file)}");

            _eventPublisher.Publish(new UpdateCellEvent
            {
                DateTime = DateTime.Now,
                UnitProjectId = file.UnitProjectId,
                InfoId = file.InfoId,
                CellFileType = file.CellFileType,
                NewCellFileId = newCellFileId,
                NewCellData = bytes
            });
        }
        #endregion

        #region SaveTask
        /// <summary>
        /// Writes the list only when _listChanged is set, so a wake-up without changes costs
        /// nothing.
        /// </summary>
        private void SaveTask()
        {
            _saveTaskResetEvent.WaitOne(SaveTaskWaitMilliSeconds);
            while (true)
            {
                _log.Info("do SaveTask");
                // Returns early on a Set or after 3 s, so a write happens at most about 3 s after
                // a change.
                _saveTaskResetEvent.WaitOne(SaveTaskWaitMilliSeconds);
                try
                {
                    if (_listChanged)
                    {
                        SaveList(_projectId, _list);
                        lock (_listLocker)
                        {
                            _listChanged = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("do SaveTask error", ex);
                    // Waiting on the event here means a new change can cut the error pause short.
                    _saveTaskResetEvent.WaitOne(ErrorWaitMilliSeconds);
                }
            }
        }
        #endregion

        #region ClearTask
        /// <summary>
        /// Every 30 s it deletes the files and entries whose DeletedTime has passed, then asks
        /// SaveTask to persist the shorter list.
        /// </summary>
        private void ClearTask()
        {
            Thread.CurrentThread.Join(ClearTaskWaitMilliSeconds);
            while (true)
            {
                _log.Info("do ClearTask");
                try
                {
                    // Strict comparison: an entry expires only once the current time is past
                    // DeletedTime. Example: synced at 10:00:00 it expires after 10:01:00 and goes
                    // on the first pass after that, up to about 30 s later.
                    var list = _list.XFindAll(m => m.Deleted && m.DeletedTime < DateTime.Now);
                    if (list?.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            var path = PathUtils.GetChangeCellPath(_projectId, item.Id);
                            if (File.Exists(path))
                            {
                                // Each file is deleted before its entry is removed, so a failure
                                // here keeps the entry for the next pass.
                                File.Delete(path);
                            }
                            lock (_listLocker)
                            {
                                _list.Remove(item);
                            }
                        }
                        lock (_listLocker)
                        {
                            _listChanged = true;
                        }
                        _saveTaskResetEvent.Set();
                    }
                    // Inside the try, so after an exception the next pass comes after
                    // ErrorWaitMilliSeconds instead of 30 s.
                    Thread.CurrentThread.Join(ClearTaskWaitMilliSeconds);
                }
                catch (Exception ex)
                {
                    _log.Error("do ClearTask error", ex);
                    Thread.CurrentThread.Join(ErrorWaitMilliSeconds);
                }
            }
        }
        #endregion
    }
}
