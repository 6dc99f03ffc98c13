/*
 * Base class for exam question pages. It plays question audio and local prompt sounds through the
 * shared GlobalUser.WavePlayer, records answers through GlobalUser.Recorder into temporary WAV
 * files, and replays earlier attempts through PlayNetAudio. Subclasses drive the exam by setting
 * _NextFlowType and overriding BeginExam; PlayAudio and PlaySysAudio call BeginExam(_NextFlowType)
 * on the UI thread when playback ends, fails, or has no source. Each playback is tied to its own
 * stop handler, so a player stopped through StopWavePlayer does not advance the flow. Progress,
 * next-question and finished notices reach the host through the MvvmLight Messenger, and Dispose
 * stops activity and unregisters the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Framework.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using ST.Common;
using ST.Common.WebApi;
using ST.Models.Paper;
using VoiceRecorder.Audio;

namespace Plugin.Exam.Qs.ViewModel
{
    /// <summary>
    /// 所有题目页面的基类：播放题目音频与系统提示音、录音、计时与进度、回放历史录音，
    /// 并把进度、下一题、完成作业通知宿主
    /// </summary>
    public abstract class QsBaseViewModel : ViewModelBase, IDisposable
    {
        #region 消息令牌

        /// <summary>
        /// 进度（发送 QsBaseViewModel 本身）
        /// </summary>
        public static readonly string ProgressToken = "QsBaseViewModel.Progress";

        /// <summary>
        /// 本题结束，进入下一题（发送 QsBaseViewModel 本身）
        /// </summary>
        public static readonly string NextQsViewToken = "QsBaseViewModel.NextQsView";

        /// <summary>
        /// 作业的最后一题已完成（发送 QsBaseViewModel 本身）
        /// </summary>
        public static readonly string FinishedTaskToken = "QsBaseViewModel.FinishedTask";

        /// <summary>
        /// 释放页面（FirstPlayAudioMessage）
        /// </summary>
        public static readonly string FirstPlayAudioModelTarget = "QsBaseViewModel.FirstPlayAudioModelTarget";

        /// <summary>
        /// 页面加载后播放第一段音频（FirstPlayAudioMessage）
        /// </summary>
        public static readonly string FirstPlayAudioModelTarget_Self = "QsBaseViewModel.FirstPlayAudioModelTarget_Self";

        /// <summary>
        /// 释放页面（string）
        /// </summary>
        public object ReleasePageToken { get; } = "QsBaseViewModel.ReleasePageToken";

        /// <summary>
        /// 页面音频消息（FirstPlayAudioMessage）
        /// </summary>
        public object PageAudioToken { get; } = "QsBaseViewModel.PageAudioToken";

        /// <summary>
        /// 实时评分反馈令牌的前缀
        /// </summary>
        public string RealtimeFeedbackTokenPrefix { get; } = "QsBaseViewModel.RealtimeFeedback_";

        #endregion

        #region 字段

        /// <summary>
        /// 跳过当前步骤的按钮
        /// </summary>
        protected Button _BtnSkipNext;

        /// <summary>
        /// 计时器（由各页面创建）
        /// </summary>
        protected DispatcherTimer _dTimer;

        /// <summary>
        /// 当前音频播放结束后进入的步骤
        /// </summary>
        protected ExamFlowType _NextFlowType = ExamFlowType.TitleAudio;

        /// <summary>
        /// This class never sets Recording itself. OnRecorderStopped1 and OnAnswerTimerTick only
        /// move it from Recording to StopRecord, and OnAnswerTimerTick does nothing unless it is
        /// Recording.
        /// </summary>
        protected RecordState _Recording = RecordState.UnRecord;

        /// <summary>
        /// 评分方式，随评分请求带出
        /// </summary>
        protected string _scoreType = "2";

        /// <summary>
        /// 录音文件（临时文件夹下的完整路径），每次录音一个新文件
        /// </summary>
        protected string _waveFileName;

        /// <summary>
        /// Once set, every deferred callback this class queues (flow continuation, playback end,
        /// recorder stop, replay end) becomes a no-op.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Set only by PlayRecorder1, so that the wave file name is replaced after that recording
        /// stops. The exam path picks its fresh name before recording instead.
        /// </summary>
        private bool m_renewWaveFileAfterStop;
        /// <summary>
        /// m_player and m_playerStopped identify the playback this page started. A stop handler
        /// continues the flow only while it is still the one stored in m_playerStopped.
        /// </summary>
        private IWavePlayer m_player;
        /// <summary>
        /// Lets Dispose leave a prompt sound playing to its end while it stops question audio.
        /// </summary>
        private bool m_playerIsSysAudio;
        private EventHandler<StoppedEventArgs> m_playerStopped;
        /// <summary>
        /// The timer that OnAnswerTimerTick is attached to, kept so the handler is attached to a
        /// given timer only once.
        /// </summary>
        private DispatcherTimer m_recordTimer;
        /// <summary>
        /// Stop handler of this page's latest attempt replay. An older replay's handler finds a
        /// mismatch and leaves the icons alone.
        /// </summary>
        private EventHandler<StoppedEventArgs> m_attemptStopped;

        #endregion

        protected QsBaseViewModel()
        {
            // Every page starts with a fresh temporary file name, so PlayRecorder1 has a target
            // before any exam step has run.
            _waveFileName = NewWaveFileName();
        }

        #region 属性

        private string _PromptCommandText;

        /// <summary>
        /// 当前步骤的提示文字
        /// </summary>
        public string PromptCommandText
        {
            get { return _PromptCommandText; }
            set { _PromptCommandText = value; RaisePropertyChanged("PromptCommandText"); }
        }

        private int _PlayTime;

        /// <summary>
        /// 已用时间（计时器的步数）
        /// </summary>
        public int PlayTime
        {
            get { return _PlayTime; }
            set { _PlayTime = value; RaisePropertyChanged("PlayTime"); }
        }

        private int _TotalTime;

        /// <summary>
        /// 当前步骤的总时间（计时器的步数）
        /// </summary>
        public int TotalTime
        {
            get { return _TotalTime; }
            set { _TotalTime = value; RaisePropertyChanged("TotalTime"); }
        }

        private string _QsID;

        public string QsID
        {
            get { return _QsID; }
            set { _QsID = value; RaisePropertyChanged("QsID"); }
        }

        private string _QsTitle;

        public string QsTitle
        {
            get { return _QsTitle; }
            set { _QsTitle = value; RaisePropertyChanged("QsTitle"); }
        }

        private string _QsTitleContent;

        public string QsTitleContent
        {
            get { return _QsTitleContent; }
            set { _QsTitleContent = value; RaisePropertyChanged("QsTitleContent"); }
        }

        private string _QsTitleAudio;

        /// <summary>
        /// 大题标题音频地址
        /// </summary>
        public string QsTitleAudio
        {
            get { return _QsTitleAudio; }
            set { _QsTitleAudio = value; RaisePropertyChanged("QsTitleAudio"); }
        }

        private Paper_DetailItem _PaperDetailItem;

        /// <summary>
        /// 当前大题
        /// </summary>
        public Paper_DetailItem PaperDetailItem
        {
            get { return _PaperDetailItem; }
            set { _PaperDetailItem = value; RaisePropertyChanged("PaperDetailItem"); }
        }

        private List<Paper_InfoItem> _PaperItems;

        /// <summary>
        /// 大题下的小题（按 info_sort 排序）
        /// </summary>
        public List<Paper_InfoItem> PaperItems
        {
            get { return _PaperItems; }
            set { _PaperItems = value; RaisePropertyChanged("PaperItems"); }
        }

        private int _QsIndex;

        /// <summary>
        /// 当前题目的索引（从 0 开始）
        /// </summary>
        public int QsIndex
        {
            get { return _QsIndex; }
            set
            {
                _QsIndex = value;
                // CurIndex and IsLatestItem are computed from QsIndex, so their change notices are
                // raised here too; the QsCount setter does the same for IsLatestItem.
                RaisePropertyChanged("QsIndex");
                RaisePropertyChanged("CurIndex");
                RaisePropertyChanged("IsLatestItem");
            }
        }

        private int _QsCount;

        /// <summary>
        /// 题目总数
        /// </summary>
        public int QsCount
        {
            get { return _QsCount; }
            set
            {
                _QsCount = value;
                RaisePropertyChanged("QsCount");
                RaisePropertyChanged("IsLatestItem");
            }
        }

        /// <summary>
        /// 当前题目的索引，0 为第一题
        /// </summary>
        public int CurIndex
        {
            get { return QsIndex; }
        }

        /// <summary>
        /// 是否最后一题
        /// </summary>
        public bool IsLatestItem
        {
            // With QsCount 5, index 4 and above count as the last item. With QsCount 0, even index
            // 0 counts as last, because 0 >= -1.
            get { return QsIndex >= QsCount - 1; }
        }

        private string _NextOrCompleteText;

        /// <summary>
        /// "下一题"或"完成"按钮文字
        /// </summary>
        public string NextOrCompleteText
        {
            get { return _NextOrCompleteText; }
            set { _NextOrCompleteText = value; RaisePropertyChanged("NextOrCompleteText"); }
        }

        public string NextText
        {
            get { return "下一题"; }
        }

        public string CompleteText
        {
            get { return "完成"; }
        }

        /// <summary>
        /// 页面名称，随评分请求带出
        /// </summary>
        public string Name
        {
            // Uses the runtime type, so each subclass reports its own class name.
            get { return GetType().Name; }
        }

        /// <summary>
        /// 页面打开后等待多久播放第一段音频（毫秒）
        /// </summary>
        public int WaitForFirstPlayAudio { get; } = 1000;

        /// <summary>
        /// 答对后等待多久自动进入下一题（毫秒）
        /// </summary>
        public int SucceedSleepMillisecond { get; } = 1500;

        /// <summary>
        /// 答错后等待多久再提示（毫秒）
        /// </summary>
        public int FailedSleepMillisecond { get; } = 1500;

        /// <summary>
        /// "提示答案"显示多久（毫秒）
        /// </summary>
        public int ReminderSleepMillisecond { get; } = 2000;

        /// <summary>
        /// 录音设备名称（默认麦克风）
        /// </summary>
        public string CaptureDevice
        {
            get
            {
                try
                {
                    // Reports the name of device index 0, or an empty string when there is no
                    // device or the query throws.
                    return WaveIn.DeviceCount > 0 ? WaveIn.GetCapabilities(0).ProductName : string.Empty;
                }
                catch (Exception ex)
                {
                    Log4NetHelper.Error("读取录音设备失败", ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 自动推进（全局设置）；打开时开始自动推进
        /// </summary>
        public virtual bool AutoGoOn
        {
            get { return GlobalUser.AutoGoOn; }
            set
            {
                // The value is global, so it is shared by every page. Setting the same value does
                // nothing; turning it on also calls StartAutoGoOn, while turning it off only
                // stores the value.
                if (GlobalUser.AutoGoOn == value) return;
                GlobalUser.AutoGoOn = value;
                RaisePropertyChanged("AutoGoOn");
                if (value)
                {
                    StartAutoGoOn();
                }
            }
        }

        private bool _RecordingEnable;

        /// <summary>
        /// 正在录音
        /// </summary>
        public bool RecordingEnable
        {
            get { return _RecordingEnable; }
            set { _RecordingEnable = value; RaisePropertyChanged("RecordingEnable"); }
        }

        private bool _PlayingIconEnable;

        /// <summary>
        /// 正在播放题目音频
        /// </summary>
        public bool PlayingIconEnable
        {
            get { return _PlayingIconEnable; }
            set { _PlayingIconEnable = value; RaisePropertyChanged("PlayingIconEnable"); }
        }

        private Visibility _RecordPanle = Visibility.Visible;

        /// <summary>
        /// "开始录音"按钮
        /// </summary>
        public Visibility RecordPanle
        {
            get { return _RecordPanle; }
            set { _RecordPanle = value; RaisePropertyChanged("RecordPanle"); }
        }

        private Visibility _StopRecordPanle = Visibility.Collapsed;

        /// <summary>
        /// "停止录音"按钮
        /// </summary>
        public Visibility StopRecordPanle
        {
            get { return _StopRecordPanle; }
            set { _StopRecordPanle = value; RaisePropertyChanged("StopRecordPanle"); }
        }

        private Visibility _PlayLastBugle = Visibility.Visible;

        /// <summary>
        /// "播放上次录音"图标
        /// </summary>
        public Visibility PlayLastBugle
        {
            get { return _PlayLastBugle; }
            set { _PlayLastBugle = value; RaisePropertyChanged("PlayLastBugle"); }
        }

        private Visibility _PlayingLastBugle = Visibility.Collapsed;

        /// <summary>
        /// "正在播放上次录音"图标
        /// </summary>
        public Visibility PlayingLastBugle
        {
            get { return _PlayingLastBugle; }
            set { _PlayingLastBugle = value; RaisePropertyChanged("PlayingLastBugle"); }
        }

        private Visibility _PlayBestBugle = Visibility.Visible;

        /// <summary>
        /// "播放最佳录音"（或题目音频）图标
        /// </summary>
        public Visibility PlayBestBugle
        {
            get { return _PlayBestBugle; }
            set { _PlayBestBugle = value; RaisePropertyChanged("PlayBestBugle"); }
        }

        private Visibility _PlayingBestBugle = Visibility.Collapsed;

        /// <summary>
        /// "正在播放最佳录音"（或题目音频）图标
        /// </summary>
        public Visibility PlayingBestBugle
        {
            get { return _PlayingBestBugle; }
            set { _PlayingBestBugle = value; RaisePropertyChanged("PlayingBestBugle"); }
        }

        private Visibility _PlayAnswerBugle = Visibility.Visible;

        /// <summary>
        /// "播放答案"图标
        /// </summary>
        public Visibility PlayAnswerBugle
        {
            get { return _PlayAnswerBugle; }
            set { _PlayAnswerBugle = value; RaisePropertyChanged("PlayAnswerBugle"); }
        }

        private Visibility _PlayingAnswerBugle = Visibility.Collapsed;

        /// <summary>
        /// "正在播放答案"图标
        /// </summary>
        public Visibility PlayingAnswerBugle
        {
            get { return _PlayingAnswerBugle; }
            set { _PlayingAnswerBugle = value; RaisePropertyChanged("PlayingAnswerBugle"); }
        }

        #endregion

        #region 考试流程

        /// <summary>
        /// 执行考试流程的一步；PlayAudio、PlaySysAudio 播放结束后以 _NextFlowType 继续
        /// </summary>
        public virtual void BeginExam(ExamFlowType nextFlowType)
        {
        }

        /// <summary>
        /// 宿主返回评分结果
        /// </summary>
        public virtual void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
        }

        /// <summary>
        /// 回放一次历史作答时，显示那次作答的评分结果（ScoreRoot 的 JSON）
        /// </summary>
        public virtual void ShowPlayingResult(string result)
        {
        }

        /// <summary>
        /// 打开自动推进时调用
        /// </summary>
        protected virtual void StartAutoGoOn()
        {
        }

        /// <summary>
        /// 跳过当前步骤：正在播放则停止（随即进入下一步），计时中则把时间走完，录音中则停止录音
        /// </summary>
        public void BtnSkipNext_Click(object sender, RoutedEventArgs e)
        {
            if (_BtnSkipNext != null)
            {
                // The skip button is disabled first, and this class never enables it again.
                _BtnSkipNext.IsEnabled = false;
            }
            // Only a playback that this page started and that is still the global player gets
            // stopped. Its stop handler then runs the next step, which is why the method returns
            // here.
            if (m_player != null && GlobalUser.WavePlayer == m_player && m_player.PlaybackState == PlaybackState.Playing)
            {
                m_player.Stop();
                return;
            }
            // Otherwise PlayTime jumps to TotalTime, so timer checks such as OnAnswerTimerTick
            // treat the step as done, and any live recording is stopped.
            PlayTime = TotalTime;
            StopRecorder();
        }

        /// <summary>
        /// 把当前进度通知宿主
        /// </summary>
        public void SendProgress()
        {
            Messenger.Default.Send<QsBaseViewModel>(this, ProgressToken);
        }

        /// <summary>
        /// 本题结束，请宿主打开下一题
        /// </summary>
        public void NextQsView()
        {
            // The page timer stops before the host is asked to move on, so no further ticks run on
            // this page.
            _dTimer?.Stop();
            Messenger.Default.Send<QsBaseViewModel>(this, NextQsViewToken);
        }

        /// <summary>
        /// 作业的最后一题已完成，通知宿主（可在后台线程调用）
        /// </summary>
        public void FinishedTask()
        {
            Messenger.Default.Send<QsBaseViewModel>(this, FinishedTaskToken);
        }

        /// <summary>
        /// 停止计时、录音和播放
        /// </summary>
        public void CleanUp()
        {
            // Unlike Dispose, this stops whatever GlobalUser.WavePlayer holds, including a prompt
            // sound or another page's playback. It keeps the messenger registrations and leaves
            // m_disposed false, so the page can carry on afterwards.
            _dTimer?.Stop();
            StopRecorder();
            StopWavePlayer();
        }

        #endregion

        #region 播放

        /// <summary>
        /// 播放考试音频，播放结束后以 _NextFlowType 继续考试流程
        /// </summary>
        public void PlayAudio(string url)
        {
            // The page timer is paused while the audio plays.
            _dTimer?.Stop();
            if (string.IsNullOrEmpty(url))
            {
                // An empty address skips playback but still advances to _NextFlowType, queued on
                // the UI thread.
                ContinueExam(null, null);
                return;
            }
            StartPlayer(ResolveAudioUrl(url), false, ContinueExam);
        }

        /// <summary>
        /// 播放题目音频；bFromParent 为 true 时，播放结束后调用 OnPlaybackStopped1
        /// </summary>
        public void PlayAudio1(string url, bool bFromParent)
        {
            // Unlike PlayAudio, an empty address does nothing here and no flow step follows.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // When playback ends, errors or is stopped by the player, this either hands over to
            // OnPlaybackStopped1 for subclasses or just clears the playing icon. A stop made
            // through StopWavePlayer calls neither.
            StartPlayer(ResolveAudioUrl(url), false, (s, e) =>
            {
                if (bFromParent)
                    OnPlaybackStopped1(s, e);
                else
                    PlayingIconEnable = false;
            });
        }

        /// <summary>
        /// 播放本地系统提示音，播放结束后以 _NextFlowType 继续考试流程
        /// </summary>
        public void PlaySysAudio(string path)
        {
            _dTimer?.Stop();
            // A missing file is logged and treated like a finished sound, so the flow still
            // advances.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Log4NetHelper.Error("系统提示音不存在：" + path);
                ContinueExam(null, null);
                return;
            }
            StartPlayer(path, true, ContinueExam);
        }

        /// <summary>
        /// 题目音频播放结束
        /// </summary>
        protected virtual void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            PlayingIconEnable = false;
        }

        /// <summary>
        /// 回放一次历史作答（tag 标明是哪一次，如"last"/"best"），并显示那次作答的评分结果；播放结束后恢复播放图标
        /// </summary>
        public void PlayBestOrLastAudio(string url, string tag = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                // An empty address only resets the icons.
                ResetAudioButtonStatus();
                return;
            }
            // The result shown comes from the last stored attempt in the list with this recording
            // address and a nonempty score_result. For example, if two attempts share the file,
            // the later entry's result is used.
            string result = GlobalUser.SelectExamAttendResult?
                .LastOrDefault(r => r.user_answer == url && !string.IsNullOrEmpty(r.score_result))?.score_result;
            if (result != null)
            {
                try
                {
                    // A failure in the subclass display is logged, so the replay still starts.
                    ShowPlayingResult(result);
                }
                catch (Exception ex)
                {
                    Log4NetHelper.Error("显示作答结果出错：" + tag, ex);
                }
            }
            var netAudio = PlayNetAudio.Instance;
            // Assigning null detaches every earlier handler, including other pages' handlers,
            // before the current replay is stopped.
            netAudio.OnPlayStoped = null;
            netAudio.StopPlayback();
            EventHandler<StoppedEventArgs> stopped = null;
            // The handler removes itself only if it is still the registered delegate. It resets
            // the icons only if it is still this page's latest replay and the page is alive, and
            // it runs on the UI thread because the icon setters raise binding notifications.
            stopped = (s, e) => RunOnUiAsync(() =>
            {
                if (netAudio.OnPlayStoped == stopped)
                {
                    netAudio.OnPlayStoped = null;
                }
                if (!m_disposed && m_attemptStopped == stopped)
                {
                    ResetAudioButtonStatus();
                }
            });
            m_attemptStopped = stopped;
            netAudio.OnPlayStoped += stopped;
            netAudio.Play(ResolveAudioUrl(url));
        }

        /// <summary>
        /// 把"正在播放"的图标恢复为"播放"
        /// </summary>
        public void ResetAudioButtonStatus()
        {
            // Each icon pair is flipped only when its playing icon is showing, so pairs already
            // idle are left untouched.
            PlayingIconEnable = false;
            if (PlayingLastBugle == Visibility.Visible)
            {
                PlayingLastBugle = Visibility.Collapsed;
                PlayLastBugle = Visibility.Visible;
            }
            if (PlayingBestBugle == Visibility.Visible)
            {
                PlayingBestBugle = Visibility.Collapsed;
                PlayBestBugle = Visibility.Visible;
            }
            if (PlayingAnswerBugle == Visibility.Visible)
            {
                PlayingAnswerBugle = Visibility.Collapsed;
                PlayAnswerBugle = Visibility.Visible;
            }
        }

        private void ContinueExam(object sender, StoppedEventArgs e)
        {
            // Queued rather than run inline, so BeginExam starts after the stop handler has
            // finished, and never after Dispose.
            RunOnUiAsync(() =>
            {
                if (!m_disposed)
                {
                    BeginExam(_NextFlowType);
                }
            });
        }

        /// <summary>
        /// 停止当前播放，再把 source 播放到 GlobalUser.WavePlayer；结束（含停止、出错）后在界面线程调用 onEnd
        /// </summary>
        private void StartPlayer(string source, bool isSysAudio, Action<object, StoppedEventArgs> onEnd)
        {
            // Runs on the UI thread and blocks the caller until playback has started or failed.
            // Whatever GlobalUser.WavePlayer holds is stopped first, so one shared player plays at
            // a time.
            RunOnUi(() =>
            {
                StopWavePlayer();
                WaveStream reader = null;
                WaveOut player = null;
                try
                {
                    // MediaFoundationReader opens both local files and network addresses.
                    reader = new MediaFoundationReader(source);
                    player = new WaveOut();
                    player.Init(reader);
                }
                catch (Exception ex)
                {
                    // If opening fails, anything already created is disposed and onEnd receives a
                    // StoppedEventArgs carrying the exception. It is queued, so the flow advances
                    // as if the sound had ended.
                    Log4NetHelper.Error("播放音频失败：" + source, ex);
                    player?.Dispose();
                    reader?.Dispose();
                    RunOnUiAsync(() =>
                    {
                        if (!m_disposed) onEnd(null, new StoppedEventArgs(ex));
                    });
                    return;
                }
                EventHandler<StoppedEventArgs> stopped = null;
                stopped = (s, e) =>
                {
                    // The handler detaches itself, so each player reports only once.
                    player.PlaybackStopped -= stopped;
                    // StopWavePlayer 停止的播放不再继续流程
                    bool current = m_playerStopped == stopped;
                    // Only the current playback clears the page's references; a superseded one
                    // still frees its own player and reader.
                    if (current)
                    {
                        m_player = null;
                        m_playerStopped = null;
                    }
                    // The global slot is cleared only if it still points at this player, so a
                    // newer playback started in the meantime is kept.
                    if (GlobalUser.WavePlayer == player)
                    {
                        GlobalUser.WavePlayer = null;
                    }
                    player.Dispose();
                    reader.Dispose();
                    if (current)
                    {
                        RunOnUiAsync(() =>
                        {
                            if (!m_disposed) onEnd(s, e);
                        });
                    }
                };
                // The handler is attached and the references are stored before Play, so a stop
                // raised right away already matches m_playerStopped.
                player.PlaybackStopped += stopped;
                m_player = player;
                m_playerStopped = stopped;
                m_playerIsSysAudio = isSysAudio;
                GlobalUser.WavePlayer = player;
                player.Play();
            });
        }

        /// <summary>
        /// 停止 GlobalUser.WavePlayer；本页启动的播放被停止时不再继续流程
        /// </summary>
        private void StopWavePlayer()
        {
            var player = GlobalUser.WavePlayer;
            if (player == null) return;
            // Forgetting m_playerStopped before Stop is what makes the stop handler see itself as
            // stale and skip onEnd. A player started by another page is stopped without touching
            // this page's fields.
            if (player == m_player)
            {
                m_player = null;
                m_playerStopped = null;
            }
            GlobalUser.WavePlayer = null;
            try
            {
                // A failure to stop is logged and ignored, since the global slot is already empty.
                player.Stop();
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("停止播放失败", ex);
            }
        }

        /// <summary>
        /// 本地文件与 http(s) 地址原样使用，相对地址以服务根地址补全
        /// </summary>
        private static string ResolveAudioUrl(string url)
        {
            // Order matters. An existing local path wins first. Next comes any absolute URI, such
            // as an http(s) address or a rooted Windows path, even one that does not exist.
            // Anything else, such as a relative address that is not an existing file, goes to
            // WebApiProxy.GetRedirectUrl.
            if (File.Exists(url))
            {
                return url;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return url;
            }
            return WebApiProxy.GetRedirectUrl(url);
        }

        #endregion

        #region 录音

        /// <summary>
        /// 开始录音到 _waveFileName（评分请求已带着这个文件名发出），并开始录音计时；
        /// 录音停止后为下一次录音换一个新文件名
        /// </summary>
        public void PlayRecorder1()
        {
            // Set before recording, so OnRecorderStopped1 swaps in a new file name once this
            // recording is closed, leaving the finished file under the old name.
            m_renewWaveFileAfterStop = true;
            StartRecorder();
            // The page timer, if there is one, counts recording time.
            _dTimer?.Start();
        }

        /// <summary>
        /// 考试作答：先播放开始录音的提示音（程序目录下存在的音频文件；其他参数不播放），
        /// 再录音到新的 _waveFileName；作答时间（TotalTime）到了自动停止录音
        /// </summary>
        public void PlayRecorderWithSysAduio(string sysAudio)
        {
            // The timer is stopped so that no time runs during the prompt sound, and the new file
            // name is chosen before anything plays.
            _dTimer?.Stop();
            m_renewWaveFileAfterStop = false;
            _waveFileName = NewWaveFileName();
            // A name that does not resolve skips the prompt and records at once. Otherwise
            // recording starts from the prompt's end handler, which also runs if the sound fails
            // to open.
            string path = ResolveSysAudio(sysAudio);
            if (path == null)
            {
                StartAnswerRecording();
            }
            else
            {
                StartPlayer(path, true, (s, e) => StartAnswerRecording());
            }
        }

        /// <summary>
        /// 录音停止（文件已关闭）
        /// </summary>
        protected virtual void OnRecorderStopped1(object sender, EventArgs e)
        {
            // The global slot is cleared only if it still holds this recorder, so a newer recorder
            // started since then is not lost.
            if (GlobalUser.Recorder == sender)
            {
                GlobalUser.Recorder = null;
            }
            if (_Recording == RecordState.Recording)
            {
                _Recording = RecordState.StopRecord;
            }
            RecordingEnable = false;
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;
            // Only a PlayRecorder1 recording renews the name here. The flag is consumed, so the
            // next stop keeps the name.
            if (m_renewWaveFileAfterStop)
            {
                m_renewWaveFileAfterStop = false;
                _waveFileName = NewWaveFileName();
            }
        }

        /// <summary>
        /// 删除当前的录音临时文件
        /// </summary>
        public void DeleteTempWavefile()
        {
            try
            {
                // The file is left alone while a recording is in progress. With no recorder the
                // null-conditional yields null, which is not Recording, so deletion goes ahead.
                if (GlobalUser.Recorder?.RecordingState != RecordingState.Recording && File.Exists(_waveFileName))
                {
                    File.Delete(_waveFileName);
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("删除录音文件失败：" + _waveFileName, ex);
            }
        }

        private void StartAnswerRecording()
        {
            // Skipped after Dispose or when GlobalUser.DoAnswer is false.
            if (m_disposed || !GlobalUser.DoAnswer) return;
            StartRecorder();
            // The answer-time handler is attached once per timer instance. If a page replaces
            // _dTimer, the new timer gets its own handler and the old one keeps its handler.
            if (_dTimer != null && m_recordTimer != _dTimer)
            {
                m_recordTimer = _dTimer;
                m_recordTimer.Tick += OnAnswerTimerTick;
            }
            _dTimer?.Start();
        }

        /// <summary>
        /// 作答时间到了停止录音；录音停止后页面的计时器进入下一步
        /// </summary>
        private void OnAnswerTimerTick(object sender, EventArgs e)
        {
            // Acts only while recording and once PlayTime reaches TotalTime. For example, with
            // TotalTime 30, the tick that sees PlayTime 30 stops the recording. This handler does
            // not advance PlayTime itself.
            if (_Recording != RecordState.Recording || PlayTime < TotalTime) return;
            // A live recorder is stopped, and OnRecorderStopped1 later sets StopRecord. With no
            // live recorder, no Stopped event will come, so the state is set directly.
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder.Stop();
            }
            else
            {
                _Recording = RecordState.StopRecord;
            }
        }

        private void StartRecorder()
        {
            try
            {
                // Any recording still running is stopped first, and its own Stopped handler still
                // runs later.
                StopRecorder();
                var recorder = new AudioRecorder();
                // Stopped may arrive on another thread, so it is queued to the UI thread and
                // dropped after Dispose.
                recorder.Stopped += (s, e) => RunOnUiAsync(() =>
                {
                    if (!m_disposed) OnRecorderStopped1(s, e);
                });
                // Published before BeginRecording so StopRecorder can find it. If recording fails,
                // the slot is cleared and the record buttons reset.
                GlobalUser.Recorder = recorder;
                recorder.BeginRecording(_waveFileName);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("开始录音失败：" + _waveFileName, ex);
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 停止正在进行的录音（停止后录音机关闭文件并触发 Stopped）
        /// </summary>
        private static void StopRecorder()
        {
            // Static and global: it stops whichever page's recorder is live, not only this page's.
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder.Stop();
            }
        }

        private static string NewWaveFileName()
        {
            // A GUID name in the user's temporary folder gives each recording a distinct file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
        }

        /// <summary>
        /// 程序目录下存在的提示音：绝对路径，或 AppConfigHelper.SysAudioSourceFolder 下的文件名
        /// </summary>
        private static string ResolveSysAudio(string sysAudio)
        {
            if (string.IsNullOrEmpty(sysAudio)) return null;
            try
            {
                // Both paths are normalised, so a name containing ".." that climbs out of the
                // program directory fails the prefix check and yields null. A missing file or a
                // path the framework rejects also yields null.
                string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                string path = Path.GetFullPath(Path.Combine(baseDir, AppConfigHelper.SysAudioSourceFolder, sysAudio));
                return path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && File.Exists(path) ? path : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region 线程

        private static void RunOnUi(Action action)
        {
            // Runs inline when there is no WPF application or when already on the UI thread;
            // otherwise it blocks on Dispatcher.Invoke.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        private static void RunOnUiAsync(Action action)
        {
            // When an application exists, this always queues through BeginInvoke, even from the UI
            // thread, so the action runs after the current handler returns. Without an application
            // it runs inline.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        #endregion

        /// <summary>
        /// 释放页面：停止计时、录音、题目音频与历史录音回放，注销本页的消息（系统提示音播完为止）
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once.
            if (m_disposed) return;
            // Set first, so callbacks queued earlier already see the page as released.
            m_disposed = true;
            _dTimer?.Stop();
            if (_BtnSkipNext != null)
            {
                _BtnSkipNext.Click -= BtnSkipNext_Click;
            }
            StopRecorder();
            // A prompt sound this page started keeps playing, but its end handler finds m_disposed
            // set and does not continue the flow.
            if (m_player != null && GlobalUser.WavePlayer == m_player && !m_playerIsSysAudio)
            {
                RunOnUi(StopWavePlayer);
            }
            // A replay is stopped only if this page's handler is still the registered one, so
            // another page's replay keeps playing.
            if (m_attemptStopped != null && PlayNetAudio.Instance.OnPlayStoped == m_attemptStopped)
            {
                PlayNetAudio.Instance.OnPlayStoped = null;
                PlayNetAudio.Instance.StopPlayback();
            }
            // Removes every messenger registration this object holds, whatever the token.
            Messenger.Default.Unregister(this);
        }
    }
}
