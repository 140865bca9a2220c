namespace GarroRa.Commands.Apis.Common
{
    /// <summary>
    /// 删除登录日志
    /// </summary>
    public class DeleteLoginLogCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// User whose login log is removed, sent together with the token.
        /// </summary>
        public string UserId { get; set; }
    }
}
