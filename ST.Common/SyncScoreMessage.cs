namespace ST.Common
{
    /// <summary>
    /// 同步评分请求的消息标识
    /// </summary>
    public class SyncScoreMessage
    {
        /// <summary>
        /// ExamScoreNavigateMessage 的发送标识
        /// </summary>
        public static object ModelTarget { get; } = "SyncScoreMessage";
    }
}
