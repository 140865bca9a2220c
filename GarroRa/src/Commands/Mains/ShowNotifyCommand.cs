namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 显示提示窗口命令。<br />
    /// </summary>
    public class ShowNotifyCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置内容。<br />
        /// </summary>
        /// <value>内容。</value>
        public string Content { get; set; }

        /// <summary>
        /// 获取或设置显示时长，单位：秒。<br />
        /// </summary>
        /// <value>显示时长，单位：秒。</value>
        public int? DurationSecond { get; set; }

        /// <summary>
        /// 构造函数。<br />
        /// </summary>
        public ShowNotifyCommand()
        {
            // The parameterless constructor fills Content with a default message, so a notify sent
            // without text still shows something; DurationSecond stays null here.
            this.Content = "操作完成";
        }

        /// <summary>
        /// 构造函数。<br />
        /// </summary>
        /// <param name="content">提示内容。</param>
        public ShowNotifyCommand(string content)
        {
            // DurationSecond is left null by this overload; only the two-argument constructor sets
            // a duration.
            this.Content = content;
        }

        /// <summary>
        /// 构造函数。<br />
        /// </summary>
        /// <param name="content">提示内容。</param>
        /// <param name="durationSecond">持续时长，单位：秒。</param>
        public ShowNotifyCommand(string content, int durationSecond)
        {
            this.Content = content;
            // The int argument is stored into the nullable property, so a command built this way
            // always carries a duration value, even zero or a negative number.
            this.DurationSecond = durationSecond;
        }
    }
}
