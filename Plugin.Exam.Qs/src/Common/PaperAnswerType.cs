namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 作答内容的类型（SubmitRecordModel.item_answer_type）
    /// </summary>
    public enum PaperAnswerType
    {
        /// <summary>
        /// 文本（口语题的参考答案按文本评分）
        /// </summary>
        String = 2
    }
}
