namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 同步练习的消息令牌
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 页面加载后播放第一段音频（FirstPlayAudioMessage），与 SyncWordView/SyncWordWriteView 发送的令牌相同
        /// </summary>
        public const string SyncFirstPlayAudio = "FIRST_PLAY_AUDIO_TOKEN";
    }
}
