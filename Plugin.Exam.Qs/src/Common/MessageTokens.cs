namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 背单词练习（SyncReciteWordViewModel）与宿主之间的消息令牌
    /// </summary>
    public static class MessageTokens
    {
        /// <summary>
        /// 释放当前页（FirstPlayAudioMessage）
        /// </summary>
        public const string ReleasePageToken = "MessageTokens.ReleasePageToken";

        /// <summary>
        /// 上一题（ExamQuestionNavigate）
        /// </summary>
        public const string LastQsToken = "MessageTokens.LastQsToken";

        /// <summary>
        /// 下一题（ExamQuestionNavigate）
        /// </summary>
        public const string NextQsToken = "MessageTokens.NextQsToken";

        /// <summary>
        /// 打开题目列表（ExamQuestionNavigate）
        /// </summary>
        public const string OpenListToken = "MessageTokens.OpenListToken";

        /// <summary>
        /// 重做本题（bool）
        /// </summary>
        public const string RestartQsToken = "MessageTokens.RestartQsToken";

        /// <summary>
        /// 提交录音评分（ExamScoreNavigateMessage）
        /// </summary>
        public const string NavigateToExamViewToken = "MessageTokens.NavigateToExamViewToken";
    }
}
