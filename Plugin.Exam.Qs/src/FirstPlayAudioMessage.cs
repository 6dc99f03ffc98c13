/*
 * Carries an audio string through the messenger. Pages use it both to start first playback and to
 * signal that a page is being released.
 */
namespace Plugin.Exam.Qs
{
    /// <summary>
    /// 页面加载完成后请求播放第一段音频的消息；也用作"释放页面"的通知
    /// </summary>
    public class FirstPlayAudioMessage
    {
        public FirstPlayAudioMessage(string audioStr)
        {
            AudioStr = audioStr;
        }

        /// <summary>
        /// 要播放的音频（为空时由页面播放自己的题目音频）
        /// </summary>
        public string AudioStr { get; set; }
    }
}
