namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 拼写练习（SyncWordWriteViewModel）与宿主之间的消息令牌
    /// </summary>
    public static class ConstantsHelper
    {
        /// <summary>
        /// 页面打开时通知宿主锁定主页切换（bool）
        /// </summary>
        public const string BlockHomeChangeActionKey = "ConstantsHelper.BlockHomeChangeActionKey";

        /// <summary>
        /// 上一题、下一题、题目列表（ExamQuestionNavigate）
        /// </summary>
        public const string SyncQuestionNavigate = "ConstantsHelper.SyncQuestionNavigate";

        /// <summary>
        /// 提交拼写结果（ExamScoreNavigateMessage）
        /// </summary>
        public const string ExamScoreInfo = "ConstantsHelper.ExamScoreInfo";
    }
}
