namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 删除文件夹
    /// </summary>
    class DeleteFolderCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 文件夹Id
        /// </summary>
        public long Id { get; set; }
    }
}
