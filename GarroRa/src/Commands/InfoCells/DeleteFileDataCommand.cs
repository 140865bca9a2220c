using NY.Common.Bus;

namespace GarroRa.Commands.InfoCells
{
    /// <summary>
    /// 删除文件数据命令
    /// </summary>
    internal class DeleteFileDataCommand : Command
    {
        /// <summary>
        /// 要删除的文件ID
        /// </summary>
        public long FileId { get; set; }
    }
}
