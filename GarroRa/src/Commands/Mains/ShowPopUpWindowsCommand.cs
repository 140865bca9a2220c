namespace GarroRa.Commands.Mains
{
    /// <summary>
    /// 显示页面窗体
    /// </summary>
    public class ShowPopUpWindowsCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 窗体位置类型。<br />
        /// </summary>
        public enum PositionType
        {
            /// <summary>
            /// 左上角。<br />
            /// </summary>
            TopLeft,

            /// <summary>
            /// 右上角。<br />
            /// </summary>
            TopRight,

            /// <summary>
            /// 左下角。<br />
            /// </summary>
            BottomLeft,

            /// <summary>
            /// 右下角。<br />
            /// </summary>
            BottomRight,

            /// <summary>
            /// 居中。<br />
            /// </summary>
            Center
        }

        /// <summary>
        /// 获取或设置宽度。<br />
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 获取或设置高度。<br />
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 获取或设置标题。<br />
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 获取或设置页面网址。<br />
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 获取或设置是否置顶。<br />
        /// </summary>
        public bool TopMost { get; set; }

        /// <summary>
        /// 获取或设置是否是对话框（弹窗时）。<br />
        /// 为 true 时，必须使用 ShowDialog 显示。<br />
        /// 为 false 时，可以使用 Show 和 ShowDialog 显示。<br />
        /// </summary>
        public bool IsDialog { get; set; }

        /// <summary>
        /// 获取或设置窗体是否可调整。<br />
        /// </summary>
        public bool Resizeable { get; set; }

        /// <summary>
        /// 获取或设置显示位置类型。<br />
        /// </summary>
        public PositionType? Position { get; set; }
    }
}
