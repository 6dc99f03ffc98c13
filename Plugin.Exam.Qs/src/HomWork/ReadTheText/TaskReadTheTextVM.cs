/*
 * Drives one read-aloud page of a homework exam: the learner hears the passage audio, records a
 * reading of it, and sees each word coloured by its score. The constructors register messenger
 * handlers under per-instance tokens, build the text and the timers, and start the first playback.
 * A recording is started by sending a score request carrying those tokens; live feedback recolours
 * the words as it arrives, and the final score callback plays a grade sound, stores the result and
 * rebuilds the page from it. Play, record and navigation commands stop whatever recorder or player
 * is running first, and navigation calls Dispose before it sends its message.
 */
using MELRERO.Common;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Framework.Logging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.ViewModel;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Models.Paper;
using ST.Models.Score;

namespace Plugin.Exam.Qs.HomWork.ReadTheText
{
    public class TaskReadTheTextVM : QsBaseViewModel
    {
        /// <summary>
        /// Counts how many times the question audio has been started since Play3Audio last reset it
        /// to zero; _Play3Timer_Tick stops repeating once it reaches 3.
        /// </summary>
        private int PalyNumber = 0;
        public DispatcherTimer _Play3Timer { get; set; }
        /// <summary>
        /// Set from the paragraph's source_content in BindQsItemInfo; while it is empty, both
        /// PlayAudio and Recording do nothing.
        /// </summary>
        private string m_questionContentAudio = "";
        public InfoParagraph InfoParagraphModel;
        private Exam_Attend_Result_Item HistoryItem;
        private TaskReadTheTextView TaskReadTheTextView;
        public const string ViewName = "TaskReadTheTextView";

        private ExamQuestionNavigate m_examQuestionNavigate;
        private string m_realtimeFeedbackMessageToken;
        private bool m_showName = false;//是否显示名称

        /// <summary>
        /// Each instance gets its own GUID-based tokens, so score callbacks and realtime feedback
        /// sent for this page's recording reach only this instance's handlers.
        /// </summary>
        public TaskReadTheTextVM()
        {
            m_realtimeFeedbackMessageToken = "realTimeFeedbackMessageToken" + Guid.NewGuid().ToString();
            tagUrl = string.Format("tag://{0}", Guid.NewGuid());
            //bug修改bug#638(改篇文章卡死)
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this,"ExamNaviagteControlMessage");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "UnLoadNaviagteControlMessage");
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);
            // tagUrl is the same token UpdateAnswer passes in its score request, so the score for
            // this page's recording comes back to OnScoreCallback.
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, OnScoreCallback);
            // When the unload message arrives, Dispose tears down this page's registrations,
            // timers and text.
            Messenger.Default.Register<string>(this, "UnLoadNaviagteControlMessage", message => { Dispose(); });
            Messenger.Default.Register<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken, OnReceiveRealtimeFeedbackResult);
        }
        /// <summary>
        /// 初始化测试场景结构
        /// </summary>
        /// <param name="qsIndex"></param>
        /// <param name="qsCount"></param>
        public TaskReadTheTextVM(int qsIndex, int qsCount):this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
            // Each tick is 100 ms, and DTimerOnTick adds one to PlayTime per tick, so TotalTime is
            // measured in tenths of a second.
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }
        private string tagUrl = "";
        /// <summary>
        /// Joins a text segment and its score into Preds.WordDetail; OnWordClick splits on the same
        /// character.
        /// </summary>
        private readonly char r_spliteSymbol = '&';
        /// <summary>
        /// The order here matters: InfoParagraphModel and HistoryItem are set before ChineseBgLock,
        /// because that setter can rebuild the text from them, and BindQsItemInfo runs before
        /// ShowNoReadNameTips, because building the text is what sets m_showName.
        /// </summary>
        public TaskReadTheTextVM(InfoParagraph infoParagraph, Exam_Attend_Result_Item historyItem,
            TaskReadTheTextView wordView, ExamQuestionNavigate examQuestionNavigate,int qsCount) :this(examQuestionNavigate.QsIndex,qsCount)
        {
            m_examQuestionNavigate = examQuestionNavigate;
            InfoParagraphModel = infoParagraph;
            HistoryItem = historyItem;
            // Shown as a one-based position; for example InfoIndex 0 with qsCount 5 gives "1/5".
            SyncTitleIndexStyle = string.Format("{0}/{1}", examQuestionNavigate.InfoIndex + 1, qsCount);
            TaskReadTheTextView = wordView;
            History = Visibility.Hidden;
            Paly3BgImg = "ListenAndRepeat/icon_play3.png";
            // Assigning true here runs the setter, which rebuilds the question content with
            // translations and writes the value back to GlobalUser.ShowChineseTip.
            ChineseBgLock = GlobalUser.ShowChineseTip;
            BindQsItemInfo();
            ChineseVisibility = ChineseBgLock ? Visibility.Visible : Visibility.Hidden;
            ChineseBgImg = ChineseBgLock ? "ListenAndRepeat/Chinese.png" : "ListenAndRepeat/unChinese.png";
            //显示隐藏网页名称显示提醒
            GenerateDialogVM();
            ShowNoReadNameTips();
        }

        /// <summary>
        /// 显示隐藏网页名称显示提醒
        /// </summary>
        private void ShowNoReadNameTips()
        {
            // GlobalUser.ShowNoReadNameTip is cleared before m_showName is checked. The tip is
            // therefore offered only once, on the first page built while the flag is set, even if
            // that page has no speaker names and shows nothing.
            if (!GlobalUser.ShowNoReadNameTip) return;
            GlobalUser.ShowNoReadNameTip = false;
            if (!m_showName) return;
            NoReadNameTipsVisible = Visibility.Visible;
        }

        private SimpleDialogVM HelpDialog = new SimpleDialogVM();
        /// <summary>
        /// Replaces the placeholder dialog created at field initialisation; OpenHelpDialogCommand
        /// later hands this instance to DialogVm.
        /// </summary>
        private void GenerateDialogVM()
        {
            HelpDialog = new SimpleDialogVM
            {
                TitleText = "帮助",
                DialogConfirmContent = "隐藏",
                ContentList = new List<string>
                {
                    "*开启翻译，快速查询不会的中文词义。",
                    "*双击单词即可快速查看词典释义。"
                },
                CancelButtonVisible = Visibility.Collapsed,
                ConfirmAction = HelpDialogConfirmAction
            };
        }

        /// <summary>
        /// Re-enables the page that OpenHelpDialogCommand disabled, then hides the dialog.
        /// </summary>
        private void HelpDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            // The Last button is hidden on the first question. The Next button stays collapsed
            // when there is no earlier attempt, until OnRecorderStopped1 shows it after a
            // recording ends.
            LastButtonVisible = m_examQuestionNavigate.IsHead ? Visibility.Hidden : Visibility.Visible;
            NextOrCompleteText = IsLatestItem ? GlobalUser.QsTypeNameWhenLast : GlobalUser.QsTypeName;
            NextButtonVisible = HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private DateTime m_lastPressKeyTime = DateTime.Now;
        /// <summary>
        /// Key presses closer together than 500 ms are dropped. For example, keys at 0 ms, 300 ms
        /// and 600 ms: the first and third run. The timestamp starts at construction, so keys in
        /// the first half second after the page is built are also ignored.
        /// </summary>
        private void OnInputEventReceived(string message)
        {
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now) return;
            m_lastPressKeyTime = DateTime.Now;
            // Runs the command on the view's dispatcher thread. This needs the view, which Dispose
            // sets to null.
            TaskReadTheTextView.Dispatcher.Invoke(() => { ExcuteKeyboardInputCommend(message); });
        }
        private void ExcuteKeyboardInputCommend(string message)
        {
            // Space toggles passage playback and Enter toggles recording. The arrow keys navigate
            // only when the matching button is visible, mirroring what a mouse user could click.
            // Any other key is ignored.
            switch (message)
            {
                case "Space":
                    PlayAudioCommand.Execute(string.Empty);
                    break;
                case "Enter":
                    RecordingCommand.Execute(string.Empty);
                    break;
                case "Right":
                    if (NextButtonVisible == Visibility.Visible)
                        NextOneCommand.Execute(string.Empty);
                    break;
                case "Left":
                    if (LastButtonVisible == Visibility.Visible)
                        LastOneCommand.Execute(string.Empty);
                    break;
            }
        }
        public RelayCommand<string> OperationInputCommand =>
            _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived));

        private RelayCommand<string> _OperationInputCommand;
        /// <summary>
        /// Every user-driven command turns off auto-continue first. The setter writes the shared
        /// GlobalUser.AutoGoOn, so manual actions stop the automatic flow on later pages too.
        /// </summary>
        public RelayCommand<string> PlayAudioCommand =>
            _PlayAudioCommand ?? (_PlayAudioCommand =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    PlayAudio();
                }));

        private RelayCommand<string> _PlayAudioCommand;

        public RelayCommand<string> RecordingCommand =>
            _RecordingCommand ??
            (_RecordingCommand =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    Recording();
                }));
        public RelayCommand<string> CloseNoReadNameTipsCommand =>
            _CloseNoReadNameTipsCommand ??
            (_CloseNoReadNameTipsCommand =
                new RelayCommand<string>(s =>
                {
                    NoReadNameTipsVisible = Visibility.Collapsed;
                }));

        private RelayCommand<string> _RecordingCommand;
        private RelayCommand<string> _CloseNoReadNameTipsCommand;

        /// <summary>
        /// The same command starts and stops recording. While the recorder is running, it is
        /// stopped and released, and the elapsed time jumps to the full length.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder is { RecordingState: VoiceRecorder.Audio.RecordingState.Recording })
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                PlayTime = TxtPlayingTime = TotalTime;
                return;
            }
            // Without passage audio there is nothing to read along to, so no recording starts.
            if (string.IsNullOrEmpty(m_questionContentAudio)) return;
            // Restores TotalTime from the displayed total, because stopping a recording sets
            // PlayTime to TotalTime.
            TotalTime = TxtTotalTime;
            PlayTime = TxtPlayingTime = 0;
            // The score request is sent before PlayRecorder1 starts recording. UpdateAnswer also
            // shows the record panel, so the panel swap below has to come after it.
            UpdateAnswer();
            RecordPanle = Visibility.Collapsed;
            StopRecordPanle = Visibility.Visible;

            // Returns every scored text segment to the default colour, so colours from an earlier
            // attempt don't mix with the new live feedback. The grey translation characters are
            // skipped.
            ResetPredsHubColor("#7D251E");

            PlayRecorder1();
            RecordingEnable = true;
        }

        /// <summary>
        /// After the base class handles the stop, Next becomes available even on a first attempt,
        /// where LoadData had collapsed it.
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
            NextButtonVisible = Visibility.Visible;
        }
        #region

        private SimpleDialogVM _DialogVm;
        private bool _IsPageEnabled = true;

        public bool IsPageEnabled
        {
            get => _IsPageEnabled;
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged(() => IsPageEnabled);
            }
        }

        public SimpleDialogVM DialogVm
        {
            get => _DialogVm;
            set
            {
                _DialogVm = value;
                RaisePropertyChanged(() => DialogVm);
            }
        }

        #endregion

        private string _TargetPronText;
        private string _MisPronText;
        private int _TxtPlayingTime;
        private int _TxtTotalTime;
        private string _SyncTitleIndexStyle;
        private string _SyncQsYbContent;
        private string _SyncQsZhContent;
        private string _SyncQsExEContent;
        private string _SyncQsExZContent;
        private object _paly3BgImg;
        private bool _Paly3BgLock = false;
        private object _ChineseBgImg;
        private bool _ChineseBgLock = false;
        private Visibility _History = Visibility.Hidden;
        private string _BestScore;
        private string _BestAudioUrl;
        private string _LastScore;
        private string _LastAudioUrl;
        private double _FlickerOpacity;
        private Visibility _FlickerVisibility = Visibility.Collapsed;
        private Visibility _ChineseVisibility = Visibility.Collapsed;


        private Visibility _LastScoreVisibility;

        private List<PredsHub> _PredsHubs;

        public string TargetPronText
        {
            get => _TargetPronText;
            set
            {
                _TargetPronText = value;
                RaisePropertyChanged(() => TargetPronText);
            }
        }
        public string MisPronText
        {
            get => _MisPronText;
            set
            {
                _MisPronText = value;
                RaisePropertyChanged(() => MisPronText);
            }
        }


        public int TxtPlayingTime
        {
            get => _TxtPlayingTime;
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged(() => TxtPlayingTime);
            }
        }
        public int TxtTotalTime
        {
            get => _TxtTotalTime;
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged(() => TxtTotalTime);
            }
        }

        public string SyncTitleIndexStyle
        {
            get => _SyncTitleIndexStyle;
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged(() => SyncTitleIndexStyle);
            }
        }
        public string SyncQsYbContent
        {
            get => _SyncQsYbContent;
            set
            {
                _SyncQsYbContent = value;
                RaisePropertyChanged(() => SyncQsYbContent);
            }
        }
        public string SyncQsZhContent
        {
            get => _SyncQsZhContent;
            set
            {
                if (_SyncQsZhContent == value) return;
                _SyncQsZhContent = value;
                RaisePropertyChanged(() => SyncQsZhContent);
            }
        }
        public string SyncQsExEContent
        {
            get => _SyncQsExEContent;
            set
            {
                if (_SyncQsExEContent == value) return;
                _SyncQsExEContent = value;
                RaisePropertyChanged(() => SyncQsExEContent);
            }
        }
        public string SyncQsExZContent
        {
            get => _SyncQsExZContent;
            set
            {
                if (_SyncQsExZContent == value) return;
                _SyncQsExZContent = value;
                RaisePropertyChanged(() => SyncQsExZContent);
            }
        }
        public object Paly3BgImg
        {
            get => _paly3BgImg;
            set
            {
                _paly3BgImg = value;
                RaisePropertyChanged(() => Paly3BgImg);
            }
        }
        public bool Paly3BgLock
        {
            get => _Paly3BgLock;
            set
            {
                _Paly3BgLock = value;
                RaisePropertyChanged(() => Paly3BgLock);
            }
        }

        public object ChineseBgImg
        {
            get => _ChineseBgImg;
            set
            {
                _ChineseBgImg = value;
                RaisePropertyChanged(() => ChineseBgImg);
            }
        }

        /// <summary>
        /// Toggling translations writes the choice to GlobalUser.ShowChineseTip and rebuilds all
        /// text hubs, because the translation characters are added as extra Preds when the text is
        /// built. The rebuild happens before the change notification, so bound views see the new
        /// PredsHubs first.
        /// </summary>
        public bool ChineseBgLock
        {
            get => _ChineseBgLock;
            set
            {
                if (_ChineseBgLock == value) return;
                _ChineseBgLock = value;
                GlobalUser.ShowChineseTip = value;
                RefreshQuestionContent();
                RaisePropertyChanged(() => ChineseBgLock);
            }
        }
        public Visibility History
        {
            get => _History;
            set
            {
                _History = value;
                RaisePropertyChanged(() => History);
            }
        }

        public string BestScore
        {
            get => _BestScore;
            set
            {
                _BestScore = value;
                RaisePropertyChanged(() => BestScore);
            }
        }
        public string BestAudioUrl
        {
            get => _BestAudioUrl;
            set
            {
                _BestAudioUrl = value;
                RaisePropertyChanged(() => BestAudioUrl);
            }
        }
        public string LastScore
        {
            get => _LastScore;
            set
            {
                _LastScore = value;
                RaisePropertyChanged(() => LastScore);
            }
        }
        public string LastAudioUrl
        {
            get => _LastAudioUrl;
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged(() => LastAudioUrl);
            }
        }

        public double FlickerOpacity
        {
            get => _FlickerOpacity;
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged(() => FlickerOpacity);
            }
        }

        public Visibility FlickerVisibility
        {
            get => _FlickerVisibility;
            set
            {
                _FlickerVisibility = value;
                RaisePropertyChanged(() => FlickerVisibility);
            }
        }

        public Visibility ChineseVisibility
        {
            get => _ChineseVisibility;
            set
            {
                if (_ChineseVisibility == value) return;
                _ChineseVisibility = value;
                RaisePropertyChanged(() => ChineseVisibility);
            }
        }

        public Visibility LastScoreVisibility
        {
            get => _LastScoreVisibility;
            set
            {
                _LastScoreVisibility = value;
                RaisePropertyChanged(() => LastScoreVisibility);
            }
        }

        /// <summary>
        /// Backed by the global flag, not a field. Only a change to true starts the auto-continue
        /// flow, and setting the current value again does nothing.
        /// </summary>
        public override bool AutoGoOn
        {
            get => GlobalUser.AutoGoOn;
            set
            {
                if (GlobalUser.AutoGoOn == value) return;
                GlobalUser.AutoGoOn = value;
                RaisePropertyChanged(() => AutoGoOn);
                if (value)
                {
                    StartAutoGoOn();
                }
            }
        }

        public List<PredsHub> PredsHubs
        {
            get => _PredsHubs;
            set
            {
                _PredsHubs = value;
                RaisePropertyChanged(() => PredsHubs);
            }
        }

        /// <summary>
        /// Flattened (word, colour, score) triples from a stored score result, in spoken order.
        /// GetWordColor consumes them from the front as text segments match.
        /// </summary>
        private Queue<Tuple<string, string, string>> m_wordColoePairs = new Queue<Tuple<string, string, string>>();

        private System.Windows.Media.ImageSource _FluencyStarImage;
        public System.Windows.Media.ImageSource FluencyStarImage
        {
            get { return _FluencyStarImage; }
            set
            {
                _FluencyStarImage = value;
                RaisePropertyChanged(() => FluencyStarImage);
            }
        }
        private System.Windows.Media.ImageSource _AccuracyStarImage;
        public System.Windows.Media.ImageSource AccuracyStarImage
        {
            get { return _AccuracyStarImage; }
            set
            {
                _AccuracyStarImage = value;
                RaisePropertyChanged(() => AccuracyStarImage);
            }
        }
        private System.Windows.Media.ImageSource _IntegrityStarImage;
        public System.Windows.Media.ImageSource IntegrityStarImage
        {
            get { return _IntegrityStarImage; }
            set
            {
                _IntegrityStarImage = value;
                RaisePropertyChanged(() => IntegrityStarImage);
            }
        }
        private string _SpeakSpeed;
        public string SpeakSpeed
        {
            get { return _SpeakSpeed; }
            set
            {
                _SpeakSpeed = value;
                RaisePropertyChanged(() => SpeakSpeed);
            }
        }

        private Visibility _LastButtonVisible;
        public Visibility LastButtonVisible
        {
            get => _LastButtonVisible;
            set
            {
                _LastButtonVisible = value;
                RaisePropertyChanged(() => LastButtonVisible);
            }
        }

        private Visibility _NextButtonVisible;

        public Visibility NextButtonVisible
        {
            get => _NextButtonVisible;
            set
            {
                _NextButtonVisible = value;
                RaisePropertyChanged(() => NextButtonVisible);
            }
        }

        //显示隐藏网页名称显示提醒
        private Visibility _NoReadNameTipsVisible = Visibility.Collapsed;
        public Visibility NoReadNameTipsVisible
        {
            get => _NoReadNameTipsVisible;
            set
            {
                if (_NoReadNameTipsVisible == value) return;
                _NoReadNameTipsVisible = value;
                RaisePropertyChanged(() => NoReadNameTipsVisible);
            }
        }

        /// <summary>
        /// Leaves the page only when CurIndex isn't 0. Dispose runs before the navigation message,
        /// so this page's handlers are gone before the next page is built.
        /// </summary>
        public RelayCommand<string> LastOneCommand =>
            _LastOneCommand ??
            (_LastOneCommand =
                new RelayCommand<string>(s =>
                {
                    if (CurIndex == 0) return;
                    AutoGoOn = false;
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), "ExamNaviagteControlMessage");
                }));
        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> NextOneCommand =>
            _NextOneCommand ??
            (_NextOneCommand =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    PlayNextOne();
                }));
        private RelayCommand<string> _NextOneCommand;

        /// <summary>
        /// Dispose runs first, then the navigate message is sent with AutoNext set.
        /// </summary>
        private void PlayNextOne()
        {
            Dispose();
            ExamQuestionNavigate navigate = new ExamQuestionNavigate(0, 0, 0, false);
            navigate.AutoNext = true;
            Messenger.Default.Send(navigate, "ExamNaviagteControlMessage");
        }

        /// <summary>
        /// Opens the answer list through a separate message token and does not dispose this page.
        /// </summary>
        public RelayCommand<string> OpenList =>
            _OpenList ??
            (_OpenList = new RelayCommand<string>(s =>
            {
                AutoGoOn = false;
                Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), "AnswerNavigateControlMessage");
            }));
        private RelayCommand<string> _OpenList;

        public RelayCommand<string> Play3Command =>
            _Play3Command ??
            (_Play3Command =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    Play3Audio();
                }));
        private RelayCommand<string> _Play3Command;

        /// <summary>
        /// Toggles the translation flag and the translation visibility together; the flag's setter
        /// rebuilds the text.
        /// </summary>
        public RelayCommand<string> ChineseCommand =>
            _ChineseCommand ??
            (_ChineseCommand =
                new RelayCommand<string>(s =>
                {
                    if (ChineseBgLock)
                    {
                        ChineseBgLock = false;
                        ChineseVisibility = Visibility.Hidden;
                    }
                    else
                    {
                        ChineseBgLock = true;
                        ChineseVisibility = Visibility.Visible;
                    }
                }));
        private RelayCommand<string> _ChineseCommand;

        /// <summary>
        /// One click does only one thing: it stops a running recorder, then stops a running player
        /// or network playback; if neither of those was playing, it starts the previous attempt's
        /// audio. A click that stops a recording can therefore also start the last audio when
        /// nothing else was playing.
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand =>
            _PlayLastAudioCommand ??
            (_PlayLastAudioCommand =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    //判断录音  录音文件正在播放 停止播放
                    if (GlobalUser.Recorder is { RecordingState: VoiceRecorder.Audio.RecordingState.Recording })
                    {
                        GlobalUser.Recorder?.Stop();
                        GlobalUser.Recorder = null;
                        PlayTime = TxtPlayingTime = 0;
                        _dTimer?.Stop();
                        RecordingEnable = false;
                        RecordPanle = Visibility.Visible;
                        StopRecordPanle = Visibility.Collapsed;
                    }

                    // A running local player is stopped, and any three-times repeat is cancelled
                    // along with it.
                    if (GlobalUser.WavePlayer is { PlaybackState: NAudio.Wave.PlaybackState.Playing })
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        PlayingIconEnable = false;
                        StopPlay3Audio();
                    }

                    //播放标准发音
                    else if (!PlayNetAudio.Instance.Stoped)//标准发音播放时点击录音和最佳发音 先停止播放为最佳录音
                    {
                        // Network playback is stopped instead of starting a new clip, so a second
                        // click is needed to play the recording.
                        PlayNetAudio.Instance.StopPlayback();
                    }
                    else
                    {
                        PlayLastBugle = Visibility.Collapsed;
                        PlayingLastBugle = Visibility.Visible;

                        PlayBestOrLastAudio(LastAudioUrl,
                            ConstKey.StringKey_AudioLocalPaht_PlayLatestAudio);
                        // The stars are rebuilt from the stored attempt each time its audio plays.
                        GenerateScoreStar(HistoryItem);
                    }
                }));
        private RelayCommand<string> _PlayLastAudioCommand;

        /// <summary>
        /// Works like PlayLastAudioCommand but plays BestAudioUrl. One difference: the
        /// network-playback check here runs even after a local player was stopped, so that one
        /// click can stop one clip and start this one.
        /// </summary>
        public RelayCommand<string> PlayBestAudioCommand =>
            _PlayBestAudioCommand ??
            (_PlayBestAudioCommand =
                new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    //判断录音  录音文件正在播放 停止播放
                    if (GlobalUser.Recorder is { RecordingState: VoiceRecorder.Audio.RecordingState.Recording })
                    {
                        GlobalUser.Recorder?.Stop();
                        GlobalUser.Recorder = null;
                        PlayTime = TxtPlayingTime = 0;
                        _dTimer?.Stop();
                        RecordingEnable = false;
                        RecordPanle = Visibility.Visible;
                        StopRecordPanle = Visibility.Collapsed;
                    }

                    if (GlobalUser.WavePlayer is { PlaybackState: NAudio.Wave.PlaybackState.Playing })
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        PlayingIconEnable = false;
                        StopPlay3Audio();
                    }

                    if (!PlayNetAudio.Instance.Stoped) PlayNetAudio.Instance.StopPlayback();
                    else
                    {
                        PlayBestBugle = Visibility.Collapsed;
                        PlayingBestBugle = Visibility.Visible;

                        PlayBestOrLastAudio(BestAudioUrl,
                            ConstKey.StringKey_AudioLocalPaht_PlayBestAudio);
                        GenerateScoreStar(HistoryItem);
                    }
                }));
        private RelayCommand<string> _PlayBestAudioCommand;


        public RelayCommand<string> Play3MouseEnterCommon =>
            _Play3MouseEnterCommon ??
            (_Play3MouseEnterCommon = new RelayCommand<string>(s =>
            {
                Play3MouseEnter();
            }));
        private RelayCommand<string> _Play3MouseEnterCommon;
        public RelayCommand<string> Play3MouseLeaveCommon =>
            _Play3MouseLeaveCommon ??
            (_Play3MouseLeaveCommon = new RelayCommand<string>(s =>
            {
                Play3MouseLeave();
            }));
        private RelayCommand<string> _Play3MouseLeaveCommon;


        public RelayCommand<string> ChineseMouseEnterCommon =>
            _ChineseMouseEnterCommon ??
            (_ChineseMouseEnterCommon = new RelayCommand<string>(s =>
            {
                ChineseMouseEnter();
            }));
        private RelayCommand<string> _ChineseMouseEnterCommon;
        public RelayCommand<string> ChineseMouseLeaveCommon =>
            _ChineseMouseLeaveCommon ??
            (_ChineseMouseLeaveCommon = new RelayCommand<string>(s =>
            {
                ChineseMouseLeave();
            }));
        private RelayCommand<string> _ChineseMouseLeaveCommon;

        /// <summary>
        /// Opens the translation popup for a clicked segment. For example, "apple&amp;87.6" gives
        /// word "apple" and score "88". An unparsable score becomes 0, shown as "0". A segment
        /// whose text contains '&amp;' splits into more parts; only the first two are read.
        /// </summary>
        public RelayCommand<string> OnWordClick =>
            _OnWordClick ?? (_OnWordClick = new RelayCommand<string>(wordDetail =>
            {
                if (string.IsNullOrEmpty(wordDetail)) return;
                var detail = wordDetail.Split(r_spliteSymbol);
                // Segments without a score have no '&' in WordDetail, so they are ignored here.
                if (detail.Count() < 2) return;                
                string word = ConvertHelper.TrimEndPunctuation(detail[0]);
                double overall;
                double.TryParse(detail[1], out overall);
                string score = overall.ToString("0");

                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z]");
                // Only words that begin with a Latin letter open the popup, so punctuation
                // segments and Chinese text are skipped.
                if (!r.IsMatch(word)) return;
                Messenger.Default.Send(new View.TransLatePopup.TransLateHub(word, score), ConstKey.StringKey_OpenPopupWindowMessage);
            }));
        private RelayCommand<string> _OnWordClick;
        /// <summary>
        /// Shows the help dialog and disables the page until HelpDialogConfirmAction re-enables it.
        /// </summary>
        public RelayCommand<string> OpenHelpDialogCommand =>
           _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(s =>
            {
                DialogVm = HelpDialog;
                IsPageEnabled = false;
                DialogVm.DialogVisible = Visibility.Visible;
            }));
        private RelayCommand<string> _OpenHelpDialogCommand;

        /// <summary>
        /// Sets up timing, text and audio for the paragraph, then schedules the first playback.
        /// </summary>
        private void BindQsItemInfo()
        {
            PlayTime = TxtPlayingTime = 0;
            // group_duration gives the recording length. Missing or unparsable values count as 0,
            // and anything below 50 is raised to 50.
            if (!double.TryParse(InfoParagraphModel.group_duration, out double answerLen)) answerLen = 0;
            if (answerLen < 50) answerLen = 50;
            // Converted to 100 ms ticks. For example, a duration of "12" is raised to 50 and gives
            // 500 ticks (50 s); "80" gives 800 ticks (80 s).
            TotalTime = TxtTotalTime = (int)(answerLen * 10);
            _Recording = RecordState.UnRecord;
            RefreshQuestionContent();
            m_questionContentAudio = InfoParagraphModel.source_content;
            AutoPlayAudio();
        }

        /// <summary>
        /// The wait runs on a worker thread so the UI isn't blocked. Playback is then marshalled
        /// back to the view's dispatcher, which must still be set when the wait ends.
        /// </summary>
        private void AutoPlayAudio()
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(this.WaitForFirstPlayAudio);

                this.TaskReadTheTextView.Dispatcher.Invoke(() => PlayAudio());
            });
        }

        /// <summary>
        /// With an earlier attempt, the text is coloured from its scores; without one, it is built
        /// plain.
        /// </summary>
        private void RefreshQuestionContent()
        {
            if (HistoryItem != null)
                BindHistory();
            else
                GenerateTextHub(false);

        }
        /// <summary>
        /// Builds one PredsHub per consecutive run of paper items that share a keyword. Only items
        /// listed in this paragraph are used, in info_sort order. Each item's answer text is split
        /// into segments at punctuation, and the segments become Preds, optionally coloured from
        /// the stored score queue and followed by the translation characters.
        /// </summary>
        private void GenerateTextHub(bool bindColor)
        {
            string defaultTextForegroud = "#7D251E";
            if (bindColor)
                GetWordColorPairs(HistoryItem);
            var temInfos = GlobalUser.SelectPaperInfo.paper_detail[0].info
                .Where(i => InfoParagraphModel.item.Exists(p => p.info_id == i.info_id)).OrderBy(i => i.info_sort).ToList();

            List<PredsHub> temPredsHubs = new List<PredsHub>();
            for (int i = 0; i < temInfos.Count; i++)
            {
                List<Preds> temPreds = new List<Preds>();
                // The punctuation is in a capture group, so Regex.Split keeps each delimiter as
                // its own segment. For example, "Hi, Tom." gives "Hi", ",", " Tom", "." and "".
                var preds = System.Text.RegularExpressions.Regex.Split((temInfos[i].items[0].answers[0].answer_content), @"(?<Trim>[,.!?;，。！？；])", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                for (int j = 0; j < preds.Count(); j++)
                {
                    string temWordDetail = string.Empty;
                    Preds temP = new Preds
                    {
                        Text = preds[j],
                        FontWeight = "Normal",
                        TextForeGround = bindColor ? GetWordColor(preds[j], defaultTextForegroud, out temWordDetail) : defaultTextForegroud
                    };
                    // Only segments that matched a scored word get WordDetail, so only they
                    // respond to OnWordClick.
                    if (!string.IsNullOrEmpty(temWordDetail))
                    {
                        temP.WordDetail = preds[j] + r_spliteSymbol + temWordDetail;
                    }
                    temPreds.Add(temP);
                }
                // Each translation character becomes its own unscored Preds. The first gets an
                // opening full-width bracket and the last a closing one. IsvalidText false keeps
                // them out of recolouring.
                if (ChineseBgLock)
                {
                    Thickness temThickness = new Thickness(1, 0, 1, 2);
                    for (int j = 0; j < temInfos[i].items[0].zh_translation.Length; j++)
                    {
                        string temZhTranslation = temInfos[i].items[0].zh_translation[j].ToString();
                        if (j == 0) temZhTranslation = "（" + temZhTranslation;
                        else if (j == temInfos[i].items[0].zh_translation.Length - 1) temZhTranslation = temZhTranslation + "）";
                        temPreds.Add(new Preds { Text = temZhTranslation, FontWeight = "Normal", TextForeGround = "#666C86", TextMargin = temThickness, TextFontSize = 20, IsvalidText = false });
                    }
                }
                //合并item_keyword Page2专用
                if (temPredsHubs.Count > 0 && temPredsHubs[temPredsHubs.Count - 1]?.KeyWord == temInfos[i].items[0].item_keyword)
                {
                    // An item whose keyword equals the previous hub's keyword is appended to that
                    // hub. Two items in a row with no keyword also compare equal, so they merge as
                    // well.
                    temPredsHubs[temPredsHubs.Count - 1].PredList.AddRange(temPreds);
                }
                else
                {
                    // Any item with a keyword turns on m_showName, which ShowNoReadNameTips checks
                    // later.
                    var hasKeyWord = !string.IsNullOrEmpty(temInfos[i].items[0].item_keyword);
                    if(hasKeyWord) m_showName = true;//是否显示名称

                    temPredsHubs.Add(new PredsHub
                    {
                        PredList = temPreds,
                        KeyWord = temInfos[i].items[0].item_keyword,
                        KeyWordVisible = hasKeyWord ? Visibility.Visible : Visibility.Collapsed
                    });
                }
            }
            PredsHubs = temPredsHubs;
        }

       
        /// <summary>
        /// Only segments marked valid are recoloured, so the grey translation characters keep their
        /// colour.
        /// </summary>
        private void ResetPredsHubColor(string defaultColor)
        {
            if (PredsHubs == null) return;
            for (int i = 0; i < PredsHubs.Count(); i++)
            {
                for (int j = 0; j < PredsHubs[i].PredList.Count; j++)
                {
                    if (!PredsHubs[i].PredList[j].IsvalidText) continue;
                    PredsHubs[i].PredList[j].TextForeGround = defaultColor;
                }
            }
        }

        /// <summary>
        /// A segment takes the colour of the queue's front word only if both are equal after
        /// punctuation is removed, case is ignored and spaces are trimmed. A match removes that
        /// word from the queue. For example, with a queue of ("Hello",c1,"90") and
        /// ("world",c2,"70"), the segments "Hello", ",", " World" get c1, the default colour, and
        /// c2.
        /// </summary>
        private string GetWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            if (string.IsNullOrEmpty(word)) return defaultColor;
            // An empty queue leaves every remaining segment in the default colour.
            if (!(m_wordColoePairs.Count > 0)) return defaultColor;
            // Only the front word is compared. A segment that doesn't match leaves the queue
            // unchanged, so matching depends on the segments following the scored words in order.
            var temPeek = m_wordColoePairs.Peek();
            word = System.Text.RegularExpressions.Regex.Replace(word, @"(?<Trim>[,.!?;:'，。！？；：‘’])", string.Empty,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var pairRealWord = System.Text.RegularExpressions.Regex.Replace(temPeek.Item1,
                @"(?<Trim>[,.!?;:'，。！？；：‘’])", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (pairRealWord.ToLower().Trim() == word.ToLower().Trim())
            {
                m_wordColoePairs.Dequeue();
                score = temPeek.Item3;
                return temPeek.Item2;
            }

            // A non-matching segment, such as a punctuation mark that is empty after stripping,
            // returns the default colour and an empty score.
            return defaultColor;
        }

        /// <summary>
        /// 生成每个单词着色对应的规则对
        /// </summary>
        private void GetWordColorPairs(Exam_Attend_Result_Item syncScoreDetailItem)
        {
            // The queue is cleared even when parsing then finds no sentences, so old colours never
            // carry over.
            if (syncScoreDetailItem == null) return;
            if (m_wordColoePairs == null) m_wordColoePairs = new Queue<Tuple<string, string, string>>();
            m_wordColoePairs.Clear();
            //获取评分结果中sentences
            string sentencesStrJson = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result).result.sentences.ToJson();
            List<SentencesItem> sentencesItem = JsonHelper.FromJson<List<SentencesItem>>(sentencesStrJson);

            if (sentencesItem == null) return;
            for (int j = 0; j < sentencesItem.Count(); j++)
            {
                for (int ns = 0; ns < sentencesItem[j].details.Count(); ns++)
                {
                    // Words from all sentences go into one queue, keeping their order, each with
                    // its colour and its score as text.
                    m_wordColoePairs.Enqueue(new Tuple<string, string, string>(sentencesItem[j].details[ns].word, sentencesItem[j].details[ns].overall.ConvertNumberToColor(), sentencesItem[j].details[ns].overall.ToString()));
                }
            }
        }

        /// <summary>
        /// 绑定用户评分数据
        /// </summary>
        /// <param name="msg"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage msg)
        {
            // Any failure while reading the score, for example a missing ScoreResult, is logged
            // and leaves the page as it is.
            try
            {
                if (msg == null) return;
                _dTimer?.Stop();//首次答题完成后第二次点击开始录音  时间清零
                TxtPlayingTime = PlayTime = 0;
                FlickerVisibility = Visibility.Visible;
                // The grade sound follows the score bands in PlayScoreAudio.
                PlayScoreAudio(msg.ScoreResult.result.overall);
                LastScoreVisibility = Visibility.Visible;
                // Shows the raw overall value. BindHistory later replaces it with the rounded
                // value stored in the attempt.
                LastScore = msg.ScoreResult.result.overall.ToString();
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("客观题评分回调异常", ex);
            }
        }

        /// <summary>
        /// Shows the stored attempt: score, stars, coloured text and the idle playback icons.
        /// </summary>
        private void BindHistory()
        {
            if (HistoryItem == null) return;
            History = Visibility.Visible;
            //得分
            LastScore =
                $"{Convert.ToInt32(HistoryItem.exam_score * 100)}";
            // The stored user_answer is used as the audio address for PlayLastAudioCommand.
            LastAudioUrl = HistoryItem.user_answer;
            GenerateScoreStar(HistoryItem);
            // Builds the text with colours, which refills the score queue from HistoryItem first.
            GenerateTextHub(true);
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;

            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;

        }

        /// <summary>
        /// Each star image comes from one score field, and speed is shown as text. A result that is
        /// missing or doesn't parse leaves the previous stars.
        /// </summary>
        private void GenerateScoreStar(Exam_Attend_Result_Item syncScoreDetailItem)
        {
            if (syncScoreDetailItem == null) return;
            var scoreRoot = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result);
            if (scoreRoot == null || scoreRoot.result == null) return;
            FluencyStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.fluency);
            AccuracyStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.pronunciation);
            IntegrityStarImage = QuestionPageHelper.GetStarByScore(scoreRoot.result.integrity);
            SpeakSpeed = $"语速：{scoreRoot.result.speed}";
        }

        private void DTimerOnTick(object sender, EventArgs e)
        {
            // Once answering has ended globally, the timer stops and is released for good, so
            // later calls that use _dTimer allow for it being null.
            if (!GlobalUser.DoAnswer)
            { _dTimer?.Stop(); _dTimer = null; return; }
            // At full length, for example after 500 ticks for a 50-second paragraph, the base
            // CleanUp runs, and this tick doesn't count further.
            if (PlayTime >= TotalTime)
            {
                CleanUp();
                return;
            }
            PlayTime++;
            TxtPlayingTime = PlayTime;
        }

        /// <summary>
        /// Works as a toggle. A running recording is stopped first. A running player is then
        /// stopped, which also cancels repeat mode; otherwise the passage starts and PalyNumber
        /// counts the start. Space during a recording therefore stops it and starts the passage.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder is { RecordingState: VoiceRecorder.Audio.RecordingState.Recording })
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            if (GlobalUser.WavePlayer is { PlaybackState: NAudio.Wave.PlaybackState.Playing })
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                PlayingIconEnable = false;
                StopPlay3Audio();
            }
            else if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
                PlayingIconEnable = true;
            }
        }
        /// <summary>
        /// Works like PlayAudio, except when a player is running: on question index 0 it only stops
        /// the player, while on later questions it stops the player and starts the passage right
        /// away.
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
        {
            //判断录音    录音文件正在播放 停止2播放
            if (GlobalUser.Recorder is { RecordingState: VoiceRecorder.Audio.RecordingState.Recording })
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer is { PlaybackState: NAudio.Wave.PlaybackState.Playing })
            {
                if (QsIndex == 0)
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    PlayingIconEnable = false;
                    StopPlay3Audio();
                    return;
                }
                else
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    PlayingIconEnable = false;
                    StopPlay3Audio();
                }
            }
            if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
                PlayingIconEnable = true;
            }
        }

        /// <summary>
        /// Repeats the passage three times. The count is reset and the first playback started here,
        /// then a 100 ms timer starts the next playback each time PlayingIconEnable is false again.
        /// </summary>
        private void Play3Audio()
        {
            // Stops any repeat that is already running, so two timers never drive playback
            // together.
            _Play3Timer?.Stop();
            PalyNumber = 0;
            Paly3BgLock = true;
            PlayAudio();
            _Play3Timer = new DispatcherTimer();
            _Play3Timer.Interval = TimeSpan.FromMilliseconds(100);
            _Play3Timer.Tick += _Play3Timer_Tick;
            _Play3Timer.Start();
        }

        /// <summary>
        /// Trace: the first start sets the count to 1. After each playback ends, a tick starts the
        /// next one, giving 2 and then 3. When the third ends, the count is 3 and nothing is
        /// playing, so the repeat stops.
        /// </summary>
        private void _Play3Timer_Tick(object sender, EventArgs e)
        {
            if (PalyNumber == 3 && !PlayingIconEnable)
            {
                StopPlay3Audio();
                return;
            }
            // While audio is still playing, the tick waits.
            if (PlayingIconEnable) return;
            PlayAudio();
        }
        /// <summary>
        /// Also called when the user stops playback, so the play-3 button returns to its normal
        /// image and accepts hover changes again.
        /// </summary>
        private void StopPlay3Audio()
        {
            _Play3Timer?.Stop();
            _Play3Timer = null;
            Paly3BgLock = false;
            Paly3BgImg = "ListenAndRepeat/icon_play3.png";
        }

        /// <summary>
        /// Hover images change only while the feature is off, so the active image stays in place
        /// during use.
        /// </summary>
        private void Play3MouseEnter()
        {
            if (!Paly3BgLock) Paly3BgImg = "ListenAndRepeat/icon_play3_mouse.png";
        }
        private void Play3MouseLeave()
        {
            if (!Paly3BgLock) Paly3BgImg = "ListenAndRepeat/icon_play3.png";
        }
        private void ChineseMouseEnter()
        {
            if (!ChineseBgLock) ChineseBgImg = "ListenAndRepeat/Chinese.png";
        }
        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock) ChineseBgImg = "ListenAndRepeat/unChinese.png";
        }

        /// <summary>
        /// Picks a grade sound by band. For example, 59.9 gives below-60, 60 and 79 give below-80,
        /// 85 gives below-90, and 90 and up give the top band.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string soundFileName = String.Empty;
            if (Score < 60.00)
            {
                soundFileName = ConstKey.StringKey_AudioLocalPaht_ScoreBelow60;
            }
            else if (Score < 80.00)
            {
                soundFileName = ConstKey.StringKey_AudioLocalPaht_ScoreBelow80;
            }
            else if (Score < 90.00)
            {
                soundFileName = ConstKey.StringKey_AudioLocalPaht_ScoreBelow90;
            }
            else
            {
                soundFileName = ConstKey.StringKey_AudioLocalPaht_ScoreBeyond90;
            }
            // The sound is loaded from Resources/Sounds under the application base directory.
            PlaySysAudio(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Sounds", soundFileName));
        }

        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }


        /// <summary>
        /// On the last question with no earlier attempt, the task is finished on a worker thread.
        /// The score box is then updated on the UI thread, and the stored result is refreshed after
        /// that.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            if (IsLatestItem && HistoryItem == null)
            {
                Task.Factory.StartNew(() =>
                {
                    this.FinishedTask();
                });
            }
            TaskReadTheTextView.Dispatcher.Invoke(() => BindUserScoreBox(msg));
            RefreshHistory(msg);

        }

        /// <summary>
        /// Stores the new result with the local attempt results. A first attempt is then looked up
        /// by question id and group id; an existing attempt is updated in place. For example, an
        /// overall of 87 is stored as 0.87, and BindHistory shows it as 87.
        /// </summary>
        private void RefreshHistory(SyncScoreCallbckMessage msg)
        {
            var questionID = GlobalUser.SelectPaperInfo.paper_detail[0].qs_id;
            SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(msg, InfoParagraphModel.group_id, questionID, 100);
            // If the lookup finds nothing, HistoryItem stays null and BindHistory returns without
            // changing anything.
            if (HistoryItem == null)
                HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault(e =>
                    e.qs_id == questionID && e.item_id == InfoParagraphModel.group_id);
            else
            {
                HistoryItem.exam_score = msg.ScoreResult.result.overall / 100;
                HistoryItem.user_answer = msg.ScoreResult.audioUrl;
                HistoryItem.score_result = JsonHelper.ToJson(msg.ScoreResult);
            }
            TaskReadTheTextView.Dispatcher.Invoke(() => BindHistory());

        }

        /// <summary>
        /// Builds the score request for this paragraph and sends it to the scoring page together
        /// with the recording file name.
        /// </summary>
        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;
            // The submission carries an empty answer and a zero score; the real score comes back
            // by callback.
            //保存答题结果到服务器
            ST.Models.Api.SubmitRecordModel bModel = new ST.Models.Api.SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                //答题记录id
                item_id = InfoParagraphModel.group_id,
                //题目分组id
                item_score = 100,
                exam_score = 0,
                //答题得分
                user_answer = "",
                //用户跟读  文件名，文件名不完整的话要服务器这边能够根据设置找到文件
                item_answer = InfoParagraphModel.answer_content.ToDBC().Zh2En(),
                //题目答案  文本内容，字典形式的，如{"笔记本": "笔记本电脑", "机": ""}
                item_answer_type = 2,
                //答案文本分割类型（0: 空格，1: 中文字符，2: 字典）
                precision = 1,
                //评分精度（0: 词，1: 句子）
                qs_id = InfoParagraphModel.qs_id,
                //题目ID 类似200001这样的纯数字
                qs_type = InfoParagraphModel.qs_type.ToString(),
                //题目类型
                item_no = 1,
                //题组每题的序列号
                score_type = 1 //0正常评分 1简化评分
            };
            // The score callback and realtime feedback are routed back to this instance through
            // tagUrl and the realtime token.
            ExamScoreNavigateMessage temMsg = new ExamScoreNavigateMessage(tagUrl, bModel, _waveFileName, Framework.Engine.EngineQsType.Realtime, "NativeAppAPI-PelicanLDF/PelicanNewRealtime/StartAsync", null);
            temMsg.Conversion = 100;
            temMsg.OnRealTime = true;
            temMsg.OnRealTimeFeedBack = 1;
            temMsg.Agegroup = 2;
            temMsg.RealtimeFeedbackMessageToken = m_realtimeFeedbackMessageToken;
            Messenger.Default.Send(temMsg, ConstKey.StringKey_ScorePageNavigateMessage);
        }

        /// <summary>
        /// Any failure while reading the feedback or recolouring is logged, and that message is
        /// dropped.
        /// </summary>
        private void OnReceiveRealtimeFeedbackResult(RealtimeFeedbackResult message)
        {
            try
            {
                if (message == null) return;
                GenerateRealTimeFeedbackTextHub(message);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("实时反馈解析数据异常", ex);
            }
        }
        /// <summary>
        /// Each feedback message recolours every valid segment from a freshly built queue.
        /// WordDetail is always rewritten; a segment with no match becomes "text&amp;", which
        /// OnWordClick shows with a score of "0".
        /// </summary>
        private void GenerateRealTimeFeedbackTextHub(RealtimeFeedbackResult message)
        {
            GenerateRealtimeFeedbackWordColorPairs(message);
            for (int i = 0; i < PredsHubs.Count(); i++)
            {
                var realTimePreds = PredsHubs[i].PredList;
                for (int j = 0; j < realTimePreds.Count; j++)
                {
                    string temWordOverAll = string.Empty;
                    if (!realTimePreds[j].IsvalidText) continue;
                    realTimePreds[j].TextForeGround =
                        GetRealtimeWordColor(realTimePreds[j].Text, "#7D251E", out temWordOverAll);
                    realTimePreds[j].WordDetail = realTimePreds[j].Text + r_spliteSymbol + temWordOverAll;
                }
            }
        }

        private Queue<Tuple<string, string, string>> m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();
        /// <summary>
        /// The queue is rebuilt from the whole result every time, not added to, so each message
        /// fully replaces the previous colouring.
        /// </summary>
        private void GenerateRealtimeFeedbackWordColorPairs(RealtimeFeedbackResult message)
        {
            if (message == null) return;
            if (m_realtimeWordColoePairs == null) m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();
            m_realtimeWordColoePairs.Clear();
            for (int i = 0; i < message.result.sentences.Length; i++)
            {
                var details = message.result.sentences[i].details;
                for (int ns = 0; ns < details.Count(); ns++)
                {
                    // Skipped words get the default colour but still keep their overall value as
                    // the score text.
                    var temWordOverAll = details[ns].skipped == 0 ? details[ns].overall.ConvertNumberToColor2() : "#7D251E";//实时反馈不返回0 单词加载完成可以取词
                    m_realtimeWordColoePairs.Enqueue(new Tuple<string, string, string>(details[ns].word, temWordOverAll, details[ns].overall.ToString()));
                }
            }
        }
        /// <summary>
        /// Same matching as GetWordColor, but on the realtime queue, so live feedback doesn't
        /// consume the stored-result queue.
        /// </summary>
        private string GetRealtimeWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            if (string.IsNullOrEmpty(word)) return defaultColor;
            if (!(m_realtimeWordColoePairs.Count > 0)) return defaultColor;
            var temPeek = m_realtimeWordColoePairs.Peek();
            word = System.Text.RegularExpressions.Regex.Replace(word, @"(?<Trim>[,.!?;:'，。！？；：‘’])", string.Empty,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var pairRealWord = System.Text.RegularExpressions.Regex.Replace(temPeek.Item1,
                @"(?<Trim>[,.!?;:'，。！？；：‘’])", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (pairRealWord.ToLower().Trim() == word.ToLower().Trim())
            {
                m_realtimeWordColoePairs.Dequeue();
                score = temPeek.Item3;
                return temPeek.Item2;
            }

            return defaultColor;
        }

        /// <summary>
        /// Hides the base Dispose and calls it last. Navigation commands and the unload message run
        /// this before another page takes over.
        /// </summary>
        public new void Dispose()
        {
            //当页面销毁是，同时销毁其次定义的消息信令
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ExamNaviagteControlMessage");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "UnLoadNaviagteControlMessage");

            // The temporary wave file and the repeat timer are released before the text structures
            // are torn down.
            DeleteTempWavefile();
            _Play3Timer?.Stop();

            // The view is dropped here, so anything that later calls Invoke on its dispatcher must
            // not run after Dispose.
            TaskReadTheTextView = null;
            // Every Preds entry, then each list and each hub, is set to null and cleared.
            // PredsHubs is set to null last, which notifies bound views.
            if (PredsHubs != null)
            {
                for (int i = 0; i < PredsHubs.Count; i++)
                {
                    if (PredsHubs[i].PredList != null)
                    {
                        for (int j = 0; j < PredsHubs[i].PredList.Count; j++)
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
            PredsHubs = null;

            if(m_realtimeWordColoePairs != null) m_realtimeWordColoePairs.Clear();
            m_realtimeWordColoePairs = null;
            // Runs after this page's own cleanup.
            base.Dispose();
        }
    }
}
