/*
 * QsBaseViewModel moves this from Recording to StopRecord when recording ends.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 作答录音的状态：未录音、录音中、录音已停止
    /// </summary>
    public enum RecordState
    {
        UnRecord,
        Recording,
        StopRecord
    }
}
