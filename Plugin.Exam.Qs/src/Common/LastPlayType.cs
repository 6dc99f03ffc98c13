namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 回放哪一次作答录音
    /// </summary>
    public enum LastPlayType
    {
        LastAudio
    }
}
