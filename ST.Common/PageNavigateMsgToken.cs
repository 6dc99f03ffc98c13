namespace ST.Common
{
    /// <summary>
    /// 页面导航消息标识
    /// </summary>
    public class PageNavigateMsgToken
    {
        /// <summary>
        /// 提交试卷小题（ExamScoreNavigateMessage）
        /// </summary>
        public static object PaperDetail { get; } = "PaperDetail";
    }
}
