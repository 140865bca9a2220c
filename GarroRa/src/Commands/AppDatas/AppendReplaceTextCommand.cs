
namespace GarroRa.Commands.AppDatas
{
    /// <summary>
    /// 追加替换文本命令。<br />
    /// </summary>
    class AppendReplaceTextCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置文本。<br />
        /// </summary>
        public string Text { get; set; }
    }
}
