/*
 * Question kinds: listening single choice, imitation reading and spoken answer.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 题型：听力选择、模仿朗读、口语录音
    /// </summary>
    public enum QuestionType
    {
        HearingSingleChoice,
        RepeatImitate,
        SpokenOral
    }
}
