using System.Collections.Generic;


namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 获取目录树
    /// </summary>
    class GetFoldersCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public List<Models.FolderModel> ReturnFolders { get; set; }
    }
}
