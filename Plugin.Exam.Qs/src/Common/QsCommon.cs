namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 背单词作业（TaskReciteWordVM）的按钮文字、帮助文字与消息令牌
    /// </summary>
    public static class QsCommon
    {
        public const string BtnNextText = "下一题";
        public const string BtnCompleteText = "完成";

        /// <summary>
        /// 帮助：怎样作答
        /// </summary>
        public const string ReciteWordHelp1 = "看中文释义和图片，按录音键说出对应的英文单词。";

        /// <summary>
        /// 帮助：怎样算通过
        /// </summary>
        public const string ReciteWordHelp2 = "得分 60 分及以上为通过；未通过时会依次提示首字母和整个单词。";

        /// <summary>
        /// 上一题（ExamQuestionNavigate）
        /// </summary>
        public const string MsgRequestUpOne = "QsCommon.MsgRequestUpOne";

        /// <summary>
        /// 下一题（ExamQuestionNavigate）
        /// </summary>
        public const string MsgRequestDownOne = "QsCommon.MsgRequestDownOne";

        /// <summary>
        /// 打开题目列表（ExamQuestionNavigate）
        /// </summary>
        public const string MsgOpenMenu = "QsCommon.MsgOpenMenu";

        /// <summary>
        /// 重做本题（bool）
        /// </summary>
        public const string MsgRestartPage = "QsCommon.MsgRestartPage";

        /// <summary>
        /// 提交录音评分（ExamScoreNavigateMessage）
        /// </summary>
        public const string MsgBeginScore = "QsCommon.MsgBeginScore";
    }
}
