namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 重命名文件夹
    /// </summary>
    class UpdateFolderNameCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 文件夹Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
