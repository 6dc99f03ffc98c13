/*
 * Names the exam steps. QsBaseViewModel keeps the next one in _NextFlowType and passes it to
 * BeginExam when audio ends.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 考试流程的步骤：题目音频、提示音频、准备、小题音频、开始录音提示、作答、停止录音提示、下一题
    /// </summary>
    public enum ExamFlowType
    {
        /// <summary>
        /// 播放大题标题音频（流程的第一步）
        /// </summary>
        TitleAudio,
        PromptAudio,
        PrepareTime,
        QuestionAudio,
        StartRecordAudio,
        AnswerTime,
        StopRecordAudio,
        NextQs
    }
}
