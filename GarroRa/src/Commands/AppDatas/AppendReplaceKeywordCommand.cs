
namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 追加替换关键词命令。<br />
    /// </summary>
    class AppendReplaceKeywordCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置关键词。<br />
        /// </summary>
        public string Keywords { get; set; }
    }
}
