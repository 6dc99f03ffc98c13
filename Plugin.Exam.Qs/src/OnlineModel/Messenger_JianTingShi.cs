namespace Plugin.Exam.Qs.OnlineModel
{
    /// <summary>
    /// 读单词页面（TaskWordView）的消息令牌
    /// </summary>
    public static class Messenger_JianTingShi
    {
        /// <summary>
        /// 页面加载后请求播放第一段音频（FirstPlayAudioMessage），即 TaskWordVM 接收的令牌
        /// </summary>
        public const string AutoPlayAudioMessage = "AutoPlayAudio_TaskWordVM";
    }
}
