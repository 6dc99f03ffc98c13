namespace Plugin.Exam.Qs.ViewModel
{
    using Framework.Engine;
    using Framework.Logging;
    using global::Plugin.Exam.Qs.Common;
    using global::Plugin.Exam.Qs.UtilityModels;
    using global::Plugin.Exam.Qs.View;
    using global::Plugin.Exam.Qs.View.TransLatePopup;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using NAudio.Wave;
    using ST.Common;
    using ST.Common.ToolsHelper;
    using ST.Common.WebApi;
    using ST.Models.Api;
    using ST.Models.Paper;
    using ST.Models.Score;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using VoiceRecorder.Audio;

    /// <summary>
    /// Page state is exposed as bound properties that raise change notifications. The class reads
    /// and writes several GlobalUser members (Recorder, WavePlayer, AutoGoOn, ShowChineseTip,
    /// ShowNoReadNameTip), so its actions both affect and depend on whatever other code uses those
    /// same members.
    /// </summary>
    public class ReadTheTextViewModel : QsBaseViewModel
    {
        #region Constants

        public const string ViewName = "ReadTheTextView";

        #endregion

        /// <summary>
        /// Counts plays of the passage audio started by PlayAudio and PlayFirstAudio. Play3Audio
        /// sets it to zero, and _Play3Timer_Tick ends the loop once it reaches 3 and no play is
        /// running.
        /// </summary>
        private int PalyNumber = 0;

        /// <summary>
        /// Passage audio source, copied from InfoParagraphModel.source_content in BindQsItemInfo.
        /// While it is null or empty, PlayAudio plays nothing and Recording starts no attempt.
        /// </summary>
        private string m_questionContentAudio = "";

        #region Fields

        /// <summary>
        /// Passage on display. Its item list selects which paper entries GenerateTextHub renders,
        /// and its group_id, qs_id and answer_content feed the scoring request and the history
        /// query.
        /// </summary>
        public InfoParagraph InfoParagraphModel;

        /// <summary>
        /// Best and last scored attempts for this passage; RefreshHistory replaces it after each
        /// score callback. RefreshQuestionContent reads HistoryItem.last directly, so a non-null
        /// HistoryItem is required before the first content refresh.
        /// </summary>
        private SyncScoreHistoryItem HistoryItem;

        /// <summary>
        /// Used only for its Dispatcher, to run work coming from background tasks and message
        /// callbacks on the UI thread.
        /// </summary>
        private ReadTheTextView ReadTheTextView;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Gives each instance a realtime token and a score token, each ending in a fresh GUID, so
        /// messages sent with another instance's tokens do not reach this one. Unregistering before
        /// registering leaves a single handler per message type and token.
        /// </summary>
        public ReadTheTextViewModel()
        {
            //初始化stty语音添加回调
            this.m_realtimeFeedbackMessageToken = WebApiProxy.EventCallBackToken + Guid.NewGuid().ToString();
            // Token for the final score: UpdateAnswer passes it as the first argument of
            // ExamScoreNavigateMessage, and OnScoreCallback is registered under it just below.
            this.tagUrl = string.Format("ReadTheTextViewModel_{0}", Guid.NewGuid());

            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, this.tagUrl);

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ReadTheTextViewModel");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ReadTheTextViewModel1");
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);

            Messenger.Default.Register<SyncScoreCallbckMessage>(this, this.tagUrl, this.OnScoreCallback, false);
            // A plain string message sent with the token ReadTheTextViewModel disposes this
            // instance. MvvmLight routes by message type as well as by token, and derived messages
            // are not accepted here. So the ExamScoreNavigateMessage that UpdateAnswer sends under
            // the same token does not trigger this handler.
            Messenger.Default.Register<string>(this, "ReadTheTextViewModel", message => this.Dispose(), false);
            // Realtime results arrive under the per-instance token that UpdateAnswer places on the
            // outgoing request as RealtimeFeedbackMessageToken.
            Messenger.Default.Register<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken, OnReceiveRealtimeFeedbackResult, false);
        }

        /*设计模式需要的构造函数*/
        public ReadTheTextViewModel(int qsIndex, int qsCount)
            : this()
        {
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;

            // The 100 ms interval sets the unit of PlayTime and TotalTime. Each tick adds one to
            // PlayTime, so a TotalTime of 500 is reached after 500 ticks, about 50 seconds.
            this._dTimer = new DispatcherTimer();
            this._dTimer.Interval = TimeSpan.FromMilliseconds(100);
            this._dTimer.Tick += this.DTimerOnTick;
        }

        /*题目构造函数*/
        public ReadTheTextViewModel(InfoParagraph infoParagraph, SyncScoreHistoryItem historyItem, ReadTheTextView wordView, int qsIndex, int qsCount)
            : this(qsIndex, qsCount)
        {
            this.InfoParagraphModel = infoParagraph;
            this.HistoryItem = historyItem;
            this.SyncTitleIndexStyle = string.Format("{0}/{1}", qsIndex, qsCount);
            // Both buttons start visible and are hidden at the ends of the range; with qsIndex 1
            // and qsCount 1, both are hidden. ExcuteKeyboardInputCommend checks these
            // visibilities, so they also gate the 003 and 004 keys.
            this.NextButtonVisible = this.LastButtonVisible = Visibility.Visible;
            if (qsIndex == 1)
            {
                this.LastButtonVisible = Visibility.Hidden;
            }

            if (qsIndex == qsCount)
            {
                this.NextButtonVisible = Visibility.Hidden;
            }

            this.ReadTheTextView = wordView;
            this.History = Visibility.Hidden;

            // 锁定状态初始化
            this.Paly3BgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/耳机默认.png";
            // Order matters here. The ChineseBgLock setter calls RefreshQuestionContent when the
            // value changes from its default false, and that call reads InfoParagraphModel and
            // HistoryItem, which are assigned above. When ShowChineseTip is false the setter
            // returns early, and the text is first built by BindQsItemInfo.
            this.ChineseBgLock = GlobalUser.ShowChineseTip;
            // Sets the durations, builds the text and schedules the first play. While building the
            // text it can set m_showName, which ShowNoReadNameTips reads, so the tip check has to
            // come after this call.
            this.BindQsItemInfo();

            this.ChineseVisibility = this.ChineseBgLock ? Visibility.Visible : Visibility.Hidden;
            this.ChineseBgImg = this.ChineseBgLock ? "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/灰色耳机.png" : "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/红色耳机默认.png";

            this.ShowNoReadNameTips();
        }

        private void ShowNoReadNameTips()
        {
            // The tip shows at most once per session, on the first passage that has speaker names.
            if (!GlobalUser.ShowNoReadNameTip)
            {
                return;
            }

            // m_showName is only ever set to true, by GenerateTextHub, so this check gives the
            // right answer only after the text has been built.
            if (!m_showName)
            {
                return;
            }

            GlobalUser.ShowNoReadNameTip = false;

            NoReadNameTipsVisible = Visibility.Visible;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Non-null only while the three-times loop is running. Play3Audio tests its IsEnabled to
        /// decide whether to stop the loop or start it, and StopPlay3Audio stops and releases it.
        /// </summary>
        public DispatcherTimer _Play3Timer { get; set; }

        #endregion

        #region Command

        /// <summary>
        ///     键盘输入命令
        /// </summary>
        private readonly char r_spliteSymbol = '&';
        private RelayCommand<string> _OperationInputCommand;

        /// <summary>
        /// Starts at construction time, so a key message within 500 ms of the page being built is
        /// ignored as well.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// Drops key messages that arrive within 500 ms of the last accepted one, and an ignored
        /// message does not move the window. Example: keys at 0, 300 and 600 ms run the first and
        /// the third only. Handling goes through the view's Dispatcher, so it runs on the UI thread
        /// whichever thread raised the command.
        /// </summary>
        private void OnInputEventReceived(string message)
        {
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }

            m_lastPressKeyTime = DateTime.Now;

            this.ReadTheTextView.Dispatcher.Invoke(() => ExcuteKeyboardInputCommend(message));
        }

        /// <summary>
        /// Maps keyboard codes to the same commands the buttons use, so a key behaves like a click,
        /// including switching auto mode off. Unknown codes are ignored.
        /// </summary>
        private void ExcuteKeyboardInputCommend(string message)
        {
            switch (message)
            {
                case "001": // 播放/暂停
                    this.PlayAudioCommand.Execute(string.Empty);
                    break;
                case "002": // 录音
                    this.RecordingCommand.Execute(string.Empty);
                    break;
                case "003": // 下一题
                    if (this.NextButtonVisible == Visibility.Visible)
                    {
                        this.NextOneCommand.Execute(string.Empty);
                    }
                    break;
                case "004": // 上一题
                    if (this.LastButtonVisible == Visibility.Visible)
                    {
                        this.LastOneCommand.Execute(string.Empty);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///     键盘输入命令
        /// </summary>
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                // Each command is created on first read and cached, so bindings always get the
                // same instance.
                return this._OperationInputCommand ?? (this._OperationInputCommand = new RelayCommand<string>(this.OnInputEventReceived));
            }
        }

        private RelayCommand<string> _PlayAudioCommand;

        /// <summary>
        ///     播放录音命令
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return this._PlayAudioCommand ?? (this._PlayAudioCommand = new RelayCommand<string>(this.OnPlayAudioClick));
            }
        }

        /// <summary>
        /// A manual play always leaves auto mode first, so a pending DealWithPlayEnd or
        /// DealWithAutoGoon step gives up after its pause.
        /// </summary>
        private void OnPlayAudioClick(string s)
        {
            this.AutoGoOn = false;
            this.PlayAudio();
        }

        private RelayCommand<string> _RecordingCommand;

        /// <summary>
        ///     录音命令
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return this._RecordingCommand ?? (this._RecordingCommand = new RelayCommand<string>(this.OnRecordingClick));
            }
        }

        private void OnRecordingClick(string s)
        {
            this.AutoGoOn = false;
            this.Recording();
        }

        private RelayCommand<string> _CloseNoReadNameTipsCommand;

        /// <summary>
        /// 不需要读名称提示的命令
        /// </summary>
        public RelayCommand<string> CloseNoReadNameTipsCommand
        {
            get
            {
                return this._CloseNoReadNameTipsCommand ?? (this._CloseNoReadNameTipsCommand = new RelayCommand<string>(this.OnCloseNoReadNameTipsClick));
            }
        }

        private void OnCloseNoReadNameTipsClick(string s)
        {
            // 关闭提示
            NoReadNameTipsVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the shared GlobalUser.Recorder. While it is recording, a call stops it and sets
        /// the progress counters to TotalTime. Otherwise, a call with PlayTime below TotalTime and
        /// passage audio present starts a new attempt. With PlayTime at or above TotalTime, a call
        /// only sets the counters back to zero, so right after a stop the first call resets and the
        /// next one records.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                ///如果正在录音
                if (GlobalUser.Recorder != null)
                {
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }
                RecordingEnable = false;
                TxtPlayingTime = PlayTime = this.TotalTime;

            }
            else
            {
                /// 如果进度没到结尾
                if (PlayTime < this.TotalTime)
                {
                    if (!string.IsNullOrEmpty(this.m_questionContentAudio))
                    {
                        // TotalTime is restored from TxtTotalTime, the duration bound in
                        // BindQsItemInfo, and both counters restart at zero so DTimerOnTick counts
                        // the new attempt from the beginning.
                        this.TotalTime = this.TxtTotalTime;
                        this.TxtPlayingTime = this.PlayTime = 0;
                        // Order matters here. UpdateAnswer sends the scoring request with the
                        // realtime token before PlayRecorder1 starts capturing, and it runs before
                        // the panels switch because it resets them. The text is greyed first so
                        // realtime colours appear against a neutral background.
                        this.UpdateAnswer();
                        RecordPanle = Visibility.Collapsed;
                        StopRecordPanle = Visibility.Visible;
                        StopPlay3Audio();
                        ResetPredsHubColor("#5C5C5C");
                        PlayRecorder1();
                        RecordingEnable = true;
                    }
                }
                else
                {
                    this.TxtPlayingTime = this.PlayTime = 0;
                }
            }
        }

        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
        }

        /// <summary>
        /// Whenever the base reports that playback stopped while auto mode is on, the recording
        /// step is scheduled on a background task, so the 1.5 s pause in DealWithPlayEnd does not
        /// block the UI thread.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            if (AutoGoOn)
                Task.Factory.StartNew(() => DealWithPlayEnd());
        }

        /// <summary>
        /// Second link of the auto chain. After the pause it moves to the UI thread to stop the
        /// shared player and start recording.
        /// </summary>
        private void DealWithPlayEnd()
        {
            Thread.Sleep(1500);
            // Any user command during the pause turns auto mode off, and then nothing is recorded.
            if (!AutoGoOn) return;
            this.ReadTheTextView.Dispatcher.Invoke(StopCurrentPlayAndRecord);
        }

        /// <summary>
        /// Stops and releases GlobalUser.WavePlayer before Recording, so the new attempt does not
        /// start while audio is still playing.
        /// </summary>
        private void StopCurrentPlayAndRecord()
        {
            if (GlobalUser.WavePlayer != null)
            {
                GlobalUser.WavePlayer.Stop();
                GlobalUser.WavePlayer = null;
            }
            Recording();
        }

        /// <summary>
        /// Entry to auto mode, called by the AutoGoOn setter when the mode turns on. After the base
        /// step it plays the passage audio, and the end of that play starts the record, score and
        /// advance chain.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            PlayAudio();
        }

        private RelayCommand<string> _LastOneCommand;

        /// <summary>
        ///     上一题命令
        /// </summary>
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return this._LastOneCommand ?? (this._LastOneCommand = new RelayCommand<string>(this.OnLastOneClick));
            }
        }

        /// <summary>
        /// Returns before switching auto mode off when already at the first question (CurIndex 0).
        /// Otherwise it disposes this instance, dropping its message handlers, before asking the
        /// main page to navigate with the token TheMainPageViewModel1.
        /// </summary>
        private void OnLastOneClick(string s)
        {
            if (this.CurIndex == 0)
            {
                return;
            }

            this.AutoGoOn = false;
            this.Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(), "TheMainPageViewModel1");
        }

        private RelayCommand<string> _NextOneCommand;

        /// <summary>
        ///     下一题命令
        /// </summary>
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return this._NextOneCommand ?? (this._NextOneCommand = new RelayCommand<string>(this.OnNextOneClick));
            }
        }

        /// <summary>
        /// Auto mode is switched off even when the click is ignored on the last item.
        /// </summary>
        private void OnNextOneClick(string s)
        {
            this.AutoGoOn = false;
            if (this.IsLatestItem)
            {
                return;
            }

            this.PlayNextOne();
        }

        /// <summary>
        /// Shared by the Next button and the auto chain. Dispose runs before the message, so this
        /// instance stops receiving score and realtime messages once navigation starts.
        /// </summary>
        private void PlayNextOne()
        {
            this.Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(), "TheMainPageViewModel2");
        }

        private RelayCommand<string> _OpenList;

        /// <summary>
        ///     跳转到模块试题列表命令
        /// </summary>
        public RelayCommand<string> OpenList
        {
            get
            {
                return this._OpenList ?? (this._OpenList = new RelayCommand<string>(this.OnOpenListClick));
            }
        }

        /// <summary>
        /// Turns auto mode off and asks the main page, with the token TheMainPageViewModel3, to
        /// open the list. Dispose is not called on this path.
        /// </summary>
        private void OnOpenListClick(string s)
        {
            this.AutoGoOn = false;

            Messenger.Default.Send(new ExamQuestionNavigate(), "TheMainPageViewModel3");
        }

        private Visibility _History = Visibility.Hidden;

        /// <summary>
        /// 历史记录显示
        /// </summary>
        public Visibility History
        {
            get
            {
                return this._History;
            }
            set
            {
                this._History = value;
                this.RaisePropertyChanged("History");
            }
        }

        private RelayCommand<string> _Play3Command;

        /// <summary>
        ///     重复播放3遍
        /// </summary>
        public RelayCommand<string> Play3Command
        {
            get
            {
                return this._Play3Command ?? (this._Play3Command = new RelayCommand<string>(this.OnPlay3Click));
            }
        }

        private void OnPlay3Click(string s)
        {

            this.AutoGoOn = false;

            this.Play3Audio();
        }

        private RelayCommand<string> _ChineseCommand;

        /// <summary>
        ///     中文显示切换命令
        /// </summary>
        public RelayCommand<string> ChineseCommand
        {
            get
            {
                return this._ChineseCommand ?? (this._ChineseCommand = new RelayCommand<string>(this.OnChineseClick));
            }
        }

        /// <summary>
        /// Flipping ChineseBgLock does the work. Its setter stores the choice in
        /// GlobalUser.ShowChineseTip and rebuilds the passage text with or without translation
        /// entries.
        /// </summary>
        private void OnChineseClick(string s)
        {
            if (this.ChineseBgLock)
            {
                this.ChineseBgLock = false;
                this.ChineseVisibility = Visibility.Hidden;
            }
            else
            {
                this.ChineseBgLock = true;
                this.ChineseVisibility = Visibility.Visible;
            }
        }

        public string TargetPronText
        {
            get
            {
                return _TargetPronText;
            }
            set
            {
                _TargetPronText = value;
                this.RaisePropertyChanged("TargetPronText");
            }
        }

        public string MisPronText
        {
            get
            {
                return _MisPronText;
            }
            set
            {
                _MisPronText = value;
                this.RaisePropertyChanged("MisPronText");
            }
        }

        private string m_realtimeFeedbackMessageToken;
        private string _TargetPronText;
        private string _MisPronText;

        private int _TxtPlayingTime = 0;
        /// <summary>
        /// 播放时长字符串的绑定
        /// </summary>
        public int TxtPlayingTime
        {
            get
            {
                return this._TxtPlayingTime;
            }
            set
            {
                this._TxtPlayingTime = value;
                this.RaisePropertyChanged("TxtPlayingTime");
            }
        }

        private int _TxtTotalTime = 0;
        /// <summary>
        /// 音频长度
        /// </summary>
        public int TxtTotalTime
        {
            get
            {
                return this._TxtTotalTime;
            }
            set
            {
                this._TxtTotalTime = value;
                this.RaisePropertyChanged("TxtTotalTime");
            }
        }

        private string _SyncTitleIndexStyle;
        /// <summary>
        /// 题目进度的显示
        /// </summary>
        public string SyncTitleIndexStyle
        {
            get
            {
                return this._SyncTitleIndexStyle;
            }
            set
            {
                this._SyncTitleIndexStyle = value;
                this.RaisePropertyChanged("SyncTitleIndexStyle");
            }
        }
        private string _SyncQsYbContent;
        /// <summary>
        /// 题目音标
        /// </summary>
        public string SyncQsYbContent
        {
            get
            {
                return this._SyncQsYbContent;
            }
            set
            {
                this._SyncQsYbContent = value;
                this.RaisePropertyChanged("SyncQsYbContent");
            }
        }

        private string _SyncQsZhContent;
        /// <summary>
        /// 题目音标中文
        /// </summary>
        public string SyncQsZhContent
        {
            get
            {
                return this._SyncQsZhContent;
            }
            set
            {
                if (this._SyncQsZhContent == value)
                    return;

                this._SyncQsZhContent = value;
                this.RaisePropertyChanged("SyncQsZhContent");
            }
        }

        private string _SyncQsExEContent;
        /// <summary>
        /// 题目例句
        /// </summary>
        public string SyncQsExEContent
        {
            get
            {
                return this._SyncQsExEContent;
            }
            set
            {
                if (this._SyncQsExEContent == value)
                    return;

                this._SyncQsExEContent = value;
                this.RaisePropertyChanged("SyncQsExEContent");
            }
        }

        private string _SyncQsExZContent;
        /// <summary>
        /// 题目例句中文
        /// </summary>
        public string SyncQsExZContent
        {
            get
            {
                return this._SyncQsExZContent;
            }
            set
            {
                if (this._SyncQsExZContent == value)
                    return;

                this._SyncQsExZContent = value;
                this.RaisePropertyChanged("SyncQsExZContent");
            }
        }

        private object _paly3BgImg;
        /// <summary>
        /// 绑定重复播放图片
        /// </summary>
        public object Paly3BgImg
        {
            get
            {
                return this._paly3BgImg;
            }
            set
            {
                this._paly3BgImg = value;
                this.RaisePropertyChanged("Paly3BgImg");
            }
        }

        private bool _Paly3BgLock = false;
        /// <summary>
        /// 重复播放锁定
        /// </summary>
        public bool Paly3BgLock
        {
            get
            {
                return this._Paly3BgLock;
            }
            set
            {
                this._Paly3BgLock = value;
                this.RaisePropertyChanged("Paly3BgLock");
            }
        }

        private object _ChineseBgImg;
        /// <summary>
        /// 绑定中文耳机图片
        /// </summary>
        public object ChineseBgImg
        {
            get
            {
                return this._ChineseBgImg;
            }
            set
            {
                this._ChineseBgImg = value;
                this.RaisePropertyChanged("ChineseBgImg");
            }
        }

        private bool _ChineseBgLock = false;
        /// <summary>
        /// 中文耳机图片锁定
        /// </summary>
        public bool ChineseBgLock
        {
            get
            {
                return this._ChineseBgLock;
            }
            set
            {
                // This check matters because the setter rebuilds the whole text; assigning the
                // value it already has does nothing.
                if (this._ChineseBgLock == value)
                    return;

                this._ChineseBgLock = value;
                // Stored globally, so the next passage page reads the same choice in its
                // constructor and starts in the same state.
                GlobalUser.ShowChineseTip = value;
                this.RefreshQuestionContent();
                this.RaisePropertyChanged("ChineseBgLock");
            }
        }

        #region Score UserScoreBox

        private string _BestScore;

        /// <summary>
        ///     最佳成绩
        /// </summary>
        public string BestScore
        {
            get
            {
                return this._BestScore;
            }
            set
            {
                this._BestScore = value;
                this.RaisePropertyChanged(() => this.BestScore);
            }
        }

        private string _BestAudioUrl;

        /// <summary>
        ///     最佳音频地址
        /// </summary>
        public string BestAudioUrl
        {
            get
            {
                return this._BestAudioUrl;
            }
            set
            {
                this._BestAudioUrl = value;
                this.RaisePropertyChanged(() => this.BestAudioUrl);
            }
        }

        private string _LastScore;

        /// <summary>
        ///     上次成绩
        /// </summary>
        public string LastScore
        {
            get
            {
                return this._LastScore;
            }
            set
            {
                this._LastScore = value;
                this.RaisePropertyChanged(() => this.LastScore);
            }
        }

        private string _LastAudioUrl;

        /// <summary>
        ///     上次音频地址
        /// </summary>
        public string LastAudioUrl
        {
            get
            {
                return this._LastAudioUrl;
            }
            set
            {
                this._LastAudioUrl = value;
                this.RaisePropertyChanged(() => this.LastAudioUrl);
            }
        }

        private double _FlickerOpacity;

        /// <summary>
        ///     等待动画渐变值
        /// </summary>
        public double FlickerOpacity
        {
            get
            {
                return this._FlickerOpacity;
            }
            set
            {
                this._FlickerOpacity = value;
                this.RaisePropertyChanged(() => this.FlickerOpacity);
            }
        }

        private Visibility _FlickerVisibility = Visibility.Collapsed;

        /// <summary>
        ///     等待动画显示
        /// </summary>
        public Visibility FlickerVisibility
        {
            get
            {
                return this._FlickerVisibility;
            }
            set
            {
                this._FlickerVisibility = value;
                this.RaisePropertyChanged(() => this.FlickerVisibility);
            }
        }

        private Visibility _ChineseVisibility = Visibility.Collapsed;

        /// <summary>
        ///     中文显示
        /// </summary>
        public Visibility ChineseVisibility
        {
            get
            {
                return this._ChineseVisibility;
            }
            set
            {
                if (this._ChineseVisibility == value)
                    return;

                this._ChineseVisibility = value;
                this.RaisePropertyChanged(() => this.ChineseVisibility);
            }
        }

        private Visibility _LastScoreVisibility;

        /// <summary>
        ///     上次成绩显示
        /// </summary>
        public Visibility LastScoreVisibility
        {
            get
            {
                return this._LastScoreVisibility;
            }
            set
            {
                this._LastScoreVisibility = value;
                this.RaisePropertyChanged(() => this.LastScoreVisibility);
            }
        }

        /// <summary>
        ///     自动推进
        /// </summary>
        public override bool AutoGoOn
        {
            // Backed by GlobalUser.AutoGoOn rather than a field, so the mode outlasts this page
            // and is shared with any other code that uses that member.
            get
            {
                return GlobalUser.AutoGoOn;
            }
            set
            {
                // Only a real change raises the notification and, when the new value is true,
                // calls StartAutoGoOn. Setting false just clears the flag, which the delayed auto
                // steps check after their pauses.
                if (GlobalUser.AutoGoOn == value)
                {
                    return;
                }

                GlobalUser.AutoGoOn = value;
                RaisePropertyChanged("AutoGoOn");

                // 如果自动推进打开
                if (value)
                {
                    this.StartAutoGoOn();
                }
            }
        }

        /// <summary>
        /// One hub per run of consecutive entries with the same keyword. Each hub holds the word
        /// entries and, when Chinese is shown, the translation entries.
        /// </summary>
        private List<PredsHub> _PredsHubs;

        /// <summary>
        /// 段落句子颜色联动集合
        /// </summary>
        public List<PredsHub> PredsHubs
        {
            get
            {
                return this._PredsHubs;
            }
            set
            {
                // Replacing the list raises the notification. Changes made in place to its
                // entries, as in ResetPredsHubColor and the realtime recolouring, do not raise it
                // here.
                this._PredsHubs = value;
                this.RaisePropertyChanged(() => PredsHubs);
            }
        }

        private ImageSource _FluencyStarImage;

        /// <summary>
        /// 流利度星星
        /// </summary>
        public ImageSource FluencyStarImage
        {
            get
            {
                return this._FluencyStarImage;
            }
            set
            {
                this._FluencyStarImage = value;
                this.RaisePropertyChanged("FluencyStarImage");
            }
        }

        private ImageSource _AccuracyStarImage;

        /// <summary>
        /// 准确度星星
        /// </summary>
        public ImageSource AccuracyStarImage
        {
            get
            {
                return this._AccuracyStarImage;
            }
            set
            {
                this._AccuracyStarImage = value;
                this.RaisePropertyChanged("AccuracyStarImage");
            }
        }

        private ImageSource _IntegrityStarImage;

        /// <summary>
        /// 完整度星星
        /// </summary>
        public ImageSource IntegrityStarImage
        {
            get
            {
                return this._IntegrityStarImage;
            }
            set
            {
                this._IntegrityStarImage = value;
                this.RaisePropertyChanged("IntegrityStarImage");
            }
        }

        private string _SpeakSpeed;

        /// <summary>
        /// 语速
        /// </summary>
        public string SpeakSpeed
        {
            get
            {
                return this._SpeakSpeed;
            }
            set
            {
                this._SpeakSpeed = value;
                this.RaisePropertyChanged("SpeakSpeed");
            }
        }

        #endregion

        #region Button Visible Changed

        private Visibility _LastButtonVisible;
        /// <summary>
        /// 上一题按钮的Visibilty绑定
        /// </summary>
        public Visibility LastButtonVisible
        {
            get
            {
                return this._LastButtonVisible;
            }
            set
            {
                this._LastButtonVisible = value;
                this.RaisePropertyChanged(() => this.LastButtonVisible);
            }
        }

        private Visibility _NextButtonVisible;
        /// <summary>
        /// 下一题按钮的Visibilty绑定
        /// </summary>
        public Visibility NextButtonVisible
        {
            get
            {
                return _NextButtonVisible;
            }
            set
            {
                this._NextButtonVisible = value;
                this.RaisePropertyChanged(() => this.NextButtonVisible);
            }
        }

        private Visibility _NoReadNameTipsVisible = Visibility.Collapsed;
        /// <summary>
        /// 不需要读名称提示的Visibilty绑定
        /// </summary>
        public Visibility NoReadNameTipsVisible
        {
            get
            {
                return this._NoReadNameTipsVisible;
            }
            set
            {
                if (this._NoReadNameTipsVisible == value)
                    return;

                this._NoReadNameTipsVisible = value;
                this.RaisePropertyChanged("NoReadNameTipsVisible");
            }
        }

        #endregion

        #endregion

        #region Voice To Text

        private string tagUrl = "";

        #endregion

        #region notRead

        /// <summary>
        /// Word, colour and score-text triples from the last scored attempt, in scoring order.
        /// GetWordColor consumes the queue from the front while GenerateTextHub walks the passage
        /// text.
        /// </summary>
        private Queue<Tuple<string, string, string>> m_wordColoePairs = new Queue<Tuple<string, string, string>>();

        #endregion

        #region 实时

        /// <summary>
        /// Same shape as m_wordColoePairs, but rebuilt from each realtime feedback message and
        /// consumed by GetRealtimeWordColor.
        /// </summary>
        private Queue<Tuple<string, string, string>> m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();

        #endregion

        #region 逻辑控制

        private RelayCommand<string> _PlayLastAudioCommand;

        /// <summary>
        /// 播放上次录音命令
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return this._PlayLastAudioCommand ?? (this._PlayLastAudioCommand = new RelayCommand<string>(this.OnPlayLastAudioClick));
            }
        }

        /// <summary>
        /// First stops any running recording and returns the panels to the record state. That check
        /// does not end the method: the click then toggles playback. It stops GlobalUser.WavePlayer
        /// or PlayNetAudio.Instance if either is running; otherwise it plays the last answer from
        /// LastAudioUrl and shows the stars of HistoryItem.last.
        /// </summary>
        private void OnPlayLastAudioClick(string s)
        {
            this.AutoGoOn = false;
            //如果正在录音
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                if (GlobalUser.Recorder != null)
                {
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }
                TxtPlayingTime = PlayTime = 0;
                this._dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }//普通的播放音频
            // A playing WavePlayer is treated as a stop request, and that also ends the
            // three-times loop.
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                if (GlobalUser.WavePlayer != null)
                {
                    GlobalUser.WavePlayer.Stop();
                    GlobalUser.WavePlayer = null;
                }
                PlayingIconEnable = false;
                StopPlay3Audio();
            }
            else if (!PlayNetAudio.Instance.Stoped)
            {
                PlayNetAudio.Instance.StopPlayback();
            }
            else
            {
                PlayLastBugle = Visibility.Collapsed;
                PlayingLastBugle = Visibility.Visible;
                this.PlayBestOrLastAudio(this.LastAudioUrl, "ReadTheTextViewModel");
                // The stars follow the attempt being played. After the best answer is played, its
                // stars stay until the last answer is played or BindHistory runs again.
                this.GenerateScoreStar(HistoryItem?.last);
            }
        }

        private RelayCommand<string> _PlayBestAudioCommand;

        /// <summary>
        /// 播放最佳录音命令
        /// </summary>
        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                return this._PlayBestAudioCommand ?? (this._PlayBestAudioCommand = new RelayCommand<string>(this.OnPlayBestAudioClick));
            }
        }

        /// <summary>
        /// Mirrors OnPlayLastAudioClick for the best attempt, using BestAudioUrl, the token
        /// ReadTheTextViewModel1 and HistoryItem.best for the stars.
        /// </summary>
        private void OnPlayBestAudioClick(string s)
        {
            this.AutoGoOn = false;
            //如果正在录音
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                if (GlobalUser.Recorder != null)
                {
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }
                TxtPlayingTime = PlayTime = 0;
                this._dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }//普通的播放音频
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                if (GlobalUser.WavePlayer != null)
                {
                    GlobalUser.WavePlayer.Stop();
                    GlobalUser.WavePlayer = null;
                }
                PlayingIconEnable = false;

                StopPlay3Audio();
            }
            else if (!PlayNetAudio.Instance.Stoped)
            {
                PlayNetAudio.Instance.StopPlayback();
            }
            else
            {

                PlayBestBugle = Visibility.Collapsed;
                PlayingBestBugle = Visibility.Visible;

                this.PlayBestOrLastAudio(this.BestAudioUrl, "ReadTheTextViewModel1");
                this.GenerateScoreStar(HistoryItem?.best);
            }
        }

        #region 重复3遍

        /// <summary>
        /// 播放音频
        /// </summary>
        private void PlayAudio()
        {
            /// 如果正在录音
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                // Playing always ends a running recording first, discarding its progress and
                // returning the panels to the record state.
                if (GlobalUser.Recorder != null)
                {
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }
                TxtPlayingTime = PlayTime = 0;
                this._dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            /// 如果正在播放
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                // This check makes PlayAudio a toggle: a playing WavePlayer is stopped and the
                // three-times loop ended; otherwise the passage audio starts. Example: the first
                // call plays, the second stops, the third plays again.
                if (GlobalUser.WavePlayer != null)
                {
                    GlobalUser.WavePlayer.Stop();
                    GlobalUser.WavePlayer = null;
                }
                PlayingIconEnable = false;

                StopPlay3Audio();
            }
            else
            {
                if (!string.IsNullOrEmpty(this.m_questionContentAudio))
                {
                    // Counted before the play starts, so the Play3 loop sees 1 right after its
                    // first PlayAudio. PlayingIconEnable is the flag _Play3Timer_Tick polls to
                    // tell whether a play is still running.
                    PalyNumber++;
                    this.PlayAudio1(this.m_questionContentAudio, true);
                    PlayingIconEnable = true;
                }
            }
        }

        /// <summary>
        /// 播放第一遍音频
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
        {
            // 如果正在录音
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                if (GlobalUser.Recorder != null)
                {
                    GlobalUser.Recorder.Stop();
                    GlobalUser.Recorder = null;
                }
                TxtPlayingTime = PlayTime = 0;
                this._dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            /// 如果正在播放
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                // Differs from PlayAudio here. With QsIndex 0, audio that is playing is only
                // stopped, like a toggle. For any other index the current audio is stopped and the
                // passage audio restarts below, so repeated calls restart the audio rather than
                // pause it.
                if (QsIndex == 0)
                {
                    if (GlobalUser.WavePlayer != null)
                    {
                        GlobalUser.WavePlayer.Stop();
                        GlobalUser.WavePlayer = null;
                    }
                    PlayingIconEnable = false;

                    StopPlay3Audio();
                    return;
                }
                else
                {
                    if (GlobalUser.WavePlayer != null)
                    {
                        GlobalUser.WavePlayer.Stop();
                        GlobalUser.WavePlayer = null;
                    }
                    PlayingIconEnable = false;
                    StopPlay3Audio();
                }
            }

            if (!string.IsNullOrEmpty(this.m_questionContentAudio))
            {
                /// 扩展播放次数
                PalyNumber++;
                this.PlayAudio1(this.m_questionContentAudio, true);
                PlayingIconEnable = true;
            }
        }

        /// <summary>
        /// 重复播放3遍音频
        /// </summary>
        private void Play3Audio()
        {
            // The loop toggles: a call while the timer is running ends the loop and returns.
            if (_Play3Timer?.IsEnabled == true)
            {
                this.StopPlay3Audio();
                return;
            }

            // Before a new loop starts, CleanUp runs, any earlier timer is stopped and PalyNumber
            // goes back to zero. The first PlayAudio then raises PalyNumber to one.
            this.CleanUp();
            this._Play3Timer?.Stop();

            this.PalyNumber = 0;
            // While Paly3BgLock is set, the mouse enter and leave handlers leave the image alone,
            // so the loop's image stays visible.
            this.Paly3BgLock = true;
            this.PlayAudio();
            // The timer is created after PlayAudio. A stop inside that call runs StopPlay3Audio,
            // which therefore cannot release this new timer.
            this._Play3Timer = new DispatcherTimer();
            this._Play3Timer.Interval = TimeSpan.FromMilliseconds(100);
            this._Play3Timer.Tick += this._Play3Timer_Tick;
            this._Play3Timer.Start();
            this.Paly3BgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/精听红-取消循环播放.png";
        }

        /// <summary>
        /// Polls every 100 ms. Trace with passage audio present and the player stopped: the first
        /// play leaves PalyNumber at 1. Each time PlayingIconEnable drops to false, the tick starts
        /// another play, giving 2 and then 3. When it drops again with PalyNumber at 3, the loop
        /// stops, so the audio plays three times in all.
        /// </summary>
        private void _Play3Timer_Tick(object sender, EventArgs e)
        {
            if (PalyNumber == 3 && PlayingIconEnable == false)
            {
                this.StopPlay3Audio();
                return;
            }
            if (PlayingIconEnable)
                return;
            this.PlayAudio();
        }

        /// <summary>
        /// 停止重复播放
        /// </summary>
        private void StopPlay3Audio()
        {
            // Play3Audio's IsEnabled test relies on this release: with _Play3Timer null, the next
            // call starts a new loop instead of stopping one.
            this._Play3Timer?.Stop();
            this._Play3Timer = null;

            this.Paly3BgLock = false;
            this.Paly3BgImg =  "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/耳机默认.png";
                
        }

        #region 重玩3遍标记改变

        /// <summary>
        /// The hover image changes only while the loop is not locked, so the loop's image stays as
        /// the pointer moves over the button and off it.
        /// </summary>
        private void Play3MouseEnter()
        {
            if (!this.Paly3BgLock)
                this.Paly3BgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/精听红-取消循环播放.png";
                
        }

        private void Play3MouseLeave()
        {
            if (!this.Paly3BgLock)
                this.Paly3BgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/耳机默认.png";
                
        }

        /// <summary>
        /// Same rule for the Chinese-text button, keyed on ChineseBgLock: while translations are
        /// shown, hovering leaves the image alone.
        /// </summary>
        private void ChineseMouseEnter()
        {
            if (!this.ChineseBgLock)
                this.ChineseBgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/灰色耳机.png";
        }

        private void ChineseMouseLeave()
        {
            if (!this.ChineseBgLock)
                this.ChineseBgImg = "/ExamChina;component/3.QUESTIONS/01.Qs/Plugin.Exam.Qs.View/Resource/红色耳机默认.png";
        }

        #endregion 重玩3遍标记改变

        private RelayCommand<string> _Play3MouseEnterCommon;

        public RelayCommand<string> Play3MouseEnterCommon
        {
            get
            {
                return this._Play3MouseEnterCommon ?? (this._Play3MouseEnterCommon = new RelayCommand<string>(this.OnPlay3MouseEnterClick));
            }
        }

        /// <summary>
        /// 重玩3遍标记改变
        /// </summary>
        private void OnPlay3MouseEnterClick(string s)
        {
            this.Play3MouseEnter();
        }

        private RelayCommand<string> _Play3MouseLeaveCommon;

        public RelayCommand<string> Play3MouseLeaveCommon
        {
            get
            {
                return this._Play3MouseLeaveCommon ?? (this._Play3MouseLeaveCommon = new RelayCommand<string>(this.OnPlay3MouseLeaveClick));
            }
        }

        /// <summary>
        ///  重玩3遍标记改变
        /// </summary>
        private void OnPlay3MouseLeaveClick(string s)
        {
            this.Play3MouseLeave();
        }

        private RelayCommand<string> _ChineseMouseEnterCommon;

        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                return this._ChineseMouseEnterCommon ?? (this._ChineseMouseEnterCommon = new RelayCommand<string>(this.OnChineseMouseEnterClick));
            }
        }

        private void OnChineseMouseEnterClick(string s)
        {
            this.ChineseMouseEnter();
        }

        private RelayCommand<string> _ChineseMouseLeaveCommon;

        public RelayCommand<string> ChineseMouseLeaveCommon
        {
            get
            {
                return this._ChineseMouseLeaveCommon ?? (this._ChineseMouseLeaveCommon = new RelayCommand<string>(this.OnChineseMouseLeaveClick));
            }
        }

        private void OnChineseMouseLeaveClick(string s)
        {
            this.ChineseMouseLeave();
        }

        #endregion 重复3遍

        #region 单词点击命令

        /// <summary>
        ///     单词点击命令
        /// </summary>
        private RelayCommand<string> _OnWordClick;

        /// <summary>
        ///     单词点击命令：显示单词翻译和分数
        /// </summary>
        public RelayCommand<string> OnWordClick
        {
            get
            {
                return this._OnWordClick ?? (this._OnWordClick = new RelayCommand<string>(this.OnWordClickExcu));
            }
        }

        /// <summary>
        /// Handles a click on a word entry whose WordDetail has the form word&amp;score, built by
        /// GenerateTextHub or by the realtime recolouring. Example: Hello,&amp;86.4 splits into
        /// Hello, and 86.4; the trimmed word goes to the translation popup with the score text 86.
        /// An empty or null detail, or one without the separator, is ignored.
        /// </summary>
        private void OnWordClickExcu(string wordDetail)
        {
            //英语&86;中文&85.6
            if (string.IsNullOrEmpty(wordDetail))
            {
                return;
            }

            string[] words = wordDetail.Split(this.r_spliteSymbol);
            if (words.Count() < 2)
            {
                return;
            }

            string word = ConvertHelper.TrimEndPunctuation(words[0]);

            double score = 0;
            // A score that does not parse, such as the empty text after & in a realtime entry with
            // no match, leaves score at 0, and the popup shows 0.
            double.TryParse(words[1], out score);

            string scoreText = score.ToString("0");

            // Words with digits, Chinese characters or other punctuation fail the pattern and are
            // dropped without a popup. An empty word is dropped as well, since the pattern needs
            // at least one character.
            Regex textRegex = new Regex(@"^[a-z| A-Z|'|\-|’|‘]+$");
            if (!textRegex.IsMatch(word))
            {
                return;
            }

            Messenger.Default.Send(new TransLateHub(word, scoreText), "TransLatePopupViewModel");
        }

        #endregion 单词点击命令

        private void BindQsItemInfo()
        {
            //TxtPlayingTime改变会影响TxtPlayingNumber
            TxtPlayingTime = PlayTime = 0;
            double time;
            // group_duration is parsed as a number, given a floor of 50 and multiplied by 10 to
            // get 100 ms timer ticks. Examples: 72.5 gives 725 ticks, 30 gives 500, and text that
            // does not parse gives 0, which is raised to 50, so 500.
            double.TryParse(this.InfoParagraphModel.group_duration, out time);
            if (time < 50)
            {
                time = 50;
            }

            TxtTotalTime = TotalTime = (int)(time * 10);

            this._Recording = RecordState.UnRecord;

            this.RefreshQuestionContent();

            // Must be set before AutoPlayAudio, because the delayed play reads this value and
            // plays nothing when it is empty.
            this.m_questionContentAudio = this.InfoParagraphModel.source_content;
            this.AutoPlayAudio();
        }

        /// <summary>
        /// Returns at once; the play happens on a background task after the base delay
        /// WaitForFirstPlayAudio.
        /// </summary>
        private void AutoPlayAudio()
        {
            Task.Factory.StartNew(this.DelayPlayQuestionContentAudio);
        }

        private void DelayPlayQuestionContentAudio()
        {
            // The pause runs on a pool thread so the page stays responsive. The play itself is
            // invoked on the UI thread because it touches the shared player and bound properties.
            Thread.Sleep(WaitForFirstPlayAudio);
            this.ReadTheTextView.Dispatcher.Invoke(this.PlayContentAudio);
        }

        private void PlayContentAudio()
        {
            this.PlayAudio();
        }

        #region 拉取历史记录

        /// <summary>
        /// Set by GenerateTextHub when any rendered entry has a non-empty keyword. It is never
        /// reset, so a later rebuild without keywords keeps it true.
        /// </summary>
        private bool m_showName = false;

        /// <summary>
        /// With a previous attempt, BindHistory builds the text coloured by that attempt's scores;
        /// otherwise the text is built in plain grey.
        /// </summary>
        private void RefreshQuestionContent()
        {
            if (HistoryItem.last != null)
            {
                this.BindHistory();
                return;
            }
            this.GenerateTextHub(false);
        }

        private void GenerateTextHub(bool bindColor)
        {
            // Grey used for every word that has no matching score.
            string defaultColor = "#D9D9D9";
            if (bindColor)
            {
                // Fills m_wordColoePairs first. GetWordColor below consumes that queue in text
                // order, so words and scores line up only when the scored words come in the same
                // order as the passage.
                this.GetWordColorPairs(this.HistoryItem.last);
            }

            // Entries come from the first paper_detail only. Those whose info_id appears in the
            // paragraph's item list are kept and sorted by info_sort, so the text follows
            // info_sort rather than the order of InfoParagraphModel.item.
            var qsItems = GlobalUser.SelectPaperInfo.paper_detail[0].info
                            .Where(i => this.InfoParagraphModel.item
                                .Exists(p => p.info_id == i.info_id))
                            .OrderBy(i => i.info_sort)
                            .ToList();
            ///生成数据
            List<PredsHub> tempPredsHubs = new List<PredsHub>();
            for (int i = 0; i < qsItems.Count; i++)
            {
                List<Preds> predList = new List<Preds>();
                // Splitting on a single space means two spaces in a row give an empty entry, which
                // GetWordColor leaves grey without touching the queue. Punctuation stays attached
                // to its word, as in Hello, or world.
                string[] inputParts = Regex.Split(qsItems[i].items[0].answers[0].answer_content, " ", RegexOptions.IgnoreCase);
                for (int m = 0; m < inputParts.Count(); m++)
                {
                    string score = string.Empty;
                    // Matching example: with the queue holding Hello 86 and world 72, the words
                    // Hello, my world. get Hello's colour and score, then grey for my because the
                    // head of the queue is still world, then world's colour. If the head never
                    // matches, it stays in place and every later word stays grey.
                    Preds preds = new Preds { Text = inputParts[m], FontWeight = "Normal", TextForeGround = bindColor ? this.GetWordColor(inputParts[m], defaultColor, out score) : defaultColor };
                    // WordDetail is set only when a score was found, so unscored words carry no
                    // click payload.
                    if (!string.IsNullOrEmpty(score))
                    {
                        preds.WordDetail = string.Format("{0}{1}{2}", inputParts[m], this.r_spliteSymbol, score); // 英语&86;中文&88
                    }

                    predList.Add(preds);
                }
                // With Chinese shown, each element of zh_translation becomes its own entry after
                // the item's words, with IsvalidText false so recolouring skips it. The first
                // element gets a leading slash and the last a trailing one: elements A, B, C give
                // / A, B and C /, and a single element gets only the leading slash.
                if(ChineseBgLock)
                {

                    var thickness = new  Thickness(1, 0, 1, 2);
                    for (int s = 0; s < qsItems[i].items[0].zh_translation.Length; s++)
                    {
                       
                        string TranslationString = qsItems[i].items[0].zh_translation[s].ToString();
                        if (s == 0)
                        {
                            TranslationString = " / " + TranslationString;
                        }
                        else if (s == qsItems[i].items[0].zh_translation.Length - 1)
                        {
                            TranslationString = TranslationString + " /";
                        }
                          predList.Add(new Preds
                        {
                            Text = TranslationString,
                            FontWeight = "Normal",
                            TextForeGround = "#596166",
                            TextMargin = thickness,
                            TextFontSize = 20,
                            IsvalidText = false
                        });

                    }
                }
               
              

                // Consecutive entries with the same keyword share one hub. Example: keywords K1,
                // K1, K2, K1 give three hubs: K1 with two entries, K2, then K1 again. Consecutive
                // entries with empty keywords also merge, as do consecutive null keywords, but a
                // null keyword and an empty one do not match.
                if (tempPredsHubs.Count > 0 && tempPredsHubs[tempPredsHubs.Count - 1]?.KeyWord == qsItems[i].items[0].item_keyword)
                {
                    tempPredsHubs[tempPredsHubs.Count - 1].PredList.AddRange(predList);
                }
                else
                {
                    var keyWordVisible = !string.IsNullOrEmpty(qsItems[i].items[0].item_keyword);
                    if (keyWordVisible)
                    {
                        m_showName = true;
                    }

                    tempPredsHubs.Add(new PredsHub
                    {
                        PredList = predList,
                        KeyWord = qsItems[i].items[0].item_keyword,
                        KeyWordVisible = keyWordVisible ? Visibility.Visible : Visibility.Collapsed
                    });
                }
            }

            // The finished list replaces PredsHubs in one assignment, so bindings refresh once per
            // build.
            this.PredsHubs = tempPredsHubs;
        }

        /// <summary>
        /// Recolours the word entries in place and skips those with IsvalidText false, such as
        /// translation text. Recording calls it with #5C5C5C before realtime feedback arrives, the
        /// same grey the realtime path uses for words it has not matched.
        /// </summary>
        private void ResetPredsHubColor(string defaultColor)
        {
            if (this.PredsHubs == null)
            {
                return;
            }

            for (int i = 0; i < this.PredsHubs.Count(); i++)
            {
                for (int j = 0; j < this.PredsHubs[i].PredList.Count; j++)
                {
                    ///忽略标点符号颜色灰色
                    if (!this.PredsHubs[i].PredList[j].IsvalidText)
                    {
                        continue;
                    }
                    this.PredsHubs[i].PredList[j].TextForeGround = defaultColor;
                }
            }
        }

        /// <summary>
        /// Compares only the head of the queue with the word. Both are stripped of everything
        /// except letters and apostrophes and then lower-cased, so Don't, and don't match, but a
        /// straight apostrophe and a curly one count as different characters. A match dequeues the
        /// head and returns its colour and score text; otherwise the default colour comes back with
        /// an empty score and the queue is left untouched.
        /// </summary>
        private string GetWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            if (string.IsNullOrEmpty(word)) return defaultColor;
            if (this.m_wordColoePairs.Count <= 0) return defaultColor;
            var target = this.m_wordColoePairs.Peek();
            word = Regex.Replace(word, "[^a-zA-Z'’]", "", RegexOptions.IgnoreCase);
            var targetWord = Regex.Replace(target.Item1, "[^a-zA-Z'’]", "", RegexOptions.IgnoreCase);
            if (targetWord.ToLower().Trim() == word.ToLower().Trim())
            {
                this.m_wordColoePairs.Dequeue();
                score = target.Item3;
                return target.Item2;
            }
            return defaultColor;
        }

        /// <summary>
        /// Rebuilds m_wordColoePairs from a stored attempt's score_result: one triple per scored
        /// word, sentence by sentence. Each triple holds the word, a colour from
        /// ConvertHelper.ConvertNumberToColor and the overall score as text.
        /// </summary>
        private void GetWordColorPairs(SyncScoreDetailItem syncScoreDetailItem)
        {
            if (syncScoreDetailItem == null)
            {
                return;
            }

            if (this.m_wordColoePairs == null)
            {
                this.m_wordColoePairs = new Queue<Tuple<string, string, string>>();
            }

            // Cleared first, so entries left from an earlier build cannot shift the matching.
            this.m_wordColoePairs.Clear();

            // score_result is parsed and then round-tripped through JSON to get a typed list of
            // sentences. A null result or null sentences throws before the null check below is
            // reached.
            var sentences = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result).result.sentences;
            string jsonStr = sentences.ToJson();
            List<SentencesItem> sentenceItems = JsonHelper.FromJson<List<SentencesItem>>(jsonStr);
            if (sentenceItems == null) return;

            for (int j = 0; j < sentenceItems.Count(); j++)
            {
                for (int k = 0; k < sentenceItems[j].details.Count(); k++)
                {
                    this.m_wordColoePairs.Enqueue(
                        new Tuple<string, string, string>(sentenceItems[j].details[k].word, ConvertHelper.ConvertNumberToColor(sentenceItems[j].details[k].overall), sentenceItems[j].details[k].overall.ToString()));
                }
            }
        }

        /// <summary>
        /// 绑定分数显示框
        /// </summary>
        /// <param name="msg"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage msg)
        {
            // Runs on the UI thread, called from OnScoreCallback. For a non-null message it stops
            // the progress timer, resets the counters, plays a sound chosen by score, shows the
            // new overall score as the last score and resets the audio buttons.
            try
            {
                if (msg != null)
                {


                    this._dTimer?.Stop();
                    TxtPlayingTime = PlayTime = 0;
                    this.FlickerVisibility = Visibility.Visible;
                    PlayScoreAudio(msg.ScoreResult.result.overall);

                    LastScoreVisibility = Visibility.Visible;

                    this.LastScore = msg.ScoreResult.result.overall.ToString();

                    ResetAudioButtonStatus();
                }

                // An exception in the block above is logged and skips this call, so auto mode does
                // not advance from that result.
                DealWithAutoGoon(msg);
            }
            catch (Exception e)
            {
                Log4NetHelper.Error("音频字符串返回后转换异常", e);
            }
        }

        private void DealWithAutoGoon(SyncScoreCallbckMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            // Hides the waiting indicator that BindUserScoreBox showed.
            this.FlickerVisibility = Visibility.Collapsed;

            // 自动推进
            // 如果自动推进打开
            if (this.AutoGoOn)
            {
                // On the last item, auto mode turns itself off instead of advancing.
                if (this.IsLatestItem)
                {
                    this.AutoGoOn = false;
                    return;
                }

                // Third link of the auto chain: after a 1.5 s pause on a background task, it moves
                // to the next question on the UI thread.
                Task.Factory.StartNew(delegate
                {
                    Thread.Sleep(1500);
                    // A user command during the wait turns auto mode off and keeps this page.
                    if (!this.AutoGoOn) return;
                    this.ReadTheTextView.Dispatcher.Invoke(() => this.PlayNextOne());
                });
            }
        }

        /// <summary>
        /// Binds scores, audio links, stars and coloured text from HistoryItem. The best block also
        /// makes the history area visible, and the last block rebuilds the passage text with that
        /// attempt's colours. Both play icons are then reset to idle, which also clears the playing
        /// state set by the two play buttons.
        /// </summary>
        private void BindHistory()
        {
            if (this.HistoryItem == null)
            {
                return;
            }

            if (this.HistoryItem.best != null)
            {
                this.History = Visibility.Visible;
                this.BestScore = string.Format("{0}", Convert.ToInt32(this.HistoryItem.best.exam_score));
                this.BestAudioUrl = this.HistoryItem.best.user_answer;
            }
            if (this.HistoryItem.last != null)
            {
                this.LastScore = string.Format("{0}", Convert.ToInt32(this.HistoryItem.last.exam_score));
                this.LastAudioUrl = this.HistoryItem.last.user_answer;
                this.GenerateScoreStar(this.HistoryItem.last);
                ///生成上次分数带颜色的对象集合
                this.GenerateTextHub(true);
            }
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;

            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }

        /// <summary>
        /// Parses score_result and maps fluency, pronunciation and integrity to star images with
        /// QuestionPageHelper.GetStarByScore. A missing attempt, root or result leaves the current
        /// stars and speed unchanged.
        /// </summary>
        private void GenerateScoreStar(SyncScoreDetailItem syncScoreDetailItem)
        {
            if (syncScoreDetailItem == null)
            {
                return;
            }

            ScoreRoot scoreRoot = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result);
            if (scoreRoot == null)
            {
                return;
            }

            if (scoreRoot.result == null)
            {
                return;
            }

            this.FluencyStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.fluency);
            this.AccuracyStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.pronunciation);
            this.IntegrityStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.integrity);
            // The speed is shown with a per-minute suffix; for example, 120 becomes 120/分钟.
            this.SpeakSpeed = string.Format("{0}/分钟", scoreRoot.result.speed);
        }

        #region Private Methods

        /// <summary>
        ///     计时器Tick
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            // When answering is no longer allowed, the timer stops itself and is released, so later
            // uses of _dTimer must allow for null.
            if (!GlobalUser.DoAnswer)
            {
                this._dTimer?.Stop();
                this._dTimer = null;
                return;
            }

            // Counts ticks up to TotalTime and then calls CleanUp. With a TotalTime of 500, that
            // is 500 ticks, about 50 s at 100 ms each.
            if (this.PlayTime < this.TotalTime)
            {
                this.PlayTime += 1;
                this.TxtPlayingTime = this.PlayTime;
            }
            else
            {
                this.CleanUp();
            }
        }

        /// <summary>
        /// 根据分数播放评价音频
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string audioName = string.Empty;
            // Score bands have inclusive lower bounds: 59.9 plays the below-60 file, 60 to 79.9
            // the 60-to-80 file, 80 up to just under 90 the next file, and 90 or more the last.
            // NaN fails every comparison and also lands in the last band.
            if (Score < 60f)
            {
                audioName = "score_below_60.mp3";
            }
            else if (Score < 80f)
            {
                audioName = "score_60_to_80.mp3";
            }
            else if (Score < 90f)
            {
                audioName = "score_80_to_90.mp3";
            }
            else
            {
                audioName = "score_above_90.mp3";
            }

            // The file is looked up in an Audio folder under the application's base directory.
            this.PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", audioName));
        }

        #endregion Private Methods

        #endregion 逻辑控制

        #region 基本方法

        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="nextFlowType"></param>
        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        /// <summary>
        ///     接收到评分回调后的处理.不要漏掉关键步骤！
        /// </summary>
        /// <param name="msg"></param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // Binding goes through the view's Dispatcher. Invoke waits for it, so the score box is
            // finished before RefreshHistory starts its fetch.
            this.ReadTheTextView.Dispatcher.Invoke(() => this.BindUserScoreBox(msg));

            this.RefreshHistory();
        }

        /// <summary>
        /// Fetches the history on a pool thread and then binds it on the UI thread. HistoryItem is
        /// replaced only when retCode is 0. The continuation runs whether the fetch succeeded,
        /// failed or threw, so BindHistory may bind the history it had before.
        /// </summary>
        private void RefreshHistory()
        {
            Task.Factory.StartNew(() =>
            {
                HistoryItemModel historyItemModel = new HistoryItemModel
                {
                    exam_attend_id = GlobalUser.AttendPaperItemId,
                    item_id = this.InfoParagraphModel.group_id,
                    token = GlobalUser.USER.Token
                };
                RespCode resp = WebApiProxy.GetHtmlRespInfo(historyItemModel, ApiType.CommitScoreHistory);

                try
                {
                    if (resp?.retCode == 0)
                    {
                        // The response data is round-tripped through JSON to get a typed
                        // SyncScoreHistoryItem.
                        HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(resp.retData.ToJson());
                    }
                }
                catch (Exception e)
                {
                    Log4NetHelper.Error("看到答案接口异常", e);
                }
            }).ContinueWith(Task =>
            {
                this.ReadTheTextView.Dispatcher.Invoke(() => this.BindHistory());
            });
        }

        /// <summary>
        /// 提交录音相关信息用以评分
        /// </summary>
        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;

            float userScore = 0;
            string userAnswer = "";

            // The request carries an empty answer with score 0 out of 100, the normalised answer
            // text and fixed type values. It is sent through the messenger together with the
            // recording file name and _scoreType.
            SubmitRecordModel submitRecordModel = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = this.InfoParagraphModel.group_id,
                item_score = 100f,
                exam_score = userScore, //分数置为0
                user_answer = userAnswer,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(this.InfoParagraphModel.answer_content)),
                item_answer_type = 2,
                precision = 1f,
                qs_id = this.InfoParagraphModel.qs_id,
                qs_type = this.InfoParagraphModel.qs_type.ToString(),
                item_no = 1,
                score_type = 2
            };

            //发送消息以处理评分，和历史记录信息
            ExamScoreNavigateMessage messageSend = new ExamScoreNavigateMessage(this.tagUrl, submitRecordModel, _waveFileName, EngineQsType.WordEbbinghaus, _scoreType);
            // Asks for realtime feedback addressed to this instance's token, which
            // OnReceiveRealtimeFeedbackResult listens on. The final score comes back under tagUrl,
            // which was passed when the message was built.
            messageSend.OnRealTime = true;
            messageSend.OnRealTimeFeedBack = 1;
            messageSend.Agegroup = 2;
            messageSend.RealtimeFeedbackMessageToken = m_realtimeFeedbackMessageToken;
            Messenger.Default.Send(messageSend, "ReadTheTextViewModel");
        }

        /// <summary>
        /// Exceptions from recolouring are logged and swallowed, so one bad message does not stop
        /// later ones from being handled.
        /// </summary>
        private void OnReceiveRealtimeFeedbackResult(RealtimeFeedbackResult message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }
                this.GenerateRealTimeFeedbackTextHub(message);
            }
            catch (Exception e)
            {
                Log4NetHelper.Error("实时反馈话语颜色接口异常", e);
            }
        }

        private void GenerateRealTimeFeedbackTextHub(RealtimeFeedbackResult message)
        {
            // Each message rebuilds the queue from its full content, and the loop below recolours
            // every word from the start. The latest message therefore decides all colours, and
            // words it has not matched get #5C5C5C with an empty score.
            this.GenerateRealtimeFeedbackWordColorPairs(message);
            ///遍历预测列表
            for (int i = 0; i < this.PredsHubs.Count; i++)
            {
                List<Preds> predList = this.PredsHubs[i].PredList;
                for (int m = 0; m < predList.Count; m++)
                {
                    string score = string.Empty;
                    //跳过不需要做化的信息
                    if (!predList[m].IsvalidText)
                    {
                        continue;
                    }
                    predList[m].TextForeGround = GetRealtimeWordColor(predList[m].Text, "#5C5C5C", out score);
                    // WordDetail is written even without a match. That gives a text like word&,
                    // which OnWordClickExcu shows with score 0.
                    predList[m].WordDetail = string.Format("{0}{1}{2}", predList[m].Text, this.r_spliteSymbol, score); // 英语&86;中文&88
                }
            }
        }

        /// <summary>
        /// 存储实时反馈单词颜色说明
        /// </summary>
        /// <param name="message">实时反馈结果</param>
        private void GenerateRealtimeFeedbackWordColorPairs(RealtimeFeedbackResult message)
        {
            if (message == null)
            {
                return;
            }

            if (this.m_realtimeWordColoePairs == null)
            {
                this.m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();
            }

            this.m_realtimeWordColoePairs.Clear();
            for (int i = 0; i < message.result.sentences.Length; i++)
            {
                var details = message.result.sentences[i].details;
                for (int k = 0; k < details.Count(); k++)
                {
                    // Words the engine marks as skipped take the same grey used for unmatched
                    // words. The others get a colour from ConvertHelper.ConvertNumberToColor2, a
                    // different converter from the one GetWordColorPairs uses for stored history.
                    string color = details[k].skipped == 0? ConvertHelper.ConvertNumberToColor2(details[k].overall) : "#5C5C5C";
                    this.m_realtimeWordColoePairs.Enqueue(
                        new Tuple<string, string, string>(details[k].word, color, details[k].overall.ToString()));
                }
            }
        }

        /// <summary>
        /// 每个单词的具体颜色
        /// </summary>
        /// <param name="word">具体单词</param>
        /// <param name="defaultColor">默认颜色</param>
        /// <param name="score">分数</param>
        /// <returns></returns>
        private string GetRealtimeWordColor(string word, string defaultColor, out string score)
        {
            // Same head-only matching as GetWordColor, applied to the realtime queue; the example
            // there holds here too.
            score = string.Empty;
            if (string.IsNullOrEmpty(word)) return defaultColor;
            if (this.m_realtimeWordColoePairs.Count <= 0) return defaultColor;
            var target = this.m_realtimeWordColoePairs.Peek();
            word = Regex.Replace(word, "[^a-zA-Z'’]", "", RegexOptions.IgnoreCase);
            var targetWord = Regex.Replace(target.Item1, "[^a-zA-Z'’]", "", RegexOptions.IgnoreCase);
            if (targetWord.ToLower().Trim() == word.ToLower().Trim())
            {
                this.m_realtimeWordColoePairs.Dequeue();
                score = target.Item3;
                return target.Item2;
            }
            return defaultColor;
        }

        #endregion 基本方法

        /// <summary>
        /// Declared with new, so it runs only when called through a ReadTheTextViewModel reference;
        /// a call through the base type runs only the base Dispose. It removes the score,
        /// first-play and realtime registrations, deletes the temporary wave file, empties and
        /// nulls the text hubs and the realtime queue, then runs the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, this.tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ReadTheTextViewModel1");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ReadTheTextViewModel");
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);
            this.DeleteTempWavefile();

            if (PredsHubs != null)
            {
                for (int i = 0; i < this.PredsHubs.Count; i++)
                {
                    if (PredsHubs[i].PredList != null)
                    {
                        for (int j = 0; j < this.PredsHubs[i].PredList.Count; j++)
                        {
                            PredsHubs[i].PredList[j] = null;
                        }
                        PredsHubs[i].PredList.Clear();
                        PredsHubs[i].PredList = null;
                    }
                    PredsHubs[i] = null;
                }
                PredsHubs.Clear();
            }
            // Assigning null raises the change notification, so the view drops its passage text
            // when the page is disposed.
            PredsHubs = null;

            m_realtimeWordColoePairs?.Clear();
            m_realtimeWordColoePairs = null;

            base.Dispose();
        }

        #endregion
    }
}
