using GarroRa.Models;

namespace GarroRa.Commands.InfoChangedCells
{
    /// <summary>
    /// 获取表格调整涉及文件。<br />
    /// </summary>
    class GetFileCountCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回涉及文件数。<br />
        /// </summary>
        public int ReturnAmount { get; set; }
    }
}
