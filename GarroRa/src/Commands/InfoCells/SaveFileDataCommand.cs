using NY.Common.Bus;

namespace GarroRa.Commands.InfoCells
{
    /// <summary>
    /// 保存文件数据命令
    /// </summary>
    internal class SaveFileDataCommand : Command
    {
        /// <summary>
        /// 保存的文件ID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 保存的文件内容
        /// </summary>
        public byte[] FileData { get; set; }
    }
}
