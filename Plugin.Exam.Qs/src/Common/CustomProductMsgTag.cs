namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 音标练习（SyncSoundMarkViewModel）与宿主之间的消息令牌
    /// </summary>
    public static class CustomProductMsgTag
    {
        /// <summary>
        /// 释放当前页（FirstPlayAudioMessage）
        /// </summary>
        public const string CloseCustomPageMsg = "CustomProductMsgTag.CloseCustomPageMsg";

        /// <summary>
        /// 上一题（ExamQuestionNavigate）
        /// </summary>
        public const string CustomRequestPrevMsg = "CustomProductMsgTag.CustomRequestPrevMsg";

        /// <summary>
        /// 下一题（ExamQuestionNavigate）
        /// </summary>
        public const string CustomRequestNextMsg = "CustomProductMsgTag.CustomRequestNextMsg";

        /// <summary>
        /// 打开题目列表（ExamQuestionNavigate）
        /// </summary>
        public const string CustomLoadQsListMsg = "CustomProductMsgTag.CustomLoadQsListMsg";

        /// <summary>
        /// 重做本题（bool）
        /// </summary>
        public const string CustomRequestRestartMsg = "CustomProductMsgTag.CustomRequestRestartMsg";

        /// <summary>
        /// 提交录音评分（ExamScoreNavigateMessage）
        /// </summary>
        public const string ExamScoreNavigateMsg = "CustomProductMsgTag.ExamScoreNavigateMsg";
    }
}
