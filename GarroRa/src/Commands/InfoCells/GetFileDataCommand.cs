using NY.Common.Bus;

namespace GarroRa.Commands.InfoCells
{
    /// <summary>
    /// 获取文件数据命令
    /// </summary>
    internal class GetFileDataCommand : Command
    {
        /// <summary>
        /// 获取的文件ID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public byte[] ReturnFileData { get; set; }
    }
}
