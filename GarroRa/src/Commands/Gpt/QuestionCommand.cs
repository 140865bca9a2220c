namespace GarroRa.Commands.Gpt
{
    /// <summary>
    /// 提问命令。<br />
    /// </summary>
    class QuestionCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置内容。<br />
        /// </summary>
        public string Content { get; set; }
    }
}
