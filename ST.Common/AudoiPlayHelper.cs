/*
 * Wraps a single PlayNetAudio so that each new request replaces the current one and reports its
 * own end through a per-call callback.
 */
using System;

namespace ST.Common
{
    /// <summary>
    /// 基础页面的音频播放：同一时间只播放一个音频，新的播放会先停止之前的播放。
    /// </summary>
    public class AudoiPlayHelper
    {
        private static readonly AudoiPlayHelper _instance = new AudoiPlayHelper();

        public static AudoiPlayHelper Instance
        {
            get { return _instance; }
        }

        private readonly PlayNetAudio m_player = new PlayNetAudio();

        /// <summary>
        /// 播放音频地址，结束（或无法播放）时调用 onStopped
        /// </summary>
        public void PlayNetAudio(string audioUrl, Action onStopped)
        {
            // The old handler is detached before stopping, so stopping the old audio no longer
            // reaches the previous caller's onStopped.
            m_player.OnPlayStoped = null;
            m_player.StopPlayback();
            if (string.IsNullOrEmpty(audioUrl))
            {
                // An empty URL reports completion at once, so the caller sees the same end signal
                // as after real playback.
                onStopped?.Invoke();
                return;
            }
            m_player.OnPlayStoped = (s, e) => onStopped?.Invoke();
            m_player.Play(audioUrl);
        }
    }
}
