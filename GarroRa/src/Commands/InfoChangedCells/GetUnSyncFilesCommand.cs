/*
 * Command requesting files not yet synced; ReturnUnSyncFiles holds the resulting list of strings.
 */
using NY.Common.Bus;
using System.Collections.Generic;

namespace GarroRa.Commands.InfoChangedCells
{
    /// <summary>
    /// 获取未同步的文件列表
    /// </summary>
    internal class GetUnSyncFilesCommand : Command
    {
        public List<string> ReturnUnSyncFiles { get; set; }
    }
}
