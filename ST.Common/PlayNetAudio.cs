using System;
using Framework.Logging;
using NAudio.Wave;

namespace ST.Common
{
    /// <summary>
    /// 播放网络（或本地）音频地址，播放结束或被停止时触发 OnPlayStoped。
    /// </summary>
    public class PlayNetAudio
    {
        private static readonly PlayNetAudio _instance = new PlayNetAudio();

        /// <summary>
        /// 共用实例
        /// </summary>
        public static PlayNetAudio Instance
        {
            get { return _instance; }
        }

        private IWavePlayer m_player;
        private WaveStream m_reader;
        private readonly object m_lock = new object();

        internal PlayNetAudio()
        {
        }

        /// <summary>
        /// 播放结束（含停止、播放出错）时的回调
        /// </summary>
        public EventHandler<StoppedEventArgs> OnPlayStoped { get; set; }

        /// <summary>
        /// 当前没有音频在播放
        /// </summary>
        public bool Stoped
        {
            get
            {
                var player = m_player;
                return player == null || player.PlaybackState == PlaybackState.Stopped;
            }
        }

        /// <summary>
        /// 停止当前播放，再播放 audioUrl
        /// </summary>
        public void Play(string audioUrl)
        {
            StopPlayback();
            try
            {
                lock (m_lock)
                {
                    m_reader = new MediaFoundationReader(audioUrl);
                    m_player = new WaveOutEvent();
                    m_player.PlaybackStopped += OnPlaybackStopped;
                    m_player.Init(m_reader);
                    m_player.Play();
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("播放音频异常：" + audioUrl, ex);
                Release(m_player);
                OnPlayStoped?.Invoke(this, new StoppedEventArgs(ex));
            }
        }

        /// <summary>
        /// 停止播放；正在播放时触发 OnPlayStoped
        /// </summary>
        public void StopPlayback()
        {
            try
            {
                if (Release(m_player))
                {
                    OnPlayStoped?.Invoke(this, new StoppedEventArgs());
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("停止播放异常", ex);
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public void StopPlay()
        {
            StopPlayback();
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (Release(sender as IWavePlayer))
            {
                OnPlayStoped?.Invoke(this, e);
            }
        }

        /// <summary>
        /// 停止并释放 player 及其读取器；player 不是当前播放器时返回 false
        /// </summary>
        private bool Release(IWavePlayer player)
        {
            lock (m_lock)
            {
                if (player == null || player != m_player)
                {
                    return false;
                }
                player.PlaybackStopped -= OnPlaybackStopped;
                player.Dispose();
                m_reader?.Dispose();
                m_player = null;
                m_reader = null;
                return true;
            }
        }
    }
}
