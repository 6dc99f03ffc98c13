/*
 * Represents one past attempt at a read-aloud item and lets the student replay its recording.
 * PlayCommand toggles the shared PlayNetAudio player. A press while audio is playing only stops
 * it. Otherwise the owner page is handed this attempt's score JSON to display and the recording
 * starts. PlayingIconEnable follows playback: it is set when playback starts and cleared by a
 * handler on the player's stop callback.
 */
using System;
using Framework.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NAudio.Wave;
using Plugin.Exam.Qs.HomWork.Pred;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Score;

namespace Plugin.Exam.Qs.ViewModel.SubItem
{
    /// <summary>
    /// 内容跟读的一次作答记录：分数，点击回放这次录音并在页面上显示这次的评分结果
    /// </summary>
    public class HistoryScoreItemViewModel : ViewModelBase
    {
        private readonly TaskPredViewVM m_owner;
        private readonly string m_tagUrl;
        private readonly ScoreRoot m_root;

        /// <param name="owner">所在页面</param>
        /// <param name="tagUrl">页面的评分令牌（标明这条记录属于哪个页面）</param>
        /// <param name="root">这次作答的评分结果</param>
        /// <param name="number">第几次作答</param>
        public HistoryScoreItemViewModel(TaskPredViewVM owner, string tagUrl, ScoreRoot root, int number)
        {
            m_owner = owner;
            m_tagUrl = tagUrl;
            m_root = root;
            Number = number;
        }

        public int Number { get; }

        public string ScoreText
        {
            // A missing root or result shows "0"; otherwise the overall score is rounded, so 91.4
            // shows as "91".
            get { return m_root?.result == null ? "0" : m_root.result.overall.ToString("0"); }
        }

        private bool _PlayingIconEnable;

        /// <summary>
        /// 正在回放这次录音
        /// </summary>
        public bool PlayingIconEnable
        {
            get { return _PlayingIconEnable; }
            set { _PlayingIconEnable = value; RaisePropertyChanged("PlayingIconEnable"); }
        }

        private RelayCommand<string> _PlayCommand;

        /// <summary>
        /// 回放这次录音；正在播放时停止
        /// </summary>
        public RelayCommand<string> PlayCommand
        {
            get { return _PlayCommand ?? (_PlayCommand = new RelayCommand<string>(s => Play())); }
        }

        private void Play()
        {
            var netAudio = PlayNetAudio.Instance;
            // The player is a single shared instance, so a press while any recording is playing,
            // from this item or another, only stops it and a second press is needed to play.
            if (!netAudio.Stoped)
            {
                netAudio.StopPlayback();
                return;
            }
            if (string.IsNullOrEmpty(m_root?.audioUrl)) return;
            try
            {
                // A failure to show the result is logged with the page token and does not prevent
                // playback.
                m_owner.ShowPlayingResult(m_root.ToJson());
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("显示作答结果出错：" + m_tagUrl, ex);
            }
            // Clearing drops any handler left on the shared player by earlier plays before this
            // item's handler is attached.
            netAudio.OnPlayStoped = null;
            EventHandler<StoppedEventArgs> stopped = null;
            stopped = (sender, e) =>
            {
                // The handler detaches itself only if it is still the current one, so it never
                // removes a handler that a later play installed.
                if (netAudio.OnPlayStoped == stopped) netAudio.OnPlayStoped = null;
                PlayingIconEnable = false;
            };
            netAudio.OnPlayStoped += stopped;
            PlayingIconEnable = true;
            string url = m_root.audioUrl;
            // Local files and absolute URLs are played as given; any other value, such as a
            // relative path, is first resolved through WebApiProxy.GetRedirectUrl.
            netAudio.Play(System.IO.File.Exists(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : WebApiProxy.GetRedirectUrl(url));
        }
    }
}
