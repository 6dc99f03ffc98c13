namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 计分方式（SubmitRecordModel.score_type）
    /// </summary>
    public enum PaperScoreType
    {
        /// <summary>
        /// 单题计分
        /// </summary>
        SingleScore = 1
    }
}
