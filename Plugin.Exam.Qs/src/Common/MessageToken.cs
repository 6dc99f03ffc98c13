namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 音标学习作业（TaskPhoneticLearnVM）与宿主之间的消息令牌
    /// </summary>
    public static class MessageToken
    {
        /// <summary>
        /// 释放当前页（FirstPlayAudioMessage）
        /// </summary>
        public const string ReleasePage = "MessageToken.ReleasePage";

        /// <summary>
        /// 页面加载后播放第一段音频（FirstPlayAudioMessage）
        /// </summary>
        public const string PlayHomeworkFirstAudio = "MessageToken.PlayHomeworkFirstAudio";

        /// <summary>
        /// 上一题（ExamQuestionNavigate）
        /// </summary>
        public const string PlayLastSound = "MessageToken.PlayLastSound";

        /// <summary>
        /// 下一题（ExamQuestionNavigate，AutoNext 为 true）
        /// </summary>
        public const string PlayNextSound = "MessageToken.PlayNextSound";

        /// <summary>
        /// 提交录音评分（ExamScoreNavigateMessage）
        /// </summary>
        public const string HomeworkPaperHttpNavigate = "MessageToken.HomeworkPaperHttpNavigate";
    }
}
