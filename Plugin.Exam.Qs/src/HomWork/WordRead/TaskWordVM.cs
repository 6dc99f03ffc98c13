/*
 * Runs one word-reading question. It fills the view with the word, its phonetics and hints from
 * the first item of a paper entry, plays the prompt audio, records the learner and sends the
 * recording off for scoring. Scoring results come back as a message on a GUID token unique to this
 * instance. OnScoreCallback stores them, then BindUserScoreBox recolours the letters and phonetics
 * by score and either passes the result to an open Mispron popup or starts a phoneme diagnosis.
 * Playback, recording and timer state is shared with the base view model and the global recorder
 * and player, so each play or record action first stops whichever of those is running. A working
 * question needs the full constructor, and Dispose runs before navigating away so that the
 * instance stops receiving messages.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.ViewModel;
using ST.Common;
using ST.Common.Diagnosis;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using GalaSoft.MvvmLight.Command;
using Framework.Engine;
using Framework.Logging;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Properties;
using ST.Models.Score;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Documents;
using Plugin.Exam.Qs.UtilityModels;
using IOPath = System.IO.Path;

namespace Plugin.Exam.Qs.HomWork.WordRead
{
    /// <summary>
    /// Inherits the playback, recording and timer members (PlayTime, TotalTime, _dTimer,
    /// RecordPanle, PlayAudio1, PlayRecorder1 and others) from QsBaseViewModel. The flow here only
    /// toggles and resets them.
    /// </summary>
    public class TaskWordVM : QsBaseViewModel
    {
        /// <summary>
        /// Serves both as the Messenger token for the dispose message and as the suffix of the
        /// one-shot token AutoPlayAudio_TaskWordVM.
        /// </summary>
        public const string ViewName = "TaskWordVM";

        /// <summary>
        /// Only items[0] is read anywhere in this class. The entry must hold at least one item,
        /// with at least one answer, before BindQsItemInfo or UpdateAnswer runs.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        /// Null for a question that has never been answered. OnScoreCallback fills it from
        /// GlobalUser.SelectExamAttendResult after the first score, and BindUserScoreBox writes
        /// each new score and audio URL back into it.
        /// </summary>
        private Exam_Attend_Result_Item HistoryItems;
        /// <summary>
        /// Set by the full constructor and cleared in Dispose.
        /// </summary>
        private TaskWordView WordView;

        #region 属性

        /// <summary>
        /// 计时器
        /// </summary>
        public DispatcherTimer _Play3Timer { get; set; }

        /// <summary>
        /// Computed from CurIndex. This class raises no change event for it.
        /// </summary>
        public Visibility LastButtonVisible
        {
            get { return CurIndex == 0 ? Visibility.Hidden : Visibility.Visible; }
        }

        /// <summary>
        /// Collapsed until a history exists (LoadData) or a recording stops (OnRecorderStopped1).
        /// The Next shortcut key is also ignored while this is not Visible.
        /// </summary>
        private Visibility _NextButtonVisible;

        public Visibility NextButtonVisible
        {
            get { return _NextButtonVisible; }
            set
            {
                _NextButtonVisible = value;
                RaisePropertyChanged("NextButtonVisible");
            }
        }

        /// <summary>
        /// Counted in timer ticks of 100 ms, so 30 means three seconds. DTimerOnTick copies
        /// PlayTime into it on each tick.
        /// </summary>
        private int _TxtPlayingTime;

        public int TxtPlayingTime
        {
            get { return _TxtPlayingTime; }
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged("TxtPlayingTime");
            }
        }

        /// <summary>
        /// Uses the same tick unit as TxtPlayingTime. BindQsItemInfo sets it to item_answer_second
        /// × 10, so a 3-second answer window is 30 ticks.
        /// </summary>
        private int _TxtTotalTime;

        public int TxtTotalTime
        {
            get { return _TxtTotalTime; }
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged("TxtTotalTime");
            }
        }

        /// <summary>
        /// 试题题号及题量样式    -------------- '//  试题题号及题量'
        /// </summary>
        private string _SyncTitleIndexStyle;

        /// <summary>
        /// Holds "index/count" as built in the full constructor, for example 3/10.
        /// </summary>
        public string SyncTitleIndexStyle
        {
            get { return _SyncTitleIndexStyle; }
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged("SyncTitleIndexStyle");
            }
        }

        /// <summary>
        /// 试题图片信息   -------------- '//  试题图片信息'
        /// </summary>
        private object _SyncQsInfoImage;

        /// <summary>
        /// Stays null unless the item names an image file with an accepted extension. In that case
        /// it holds a BitmapImage built from the picture URL.
        /// </summary>
        public object SyncQsInfoImage
        {
            get { return _SyncQsInfoImage; }
            set
            {
                _SyncQsInfoImage = value;
                RaisePropertyChanged("SyncQsInfoImage");
            }
        }

        /// <summary>
        /// 试题内容  -------------- '//  试题内容'
        /// </summary>
        private string _SyncQsContent;

        /// <summary>
        /// The word itself. It is also passed to the Mispron popup and to LoadFourthPage.
        /// </summary>
        public string SyncQsContent
        {
            get { return _SyncQsContent; }
            set
            {
                _SyncQsContent = value;
                RaisePropertyChanged("SyncQsContent");
            }
        }

        /// <summary>
        /// 试题音标   -------------- '//  试题音标'
        /// </summary>
        private string _SyncQsYbContent;

        /// <summary>
        /// Filled from the keyword JSON and wrapped as "/ yb /". It stays unset if that JSON fails
        /// to parse.
        /// </summary>
        public string SyncQsYbContent
        {
            get { return _SyncQsYbContent; }
            set
            {
                _SyncQsYbContent = value;
                RaisePropertyChanged("SyncQsYbContent");
            }
        }

        /// <summary>
        /// 试题中文提示    -------------- '//  试题中文提示'
        /// </summary>
        private string _SyncQsZhContent;

        public string SyncQsZhContent
        {
            get { return _SyncQsZhContent; }
            set
            {
                _SyncQsZhContent = value;
                RaisePropertyChanged("SyncQsZhContent");
            }
        }

        /// <summary>
        /// 试题例句 -------------- '//  试题例句'
        /// </summary>
        private string _SyncQsExEContent;

        public string SyncQsExEContent
        {
            get { return _SyncQsExEContent; }
            set
            {
                _SyncQsExEContent = value;
                RaisePropertyChanged("SyncQsExEContent");
            }
        }

        /// <summary>
        /// 试题例句翻译  -------------- '//  试题例句翻译'
        /// </summary>
        private string _SyncQsExZContent;

        public string SyncQsExZContent
        {
            get { return _SyncQsExZContent; }
            set
            {
                _SyncQsExZContent = value;
                RaisePropertyChanged("SyncQsExZContent");
            }
        }

        /// <summary>
        /// Holds an image path string. The hover handlers swap it only while ChineseBgLock is
        /// false.
        /// </summary>
        private object _ChineseBgImg;
        public object ChineseBgImg
        {
            get
            {
                return _ChineseBgImg;
            }
            set
            {
                _ChineseBgImg = value;
                RaisePropertyChanged("ChineseBgImg");
            }
        }

        private bool _ChineseBgLock = false;

        /// <summary>
        /// Writing this also writes GlobalUser.ShowChineseTip. The choice therefore carries into
        /// the next question, whose constructor reads it back.
        /// </summary>
        public bool ChineseBgLock
        {
            get
            {
                return _ChineseBgLock;
            }
            set
            {
                _ChineseBgLock = value;
                GlobalUser.ShowChineseTip = value;
                RaisePropertyChanged("ChineseBgLock");
            }
        }

        
        /// <summary>
        /// 历史成绩显示
        /// </summary>
        private Visibility _History = Visibility.Hidden;

        /// <summary>
        /// Hidden at construction. It turns Visible once either a live score or a stored history is
        /// bound.
        /// </summary>
        public Visibility History
        {
            get { return _History; }
            set
            {
                _History = value;
                RaisePropertyChanged("History");
            }
        }


        /// <summary>
        /// 最佳成绩
        /// </summary>
        private string _LastScore;

        /// <summary>
        /// Text form of the overall score, taken from the live result or parsed from the stored
        /// score_result JSON.
        /// </summary>
        public string LastScore
        {
            get { return _LastScore; }
            set
            {
                _LastScore = value;
                RaisePropertyChanged("LastScore");
            }
        }

        /// <summary>
        /// 最佳音频地址
        /// </summary>
        private string _LastAudioUrl;

        /// <summary>
        /// Played by PlayLastAudioCommand. It comes from the score result's audioUrl or from the
        /// stored user_answer.
        /// </summary>
        public string LastAudioUrl
        {
            get { return _LastAudioUrl; }
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged("LastAudioUrl");
            }
        }

        /// <summary>
        /// 闪烁样式
        /// </summary>
        private double _FlickerOpacity;

        public double FlickerOpacity
        {
            get { return _FlickerOpacity; }
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged("FlickerOpacity");
            }
        }

        /// <summary>
        /// 评分时闪光  -------------- '//  评分时闪光'
        /// </summary>
        private Visibility _FlickerVisibility = Visibility.Collapsed;

        /// <summary>
        /// Visible from the moment a live score arrives until DealWithAutoGoonAndMispron collapses
        /// it.
        /// </summary>
        public Visibility FlickerVisibility
        {
            get { return _FlickerVisibility; }
            set
            {
                _FlickerVisibility = value;
                RaisePropertyChanged("FlickerVisibility");
            }
        }

        private Visibility _ChineseVisibility = Visibility.Collapsed;

        public Visibility ChineseVisibility
        {
            get { return _ChineseVisibility; }
            set
            {
                _ChineseVisibility = value;
                RaisePropertyChanged("ChineseVisibility");
            }
        }

        private Visibility _LastScoreVisibility;

        public Visibility LastScoreVisibility
        {
            get { return _LastScoreVisibility;}
            set
            {
                _LastScoreVisibility = value;
                RaisePropertyChanged("LastScoreVisibility");
            }
        }

        /// <summary>
        /// Badge shown once a diagnosis is available. It is hidden again by each new recording and
        /// when the popup is opened.
        /// </summary>
        private Visibility _MispronVisible = Visibility.Collapsed;

        public Visibility MispronVisible
        {
            get
            {
                return _MispronVisible;
            }
            set
            {
                _MispronVisible = value;
                RaisePropertyChanged("MispronVisible");
            }
        }

        private string _TargetPronText;

        /// <summary>
        /// Built in OnBeginMispronCallback from the diagnosis target phonetic. MisPronText is built
        /// there from the original phonetic.
        /// </summary>
        public string TargetPronText
        {
            get
            {
                return _TargetPronText;
            }
            set
            {
                _TargetPronText = value;
                RaisePropertyChanged("TargetPronText");
            }
        }

        private string _MisPronText;

        public string MisPronText
        {
            get
            {
                return _MisPronText;
            }
            set
            {
                _MisPronText = value;
                RaisePropertyChanged("MisPronText");
            }
        }

        /// <summary>
        /// MispronIngVisible and MispronedVisible are the two states of the badge. The first
        /// applies after a diagnosis arrives, the second once the popup reports an improved score
        /// above zero.
        /// </summary>
        private Visibility _MispronedVisible;

        public Visibility MispronedVisible
        {
            get
            {
                return _MispronedVisible;
            }
            set
            {
                _MispronedVisible = value;
                RaisePropertyChanged("MispronedVisible");
            }
        }

        private Visibility _MispronIngVisible;

        public Visibility MispronIngVisible
        {
            get
            {
                return _MispronIngVisible;
            }
            set
            {
                _MispronIngVisible = value;
                RaisePropertyChanged("MispronIngVisible");
            }
        }

        /// <summary>
        /// Score reported back by the popup through OnMispronReturnResult. A value of zero or below
        /// is never stored.
        /// </summary>
        private float _ImprovedScores;

        public float ImprovedScores
        {
            get
            {
                return _ImprovedScores;
            }
            set
            {
                _ImprovedScores = value;
                RaisePropertyChanged("ImprovedScores");
            }
        }

        #endregion

        #region 字段

        /// <summary>
        /// Counts each start of the question audio by PlayAudio or PlayFirstAudio.
        /// </summary>
        int PalyNumber = 0;
        /// <summary>
        /// Question audio source taken from source_content. An empty value disables both playing
        /// and recording.
        /// </summary>
        private string _syncQsContentAudio = "";
        /// <summary>
        /// True when the keyword JSON has an empty sp field; a failed parse leaves it false. Only
        /// when it is true do a live score and ShowPlayingResult recolour the word letters.
        /// </summary>
        private bool _IsSpell = false;
        #endregion

        #region ICommand

        /// <summary>
        /// 快捷键输入的命令发布
        /// </summary>
        private RelayCommand<string> _OperationInputCommand = null;
        /// <summary>
        /// 快捷键输入的命令发布
        /// </summary>
        public RelayCommand<string> OperationInputCommand
        {
            // Created lazily once. The string argument is a ShortCutKey value.
            get { return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived)); }
        }

        private RelayCommand<string> _BeginMispronCommand = null;
        public RelayCommand<string> BeginMispronCommand
        {
            get 
            { 
                // Opens the Mispron popup for the latest diagnosis. It returns early after a new
                // recording has started, because Recording clears both diagnosis fields until the
                // next OnBeginMispronCallback.
                return _BeginMispronCommand ?? (_BeginMispronCommand = new RelayCommand<string>((s) =>
                {
                    MispronVisible = Visibility.Hidden;

                    if (m_currentPaperMispron == null || m_currentWordsItems == null)
                    {
                        return;
                    }

                    ResetAudioButtonStatus();

                    // Prefers the local recording. If that file is gone, it falls back to the
                    // audio URL stored on the history item.
                    string filePath = System.IO.File.Exists(_waveFileName) ? _waveFileName : HistoryItems.user_answer;

                    // exam_score is stored as overall / 100, so multiplying by 100 restores the
                    // scale. An overall of 85 is kept as 0.85 and passed here as 85.
                    m_mispronPopupModel = new MispronPopupModel(
                        m_currentPaperMispron,
                        _syncQsContentAudio,
                        SyncQsContent,
                        filePath,
                        m_currentWordsItems, RecordingCommand, (HistoryItems?.exam_score ?? 0) * 100);
                    Messenger.Default.Send(m_mispronPopupModel, NavigatorToken.NavigatorTokenMispron);

                    // Blocks keyboard shortcuts until the popup sends its close message.
                    m_isMispronOpend = true;
                })); 
            }
        }

        /// <summary>
        /// 播放题目音频
        /// </summary>
        private RelayCommand<string> _PlayAudioCommand = null;
        /// <summary>
        /// 播放题目音频
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get 
            {
                return _PlayAudioCommand ?? (_PlayAudioCommand = new RelayCommand<string>((s) => 
                {
                    // Acts as a toggle through PlayAudio: it stops a running player or starts the
                    // question audio.
                    PlayAudio();
                })); 
            }
        }

        /// <summary>
        /// 录音
        /// </summary>
        private RelayCommand<string> _RecordingCommand = null;
        /// <summary>
        /// 录音
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get { return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>((s) => Recording())); }
        }
        /// <summary>
        /// 录音
        /// </summary>
        private void Recording()
        {
            // Hides any shown diagnosis and clears its fields, because they belong to the previous
            // attempt.
            MispronVisible = Visibility.Hidden;

            m_currentPaperMispron = null;
            m_currentWordsItems = null;

            // Acts as a toggle. A second press while recording stops early and sets both counters
            // to the full limit.
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                TxtPlayingTime = PlayTime = TotalTime;
            }
            else
            {
                // Recording is refused when the question has no audio source.
                if (!String.IsNullOrEmpty(_syncQsContentAudio))
                {
                    // Restores TotalTime from the displayed limit before the counters restart at
                    // zero.
                    TotalTime = TxtTotalTime;
                    TxtPlayingTime = PlayTime = 0;
                    // Sends the scoring request tagged with tagUrl before the recorder starts.
                    UpdateAnswer();
                    RecordPanle = Visibility.Collapsed;
                    StopRecordPanle = Visibility.Visible;

                    // Lets an open popup mirror the recording state. The matching false is sent
                    // from OnRecorderStopped1.
                    m_mispronPopupModel?.OnRecordAction(true);

                    PlayRecorder1();
                    RecordingEnable = true;
                }
            }
        }

        /// <summary>
        /// 录音音频状态发生变化1
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            // Showing Next here lets a question with no history move on once any recording has
            // finished.
            m_mispronPopupModel?.OnRecordAction(false);
            base.OnRecorderStopped1(sender, e);

            NextButtonVisible = Visibility.Visible;
        }

        /// <summary>
        /// 播放完成触发事件1
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
        }

        /// <summary>
        /// 上一题
        /// </summary>
        private RelayCommand<string> _LastOneCommand = null;
        /// <summary>
        /// 上一题
        /// </summary>
        public RelayCommand<string> LastOneCommand
        {
            get { return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>((s) => 
            {
                // Ignored on the first question, matching LastButtonVisible.
                if (CurIndex == 0)
                    return;
                // Dispose runs before the navigation message, so this instance stops receiving
                // score and audio messages before the request goes out.
                Dispose();
                Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0), NavigatorToken.NavigatorLast);
            })); }
        }

        private RelayCommand<string> _NextOneCommand = null;
        /// <summary>
        /// 下一题
        /// </summary>
        public RelayCommand<string> NextOneCommand
        {
            get { return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>((s) =>
            {
                // On the last question, Next records the done-score type and then uses the same
                // navigation as every other question.
                if (IsLatestItem)
                {
                    GlobalUser.DoneScore = ScoreType.RScore;
                }
                PlayNextOne();
            })); }
        }

        /// <summary>
        /// 播放下一题
        /// </summary>
        private void PlayNextOne()
        {
            // Sets AutoNext to true. LastOneCommand sends the same message type without it.
            Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0) { AutoNext = true }, NavigatorToken.NavigatorNext);
        }

        private RelayCommand<string> _ChineseCommand = null;
        public RelayCommand<string> ChineseCommand
        {
            get
            {
                return _ChineseCommand ?? (_ChineseCommand = new RelayCommand<string>(s =>
                {
                    // Toggles the lock and the hint area together. The background image itself
                    // changes only in the constructor and the hover handlers.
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
            }
        }

        private RelayCommand<string> _ChineseMouseEnterCommon = null;
        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                return _ChineseMouseEnterCommon ?? (_ChineseMouseEnterCommon = new RelayCommand<string>(s =>
                {
                    ChineseMouseEnter();
                }));
            }
        }

        private RelayCommand<string> _ChineseMouseLeaveCommon = null;
        public RelayCommand<string> ChineseMouseLeaveCommon
        {
            get
            {
                return _ChineseMouseLeaveCommon ?? (_ChineseMouseLeaveCommon = new RelayCommand<string>(s =>
                {
                    ChineseMouseLeave();
                }));
            }
        }

        private RelayCommand<string> _PlayLastAudioCommand = null;
        /// <summary>
        /// 播放最佳录音
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                {
                    // AutoGoOn is switched off before anything plays.
                    AutoGoOn = false;
                    // Stops an active recording and resets the panels to the record state, the
                    // same way PlayAudio does.
                    if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
                    {
                        GlobalUser.Recorder?.Stop();
                        GlobalUser.Recorder = null;
                        TxtPlayingTime = PlayTime = 0;
                        _dTimer?.Stop();
                        RecordingEnable = false;
                        RecordPanle = Visibility.Visible;
                        StopRecordPanle = Visibility.Collapsed;
                    }

                    if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        PlayingIconEnable = false;
                    }

                    // A second press stops the best recording instead of restarting it. The bugle
                    // icons are switched only when playback starts.
                    if (!PlayNetAudio.Instance.Stoped)
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                    else
                    {
                        PlayLastBugle = Visibility.Collapsed;
                        PlayingLastBugle = Visibility.Visible;
                        PlayBestOrLastAudio(LastAudioUrl, "播放最佳录音");
                    }

                }));
            }
        }

        #endregion

        #region 方法

        private string tagUrl = "";
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public TaskWordVM()
        {
            // A fresh GUID per instance serves as the token for score callbacks, so a reply only
            // reaches the view model that sent the request.
            tagUrl = $"{Guid.NewGuid()}";

            // Removing any earlier registrations first keeps a handler from being added twice to
            // this instance.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, NavigatorToken.closeMispronPopup);

            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));

            // One-shot: OnSyncFirstPlayAudio unregisters this token on its first message.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, $"AutoPlayAudio_{ViewName}",
                message => OnSyncFirstPlayAudio(message));

            // A FirstPlayAudioMessage on the ViewName token tears this instance down instead of
            // playing anything.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, ViewName, message => Dispose());

            // Clears the popup reference when the popup reports that it has closed.
            Messenger.Default.Register<string>(this, NavigatorToken.closeMispronPopup, message => CloseMispronPopup(message));

            AutoGoOn = false;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskWordVM(int qsIndex,int qsCount) : this()
        {
            // Creates the 100 ms countdown timer. Its ticks advance PlayTime up to TotalTime.
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;

            //倒数器
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskWordVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item historyItem, TaskWordView wordView, int qsIndex, int qsCount) : this(qsIndex, qsCount)
        {
            // Needs a non-null view: the score panel is hidden here, and BindQsItemInfo writes
            // into the view's panels.
            PaperInfoItem = syncQsItem;
            HistoryItems = historyItem;
            SyncTitleIndexStyle = string.Format("{0}/{1}", qsIndex, qsCount);
            WordView = wordView;
            History = Visibility.Hidden;
            WordView.ScorePanel.Visibility = Visibility.Hidden;
            ChineseBgLock = GlobalUser.ShowChineseTip;
            ChineseVisibility = ChineseBgLock ? Visibility.Visible : Visibility.Hidden;
            // The image follows the lock state, so a locked hint opens with the hover image.
            ChineseBgImg = ChineseBgLock ? "Images/ChineseHitBgB.png" : "Images/ChineseHitBg.png";
            BindQsItemInfo();
        }

        private MispronPopupModel m_mispronPopupModel = null;
        private DateTime m_lastPressKeyTime = DateTime.Now;

        private bool m_isMispronOpend = false;

        private void OnInputEventReceived(string message)
        {
            // Presses within 500 ms of the last accepted one are dropped. m_lastPressKeyTime is
            // only updated after both checks, so ignored presses do not extend the window.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }

            // No shortcuts are handled while the Mispron popup is open.
            if (m_isMispronOpend)
            {
                return;
            }

            m_lastPressKeyTime = DateTime.Now;

            // Runs the command on the view's dispatcher thread, because the handlers build and
            // change UI elements.
            WordView.Dispatcher.Invoke(() =>
            {
                ExcuteKeyboardInputCommend(message);
            });
        }

        private void ExcuteKeyboardInputCommend(string message)
        {
            // Keys other than the four listed do nothing.
            switch (message)
            {
                case ShortCutKey.PlayKey:
                    PlayAudioCommand.Execute(string.Empty);
                    break;
                case ShortCutKey.RecordKey:
                    RecordingCommand.Execute(string.Empty);
                    break;
                case ShortCutKey.NextKey:
                    // The Next key follows the button's visibility, so it cannot skip a question
                    // that the button would not allow.
                    if (NextButtonVisible == Visibility.Visible)
                    {
                        NextOneCommand.Execute(string.Empty);
                    }
                    break;
                case ShortCutKey.LastKey:
                    LastOneCommand.Execute(string.Empty);
                    break;
            }
        }

        /// <summary>
        /// 初始化界面显示内容
        /// </summary>
        public void LoadData()
        {
            // The label switches to the submit text on the last question. Next stays Collapsed for
            // a question without history.
            NextOrCompleteText = IsLatestItem ? "交卷" : "下一个";
            NextButtonVisible = this.HistoryItems == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 绑定试题信息
        /// </summary>
        private void BindQsItemInfo()
        {
            // Resets both counters and sets the limit in 100 ms ticks, so an item_answer_second of
            // 3 gives a TotalTime of 30.
            PlayTime = TxtPlayingTime = 0;
            TotalTime = TxtTotalTime = PaperInfoItem.items[0].item_answer_second*10;
            // Marks the question as not yet recorded.
            _Recording = RecordState.UnRecord;

            //设置试题内容
            SyncQsContent = PaperInfoItem.items[0].item_content;
            _syncQsContentAudio = PaperInfoItem.items[0].source_content;
           
            // Shows the plain word first. A score later replaces this block with coloured
            // per-letter text.
            WordView.QsItemContent.Children.Clear();
            var item_content = new TextBlock();
            item_content.Text = SyncQsContent;
            item_content.TextWrapping = TextWrapping.Wrap;
            item_content.FontSize = 28d;
            item_content.Margin = new Thickness(0d, 0d, 6d, 0d);
            item_content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFF6700"));
            WordView.QsItemContent.Children.Add(item_content);
            
            try
            {
                // A parse failure is logged and leaves the phonetic, the hints and _IsSpell
                // unchanged.
                var keyWordEx = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                SyncQsYbContent = $"/ { keyWordEx.yb } /";
                SyncQsZhContent = keyWordEx.desc;
                SyncQsExEContent = keyWordEx.ex_en;
                SyncQsExZContent = keyWordEx.ex_zh;
                if (string.IsNullOrEmpty(keyWordEx.sp)) _IsSpell = true;
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error($"试题关键字数据转换报错:{PaperInfoItem.items[0].item_keyword}", ex);
            }

            //加载试题图片
            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content) && "JPG BMP PNG GIF".Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                var imageSource = WebApiProxy.GetRedirectUrl($"{DataManager.ListenSpeakPictureUrl}?fileurl={PaperInfoItem.items[0].img_source_content }");
                SyncQsInfoImage = new BitmapImage(new Uri(imageSource));
            }

            
            // Shows the phonetic as one block. BindUserAnswerPhonetic later replaces it with
            // coloured phonemes.
            WordView.QsPhonetic.Children.Clear();
            var item_yb = new TextBlock();
            item_yb.Text = SyncQsYbContent;
            item_yb.TextWrapping = TextWrapping.Wrap;
            item_yb.FontSize = 16d;
            item_yb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA3ABC4"));
            WordView.QsPhonetic.Children.Add(item_yb);
            // Binds any stored history straight away, so a revisited question shows its last
            // score.
            BindUserScoreBox();
        }

        /// <summary>
        /// 绑定用户评分
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage msg = null)
        {
            try
            {
                // Live path, taken for a fresh score message from OnScoreCallback.
                if (msg != null)
                {
                    FlickerVisibility = Visibility.Visible;
                    // The last score stays hidden while the new values are set and is shown again
                    // afterwards.
                    LastScoreVisibility = Visibility.Hidden;

                    // No sound plays while the Mispron popup is open; see PlayScoreAudio.
                    PlayScoreAudio(msg.ScoreResult.result.overall);
                    LastScore = msg.ScoreResult.result.overall.ToString();
                    LastAudioUrl = msg.ScoreResult.audioUrl;

                    // On the live path, letters are recoloured only for spelled words, according
                    // to _IsSpell.
                    if (_IsSpell)
                    {
                        BindUserAnswerContent(msg.ScoreResult.result.words.ToString());
                    }

                    LastScoreVisibility = Visibility.Visible;
                    PlayLastBugle = Visibility.Visible;
                    History = Visibility.Visible;
                    // Keeps the history item in step, so later popup openings and the file
                    // fallback use the newest score and audio. exam_score uses the 0–1 scale.
                    if (HistoryItems != null)
                    {
                        HistoryItems.exam_score = msg.ScoreResult.result.overall / 100.0f;
                        HistoryItems.user_answer = msg.ScoreResult.audioUrl;
                        HistoryItems.score_result = JsonHelper.ToJson(msg.ScoreResult);
                    }

                    DealWithAutoGoonAndMispron(msg);
                }
                else if (this.HistoryItems != null)
                {
                    // History path: parses the stored JSON and recolours unconditionally, unlike
                    // the live path.
                    var score_result = JsonHelper.FromJson<ScoreRoot>(HistoryItems.score_result);
                    LastScore = score_result.result.overall.ToString();
                    LastAudioUrl = HistoryItems.user_answer;
                    PlayLastBugle = Visibility.Visible;
                    History = Visibility.Visible;
                    BindUserAnswerContent(score_result.result.words.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any parse or view error is logged, and the rest of the binding is skipped.
                Log4NetHelper.Error($"单词朗读显示评分报错", ex);
            }
        }

        private void DealWithAutoGoonAndMispron(SyncScoreCallbckMessage msg)
        {
            // Ends the scoring flash.
            FlickerVisibility = Visibility.Collapsed;
            // With the popup open, the new score goes to its fourth page and comes back through
            // OnMispronReturnResult. Otherwise a PhonemeDiagnosisWork is started with
            // OnBeginMispronCallback as its callback.
            if (m_mispronPopupModel != null)
            {
                m_mispronPopupModel.LoadFourthPage(SyncQsContent, (HistoryItems?.exam_score ?? 0) * 100, OnMispronReturnResult);
            } 
            else
            {
                new PhonemeDiagnosisWork(msg.ScoreResult, OnBeginMispronCallback);
            }
        }

        /// <summary>
        /// Set by a diagnosis callback and cleared by each new recording. BeginMispronCommand needs
        /// both fields to be non-null.
        /// </summary>
        private PaperMispron m_currentPaperMispron;
        private List<WordsItem> m_currentWordsItems;

        private void OnBeginMispronCallback(PaperMispron paperMispron, List<WordsItem> wordsItems)
        {
            // A null diagnosis leaves the badge as it was.
            if (paperMispron == null)
            {
                return;
            }

            m_currentPaperMispron = paperMispron;
            m_currentWordsItems = wordsItems;

            // The marker strings around the phonetics are kept as they are; the view strips them
            // through PhoneticMarkerConverter.
            TargetPronText = "%#^23K5%" + m_currentPaperMispron.target_phonetic + "%#^23P5%";
            MisPronText = "&" + m_currentPaperMispron.original_phonetic + "&";

            // Puts the badge in its first state: diagnosis ready, no improved score yet.
            MispronIngVisible = Visibility.Visible;
            MispronedVisible = Visibility.Hidden;
            MispronVisible = Visibility.Visible;
        }

        private void OnMispronReturnResult(float message)
        {
            // Zero or negative results from the popup change nothing.
            if (message <= 0)
            {
                return;
            }

            MispronVisible = Visibility.Visible;
            MispronIngVisible = Visibility.Hidden;

            ImprovedScores = message;

            MispronedVisible = Visibility.Visible;
        }

        private void UpdateScoreHistory(SyncScoreCallbckMessage msg)
        {

        }



        /// <summary>
        /// 加载用户填写的答案
        /// </summary>
        /// <param name="result"></param>
        public override void ShowPlayingResult(string result)
        {
            // An empty "stress" array is rewritten to null before parsing (the phonetic binder
            // skips a null stress list). The text match is exact, so a variant with whitespace
            // inside the brackets is not rewritten.
            var scoreResult = JsonHelper.FromJson<ScoreRoot>(result.Replace("\"stress\":[]", "\"stress\":null"));
            // Recolouring applies only to spelled words. The parsed score is not used otherwise
            // here.
            if (_IsSpell)
            {
                BindUserAnswerContent(scoreResult.result.words.ToString());
            }
        }

        private void DTimerOnTick(object sender, EventArgs e)
        {
            // Once answering is turned off, the timer is stopped and dropped. Later paths that
            // use _dTimer allow for the null field.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
            }
            else
            {
                // Once the counter reaches the limit, CleanUp takes over. With a limit of 30, that
                // happens on the 31st tick after a reset to 0.
                if (PlayTime >= TotalTime)
                {
                    CleanUp();
                }
                else
                {
                    PlayTime++;
                    TxtPlayingTime = PlayTime;
                }
            }
        }

        /// <summary>
        /// 播放音频资源
        /// </summary>
        private void PlayAudio()
        {
            // An active recording is stopped and its panels are reset before any playback
            // decision.
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            // Toggle: if the player is running, the press only stops it. Otherwise the question
            // audio starts and the playing icon turns on.
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                PlayingIconEnable = false;
            }
            else
            {
                if (!String.IsNullOrEmpty(_syncQsContentAudio))
                {
                    PalyNumber++;

                    PlayAudio1(_syncQsContentAudio, true);
                    PlayingIconEnable = true;

                }
            }
        }




        /// <summary>
        /// Entry point for the automatic first play. It stops a recording the same way PlayAudio
        /// does. A running player is stopped and then restarted with the question audio, except on
        /// question index 0, where it is only stopped.
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
        {
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                if (QsIndex == 0)
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    PlayingIconEnable = false;
                    return;
                }
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                PlayingIconEnable = false;
            }
            if (!String.IsNullOrEmpty(_syncQsContentAudio))
            {
                PalyNumber++;

                PlayAudio1(_syncQsContentAudio, true);
                PlayingIconEnable = true;
            }

        }



        /// <summary>
        /// 鼠标移入中文提示区域
        /// </summary>
        private void ChineseMouseEnter()
        {
            // Hovering changes the image only while the hint is not locked.
            if (!ChineseBgLock)
                ChineseBgImg = "Images/ChineseHitBgB.png";
        }

        /// <summary>
        /// 鼠标移出中文提示区域
        /// </summary>
        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock)
                ChineseBgImg = "Images/ChineseHitBg.png";
        }

        private void PlayScoreAudio(float Score)
        {
            // No feedback sound plays while the Mispron popup is open.
            if (m_mispronPopupModel != null)
            {
                return;
            }

            string audioFileName = string.Empty;
            // Picks one of four bundled feedback files by score band: below 60, 60 to under 80, 80
            // to under 90, and 90 or more. For example, 85 picks the third file.
            if (Score < 60)
                audioFileName = "0~0.5.mp3";
            else if (Score < 80)
                audioFileName = "0.5~1.mp3";
            else if (Score < 90)
                audioFileName = "1~1.5.mp3";
            else
                audioFileName = "1.5~2.mp3";

            // Files are looked up under AudioFiles beside the application base directory.
            PlaySysAudio(IOPath.Combine(AppDomain.CurrentDomain.BaseDirectory, "AudioFiles", audioFileName));
        }

        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="nextFlowType"></param>
        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // Only the first score on a last question without history starts FinishedTask in the
            // background. Later scores find HistoryItems already set.
            if (IsLatestItem && HistoryItems == null)
            {
                Task.Factory.StartNew(FinishedTask);
            }
            // Timer and counters are reset on the UI thread, which owns the DispatcherTimer and
            // the bound properties.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var timerIsEnabled = _dTimer?.IsEnabled == true;
                if (timerIsEnabled)
                {
                    _dTimer.Stop();
                }

                PlayTime = TxtPlayingTime = 0;
                PlayingIconEnable = false;
            }));

            // Finds the qs_id of the paper_detail entry that contains this info_id, or null if
            // there is none.
            var questionID = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d => d.info.Exists(i => i.info_id == PaperInfoItem.info_id))?.qs_id;
            // Stores the result locally with an item score of 100.
            SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(msg, PaperInfoItem.items[0].item_id, questionID, 100);

            // Filled before BindUserScoreBox runs, so that its history write-back reaches this
            // item.
            if (HistoryItems == null)
                HistoryItems = GlobalUser.SelectExamAttendResult.FirstOrDefault(e => e.qs_id == questionID && e.item_id == PaperInfoItem.items[0].item_id);

            // The score box builds the coloured letters, so it runs on the UI thread too.
            Application.Current.Dispatcher.Invoke(new Action(() => BindUserScoreBox(msg)));
        }

        private void OnSyncFirstPlayAudio(FirstPlayAudioMessage message)
        {
            // Unregisters first, so a repeated message cannot start the audio again.
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, $"AutoPlayAudio_{ViewName}");
            PlayFirstAudio(message.AudioStr);
        }

        /// <summary>
        /// 绑定用户评分
        /// </summary>
        /// <param name="score">用户评分</param>
        private void BindUserScore(int score)
        {
            // Draws the score as digit images in ScoreInfopanel and shows the score panel.
            int hundreds, tens, units;

            // The score is split into decimal digits, so 87 gives hundreds 0, tens 8, units 7, and
            // 100 gives 1, 0, 0.
            hundreds = score / 100;
            score %= 100;
            tens = score / 10;
            score %= 10;
            units = score;

            // The panel stays hidden while it is rebuilt.
            WordView.ScorePanel.Visibility = Visibility.Hidden;
            WordView.ScoreInfopanel.Children.Clear();
            Image img;
            if (hundreds != 0)
            {
                img = GetScoreImage(hundreds);
                img.Width = 36;
                img.Height = 56;
                WordView.ScoreInfopanel.Children.Add(img);
            }
            // Tens are drawn when nonzero or when a hundreds digit comes before them. So 100 shows
            // 1, 0, 0 and 7 shows only 7, while 0 shows a single 0 through the units branch.
            if (tens != 0 || (hundreds > 0 && tens == 0))
            {
                img = GetScoreImage(tens);
                img.Width = 36;
                img.Height = 56;
                WordView.ScoreInfopanel.Children.Add(img);
            }
            if (!(units < 0))
            {
                img = GetScoreImage(units);
                img.Width = 36;
                img.Height = 56;
                WordView.ScoreInfopanel.Children.Add(img);
            }
            if (!(hundreds + tens + units < 0))
            {
                WordView.ScorePanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 绑定用户评分后回答的内容
        /// </summary>
        /// <param name="answerText">用户回答的内容</param>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                // A null list leaves the current word display untouched.
                var wordsList = JsonHelper.FromJson<List<WordsItem>>(answerText);
                if (wordsList == null)
                    return;

                WordView.QsItemContent.Children.Clear();
                var wpTitle = new WrapPanel();
                var item_content = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {
                    for (int j = 0; j < wordsList[i].phonics.Count; j++)
                    {
                        item_content = new TextBlock();
                        // Parenthesised letter groups are removed, so a spell of a(e) is shown as
                        // a.
                        item_content.Text = Regex.Replace(wordsList[i].phonics[j].spell, @"\([a-z]+\)", "", RegexOptions.IgnoreCase);
                        // Four colour bands by overall: above 75; above 60 up to 75; above 30 up
                        // to 60; 30 or below. So 75 falls in the second band and 76 in the first.
                        if (wordsList[i].phonics[j].overall > 75)
                        {
                            item_content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF529F2B"));
                        }
                        else if (wordsList[i].phonics[j].overall > 60 && wordsList[i].phonics[j].overall <= 75)
                        {
                            item_content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD08B02"));
                        }
                        else if (wordsList[i].phonics[j].overall > 30 && wordsList[i].phonics[j].overall <= 60)
                        {
                            item_content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA83B17"));
                        }
                        else
                        {
                            item_content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7F7F7F"));
                        }
                        item_content.FontSize = 28d;
                        wpTitle.Children.Add(item_content);
                    }
                }
                WordView.QsItemContent.Children.Add(wpTitle);

                // The same list then drives the coloured phonetic line.
                BindUserAnswerPhonetic(wordsList);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Replaces the phonetic line with "/ ", each phoneme coloured in the same bands as the
        /// letters, and " /". Stress markers are inserted into each word's phonemes list in place,
        /// so the list passed in is changed.
        /// </summary>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                WordView.QsPhonetic.Children.Clear();
                var wpTitle = new WrapPanel();

                var item_yb = new TextBlock();
                item_yb.Text = "/ ";
                item_yb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA3ABC4"));
                item_yb.FontSize = 16d;
                wpTitle.Children.Add(item_yb);

                var item_subject = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {
                    if (wordsList[i].scores?.stress != null)
                    {
                        // Only stressed entries are used, highest offset first, so offsets 1 and 3
                        // are inserted at 3 and then at 1.
                        foreach (var stress in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes p = new Phonemes();
                            // A ref_stress of 1 gives one marker and any other nonzero value gives
                            // the other. Each marker copies the score of the phoneme it comes
                            // before, so it takes that phoneme's colour.
                            p.phoneme = stress.ref_stress == 1 ? "%" : "%&";
                            p.pronunciation = wordsList[i].phonemes[stress.phoneme_offset].pronunciation;
                            // Markers are inserted from the highest offset down, so an insert
                            // never shifts an offset still to come.
                            wordsList[i].phonemes.Insert(stress.phoneme_offset, p);
                        }
                    }
                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        item_subject = new TextBlock();
                        item_subject.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, @"\([a-z]+\)", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            item_subject.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF529F2B"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            item_subject.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD08B02"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            item_subject.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA83B17"));
                        }
                        else
                        {
                            item_subject.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7F7F7F"));
                        }
                        item_subject.FontSize = 16d;

                        wpTitle.Children.Add(item_subject);
                    }
                }

                var item_yb1 = new TextBlock();
                item_yb1.Text = " /";
                item_yb1.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA3ABC4"));
                item_yb1.FontSize = 16d;
                wpTitle.Children.Add(item_yb1);

                WordView.QsPhonetic.Children.Add(wpTitle);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Maps a digit 0–9 to its resource image, and any other value to the 0 image. The callers
        /// shown here override the 58 height with 56.
        /// </summary>
        private Image GetScoreImage(int score)
        {
            Image image = new Image();
            image.Height = 58;
            switch (score)
            {
                case 0:
                    image.Source = Resources._0.ChangeBitmapToImageSource();
                    break;
                case 1:
                    image.Source = Resources._1.ChangeBitmapToImageSource();
                    break;
                case 2:
                    image.Source = Resources._2.ChangeBitmapToImageSource();
                    break;
                case 3:
                    image.Source = Resources._3.ChangeBitmapToImageSource();
                    break;
                case 4:
                    image.Source = Resources._4.ChangeBitmapToImageSource();
                    break;
                case 5:
                    image.Source = Resources._5.ChangeBitmapToImageSource();
                    break;
                case 6:
                    image.Source = Resources._6.ChangeBitmapToImageSource();
                    break;
                case 7:
                    image.Source = Resources._7.ChangeBitmapToImageSource();
                    break;
                case 8:
                    image.Source = Resources._8.ChangeBitmapToImageSource();
                    break;
                case 9:
                    image.Source = Resources._9.ChangeBitmapToImageSource();
                    break;
                default:
                    image.Source = Resources._0.ChangeBitmapToImageSource();
                    break;
            }
            return image;
        }

        /// <summary>
        /// 用户添加或修改录音后更新答案
        /// </summary>
        private void UpdateAnswer()
        {
            // Resets the panels to the record state; Recording switches them to the stop state
            // right after this call.
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;

            // Only the first item is submitted.
            var item = PaperInfoItem.items[0];

            // Score and user answer are sent as 0 and empty. The scored result comes back through
            // OnScoreCallback.
            float score = 0;

            string user_answer = "";


            // The expected answer is the first answer's content passed through ConvertHelper.ToDBC
            // and then Zh2En. The item is scored out of 100.
            var rec = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = item.item_id,
                item_score = 100,
                exam_score = score,
                user_answer = user_answer,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(item.answers[0].answer_content)),
                item_answer_type = PaperAnswerType.String.Value(),
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = item.item_no,
                score_type = PaperScoreType.SingleScore.Value(),
                precision = 1,

            };

            // tagUrl routes the reply to this instance's SyncScoreCallbckMessage registration, and
            // _waveFileName names the recording to score.
            var navMessage = new ExamScoreNavigateMessage(
                tagUrl,
                rec,
                _waveFileName,
                EngineQsType.ListenWord,
                "NormalReadWord") { Conversion = 100, OnRealTime = true };

            Messenger.Default.Send(navMessage, NavigatorToken.NavigatorTokenWordScore);
        }

        #endregion

        void CloseMispronPopup(string message)
        {
            // Dropping the popup reference turns shortcuts and score sounds back on. It also makes
            // the next score start a fresh diagnosis instead of going to the popup.
            m_mispronPopupModel = null;
            m_isMispronOpend = false;
        }

        /// <summary>
        /// 解除消息订阅
        /// </summary>
        public new void Dispose()
        {
            // Hides the base Dispose with new, so it runs only when called through this type, as
            // the navigation commands do. Every registration made by the constructor is removed,
            // including the one-shot auto-play token.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, $"AutoPlayAudio_{ViewName}");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, NavigatorToken.closeMispronPopup);
            Messenger.Default.Unregister<string>(this, NavigatorToken.closeMispronPopup);
            // The view reference is dropped, so members that touch WordView are not meant to run
            // after this.
            WordView = null;
            base.Dispose();
        }
    }
}
