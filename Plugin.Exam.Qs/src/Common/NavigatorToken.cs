namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 读单词作业（TaskWordVM）与宿主之间的消息令牌
    /// </summary>
    public static class NavigatorToken
    {
        /// <summary>
        /// 下一题（ExamQuestionNavigate，AutoNext 为 true）
        /// </summary>
        public const string NavigatorNext = "NavigatorToken.NavigatorNext";

        /// <summary>
        /// 上一题（ExamQuestionNavigate）
        /// </summary>
        public const string NavigatorLast = "NavigatorToken.NavigatorLast";

        /// <summary>
        /// 打开发音纠正弹窗（MispronPopupModel）
        /// </summary>
        public const string NavigatorTokenMispron = "NavigatorToken.NavigatorTokenMispron";

        /// <summary>
        /// 提交录音评分（ExamScoreNavigateMessage）
        /// </summary>
        public const string NavigatorTokenWordScore = "NavigatorToken.NavigatorTokenWordScore";

        /// <summary>
        /// 关闭发音纠正弹窗（string）
        /// </summary>
        public const string closeMispronPopup = "resetStartRecordBtn";
    }
}
