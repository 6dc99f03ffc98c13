/*
 * Drives one recite-the-passage question. It shows the English passage as word blocks, plays the
 * model audio, records the learner, submits the recording for scoring and recolors each word by
 * its score. The full constructor binds the item through BindQsItemInfo, which draws the passage
 * either plain or colored from the stored result in HistoryItem. A recording starts from an
 * all-transparent passage and a scoring request sent by UpdateAnswer. Realtime results recolor
 * words as they arrive; the final result reaches OnScoreCallback, which stores it, redraws the
 * passage and lets SetScoreStatus pick the tips, the encouragement audio and the automatic next
 * step.
 */
using MELRERO.Common;
using Framework.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.ViewModel;
using Framework.Engine;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using Plugin.Exam.Qs.View.TransLatePopup;
using Plugin.Exam.Qs.UtilityModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Web;
using System.Text.RegularExpressions;
using VoiceRecorder.Audio;

namespace Plugin.Exam.Qs.HomWork.ReciteTheText
{
    public class TaskReciteTheTextVM : QsBaseViewModel
    {
        /// <summary>
        /// Every binding reads items[0] and its answers[0], so the paper item must carry at least
        /// one item with at least one answer. The passage text, model audio, keyword, translation
        /// and time limit all come from that first item.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        /// Null until this question has a scored attempt. It decides three things: whether the
        /// passage is drawn from a stored result, whether LoadData shows the next button, and
        /// whether OnScoreCallback looks the record up or updates it in place.
        /// </summary>
        Exam_Attend_Result_Item HistoryItem;
        /// <summary>
        /// Used mainly for its Dispatcher, so that work from background tasks, player events and
        /// message callbacks updates bound properties on the UI thread. Dispose sets it to null.
        /// </summary>
        TaskReciteTheTextView TaskReciteTheTextView;
        public const string ViewName = "TaskReciteTheTextView";

        /// <summary>
        /// 定时器
        /// </summary>
        public DispatcherTimer _Play3Timer { get; set; }

        /// <summary>
        /// Built with a fresh GUID in the constructor and passed with each scoring request, so
        /// realtime feedback for this instance is not delivered to another question's view model.
        /// </summary>
        string m_realtimeFeedbackMessageToken;
        /// <summary>
        /// Supplies QsIndex, InfoIndex and IsHead. IsHead hides the previous button in LoadData.
        /// </summary>
        ExamQuestionNavigate m_examQuestionNavigate;

        int PalyNumber = 0;
        /// <summary>
        /// Source of the model audio, taken from the item's source_content. While it is empty,
        /// PlayAudio starts nothing and Recording cannot start a recording.
        /// </summary>
        string m_questionContentAudio = "";
        /// <summary>
        /// Token for score callbacks: "SyncScoreUrl" followed by a GUID. UpdateAnswer sends it with
        /// the request and the constructor registers OnScoreCallback under it, so only this
        /// instance receives its own results.
        /// </summary>
        string tagUrl = "";
        #region 公共参数
        /// <summary>
        /// Score threshold shared by two places. Per-word scores at or below 20 are drawn
        /// transparent and so count as not passed. OnWordClick ignores only words scored below 20.
        /// </summary>
        readonly int r_minScore = 20;
        /// <summary>
        /// Color string for words without a usable score. A word's Passed flag is decided by
        /// comparing its color with this exact string.
        /// </summary>
        readonly string r_transParentColoe = "Transparent";
        /// <summary>
        /// Shown when nothing in the passage has passed yet.
        /// </summary>
        readonly string r_reciteThePredTips = "请你结合图片，一口气背会这段话~";
        /// <summary>
        /// Shown when some scorable words passed and some did not.
        /// </summary>
        readonly string r_thinkThinkTips = "再试一次吧~每读对一个单词就会出现颜色的变化哦！";
        /// <summary>
        /// Armed by BindUserScoreBox when a new score arrives and cleared by PlayScoreAudioPrepare
        /// on first use. As a result the encouragement clip plays once per score, not on every
        /// redraw.
        /// </summary>
        bool m_playScoreAudio = false;
        /// <summary>
        /// Stays true until the first score callback. While it is true DealWithAutoGoon does
        /// nothing, so drawing a question that already has a stored result never triggers the
        /// automatic next step.
        /// </summary>
        bool m_isFirstLoad = true;
        /// <summary>
        /// Tips colors: the normal one, and the selected one used while hovering or while the
        /// reminder plays.
        /// </summary>
        string m_normalTipsForeground = "#FFF0E60B";
        string m_selectedTipsForeground = "#FF12B6C9";
        /// <summary>
        /// Set while the answer reminder plays, and the hover handlers then leave the tips color
        /// alone. It is cleared when playback stops or when PlayAudio stops the player.
        /// </summary>
        bool m_chineseBlock = false;
        /// <summary>
        /// Time of the last accepted reminder click. Clicks within 0.6 s of it are ignored.
        /// </summary>
        DateTime m_playTipsClickTime = DateTime.Now;
        /// <summary>
        /// Time of the last accepted key press. OnInputEventReceived uses it to drop presses that
        /// come within 500 ms.
        /// </summary>
        DateTime m_lastPressKeyTime = DateTime.Now;
        /// <summary>
        /// Holds (word, color, score) triples from the stored final result, in the order the scorer
        /// returned them. GetWordColor consumes it from the head while it walks the passage.
        /// </summary>
        Queue<Tuple<string, string, string>> m_wordColoePairs = new Queue<Tuple<string, string, string>>();
        /// <summary>
        /// 实时反馈的单词颜色
        /// </summary>
        Queue<Tuple<string, string, string>> m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();
        /// <summary>
        /// Separator inside a word block's WordDetail. GenerateTextHub writes the word, '&amp;' and
        /// the score, and OnWordClick splits them apart again.
        /// </summary>
        readonly char r_spliteSymbol = '&';
        #endregion

        #region 页面元素绑定属性
        SimpleDialogVM _DialogVm;
        string _TipsForeGround;
        public SimpleDialogVM DialogVm
        {
            get { return _DialogVm; }
            set
            {
                _DialogVm = value;
                RaisePropertyChanged("DialogVm");
            }
        }
        bool _IsPageEnabled = true;
        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }
        public string TipsForeGround
        {
            get { return _TipsForeGround; }
            set
            {
                _TipsForeGround = value;
                RaisePropertyChanged("TipsForeGround");
            }
        }

        string _TargetPronText;
        string _MisPronText;
        int _TxtPlayingTime;
        int _TxtTotalTime;
        string _SyncTitleIndexStyle;
        string _SyncQsYbContent;
        string _SyncQsZhContent;
        string _SyncQsExEContent;
        string _SyncQsExZContent;
        object _paly3BgImg;
        /// <summary>
        /// Reset to false together with the icon by StopPlay3Audio.
        /// </summary>
        bool _Paly3BgLock = false;
        object _ChineseBgImg;
        /// <summary>
        /// Becomes visible only when SetScoreStatus finds that every scorable word passed.
        /// </summary>
        Visibility _History = Visibility.Hidden;
        /// <summary>
        /// Text of the last score. It first holds the raw overall value from BindUserScoreBox, then
        /// the truncated integer that BindHistory derives from the stored fraction.
        /// </summary>
        string _LastScore;
        string _LastAudioUrl;
        double _FlickerOpacity;
        /// <summary>
        /// Made visible when a score arrives. DealWithAutoGoon collapses it once a result after the
        /// first load has been judged.
        /// </summary>
        Visibility _FlickerVisibility = Visibility.Collapsed;
        Visibility _ChineseVisibility = Visibility.Collapsed;
        public string TargetPronText
        {
            get { return _TargetPronText; }
            set
            {
                _TargetPronText = value;
                RaisePropertyChanged("TargetPronText");
            }
        }
        public string MisPronText
        {
            get { return _MisPronText; }
            set
            {
                _MisPronText = value;
                RaisePropertyChanged("MisPronText");
            }
        }

        /// <summary>
        /// Displayed counterpart of PlayTime, counted in 100 ms ticks.
        /// </summary>
        public int TxtPlayingTime
        {
            get { return _TxtPlayingTime; }
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged("TxtPlayingTime");
            }
        }

        public int TxtTotalTime
        {
            get { return _TxtTotalTime; }
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged("TxtTotalTime");
            }
        }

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
        /// 音标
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
        /// 中文
        /// </summary>
        public string SyncQsZhContent
        {
            get { return _SyncQsZhContent; }
            set
            {
                if (_SyncQsZhContent == value) return;
                _SyncQsZhContent = value;
                RaisePropertyChanged("SyncQsZhContent");
            }
        }

        public string SyncQsExEContent
        {
            get { return _SyncQsExEContent; }
            set
            {
                if (_SyncQsExEContent == value) return;
                _SyncQsExEContent = value;
                RaisePropertyChanged("SyncQsExEContent");
            }
        }

        public string SyncQsExZContent
        {
            get { return _SyncQsExZContent; }
            set
            {
                if (_SyncQsExZContent == value) return;
                _SyncQsExZContent = value;
                RaisePropertyChanged("SyncQsExZContent");
            }
        }

        public object Paly3BgImg
        {
            get { return _paly3BgImg; }
            set
            {
                _paly3BgImg = value;
                RaisePropertyChanged("Paly3BgImg");
            }
        }

        public bool Paly3BgLock
        {
            get { return _Paly3BgLock; }
            set
            {
                _Paly3BgLock = value;
                RaisePropertyChanged("Paly3BgLock");
            }
        }

        public object ChineseBgImg
        {
            get { return _ChineseBgImg; }
            set
            {
                _ChineseBgImg = value;
                RaisePropertyChanged("ChineseBgImg");
            }
        }

        public Visibility History
        {
            get { return _History; }
            set
            {
                _History = value;
                RaisePropertyChanged("History");
            }
        }

        public string LastScore
        {
            get { return _LastScore; }
            set
            {
                _LastScore = value;
                RaisePropertyChanged("LastScore");
            }
        }

        public string LastAudioUrl
        {
            get { return _LastAudioUrl; }
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged("LastAudioUrl");
            }
        }

        public double FlickerOpacity
        {
            get { return _FlickerOpacity; }
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged("FlickerOpacity");
            }
        }

        public Visibility FlickerVisibility
        {
            get { return _FlickerVisibility; }
            set
            {
                _FlickerVisibility = value;
                RaisePropertyChanged("FlickerVisibility");
            }
        }

        public Visibility ChineseVisibility
        {
            get { return _ChineseVisibility; }
            set
            {
                if (_ChineseVisibility == value) return;
                _ChineseVisibility = value;
                RaisePropertyChanged("ChineseVisibility");
            }
        }
        #endregion

        #region 首次播放音频是否自动跳转到下一题
        /// <summary>
        /// The value lives in GlobalUser, so it is shared with the other question view models.
        /// Setting the value it already has does nothing, which keeps StartAutoGoOn from being
        /// repeated; setting true starts the model audio through StartAutoGoOn. The playback,
        /// recording, navigation and reminder commands set it false first, so the delayed auto
        /// steps return when they wake up.
        /// </summary>
        public override bool AutoGoOn
        {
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
            get { return GlobalUser.AutoGoOn; }
        }
        #endregion

        List<PredsHub> _PredsHubs;
        /// <summary>
        /// A single hub holding one block per word or trailing punctuation mark. Each redraw
        /// assigns a new list instead of editing the old one, so the change notification reaches
        /// the view.
        /// </summary>
        public List<PredsHub> PredsHubs
        {
            get { return _PredsHubs; }
            set
            {
                _PredsHubs = value;
                RaisePropertyChanged("PredsHubs");
            }
        }

        string _ChineseTranslation;
        public string ChineseTranslation
        {
            get { return _ChineseTranslation; }
            set
            {
                if (_ChineseTranslation == value) return;
                _ChineseTranslation = value;
                RaisePropertyChanged("ChineseTranslation");
            }
        }

        string _ReciteStatusTipsText;
        public string ReciteStatusTipsText
        {
            get { return _ReciteStatusTipsText; }
            set
            {
                if (_ReciteStatusTipsText == value) return;
                _ReciteStatusTipsText = value;
                RaisePropertyChanged("ReciteStatusTipsText");
            }
        }

        Visibility _MainEnglishContentVisible;
        /// <summary>
        /// Hidden while the answer reminder plays, with PlayTipsVisible shown in its place. Both
        /// return to their normal state when playback stops.
        /// </summary>
        public Visibility MainEnglishContentVisible
        {
            get { return _MainEnglishContentVisible; }
            set
            {
                if (_MainEnglishContentVisible == value) return;
                _MainEnglishContentVisible = value;
                RaisePropertyChanged("MainEnglishContentVisible");
            }
        }

        Visibility _PlayTipsVisible;
        public Visibility PlayTipsVisible
        {
            get { return _PlayTipsVisible; }
            set
            {
                if (_PlayTipsVisible == value) return;
                _PlayTipsVisible = value;
                RaisePropertyChanged("PlayTipsVisible");
            }
        }

        string _EnglishContent;
        public string EnglishContent
        {
            get { return _EnglishContent; }
            set
            {
                _EnglishContent = value;
                RaisePropertyChanged("EnglishContent");
            }
        }

        Visibility _LastButtonVisible;
        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set
            {
                _LastButtonVisible = value;
                RaisePropertyChanged("LastButtonVisible");
            }
        }

        Visibility _NextButtonVisible;
        /// <summary>
        /// LoadData collapses it until there is a stored result, and OnRecorderStopped1 makes it
        /// visible after any recording ends. The keyboard only fires the next command while it is
        /// visible.
        /// </summary>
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
        /// Every instance gets its own score token and realtime token. Score callbacks are
        /// registered under tagUrl and realtime results under the realtime token. Any string
        /// message on "FirstPlayChangeIndexMessageAction" disposes this view model.
        /// </summary>
        public TaskReciteTheTextVM()
        {
            tagUrl = string.Format("SyncScoreUrl{0}", Guid.NewGuid());
            m_realtimeFeedbackMessageToken = "RealtimeFeedbackMessageToken_" + Guid.NewGuid().ToString();
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FirstPlayChangeIndexMessageAction");
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FristPlayChangeIndexMessageAction");
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));
            Messenger.Default.Register<string>(this, "FirstPlayChangeIndexMessageAction", message => Dispose());
            Messenger.Default.Register<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken, message => OnReceiveRealtimeFeedbackResult(message));
        }

        /// <summary>
        /// With a 100 ms interval, each tick adds one to PlayTime, so PlayTime and TotalTime count
        /// tenths of a second. DTimerOnTick handles the ticks.
        /// </summary>
        public TaskReciteTheTextVM(int qsIndex, int qsCount)
            : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        /// Fields must be assigned in this order, because BindQsItemInfo, called last, reads
        /// PaperInfoItem and HistoryItem. The title shows InfoIndex plus one over the count, so
        /// InfoIndex 2 of 10 reads "3/10".
        /// </summary>
        public TaskReciteTheTextVM(Paper_InfoItem paperInfoItem, Exam_Attend_Result_Item historyItem, TaskReciteTheTextView wordView, ExamQuestionNavigate examQuestionNavigate, int qsCount)
            : this(examQuestionNavigate.QsIndex, qsCount)
        {
            m_examQuestionNavigate = examQuestionNavigate;
            TipsForeGround = m_normalTipsForeground;
            MainEnglishContentVisible = Visibility.Visible;
            PlayTipsVisible = Visibility.Hidden;
            PaperInfoItem = paperInfoItem;
            HistoryItem = historyItem;
            SyncTitleIndexStyle = string.Format("{0}/{1}", examQuestionNavigate.InfoIndex + 1, qsCount);
            TaskReciteTheTextView = wordView;
            History = Visibility.Hidden;
            EnglishContent = PaperInfoItem.items[0].answers[0].answer_content;
            Paly3BgImg = "icon_playing.png";
            BindQsItemInfo();
        }

        /// <summary>
        /// Called separately after construction to set up the navigation buttons. The previous
        /// button hides on the first question, and IsLatestItem picks the complete text for the
        /// last question.
        /// </summary>
        public void LoadData()
        {
            LastButtonVisible = m_examQuestionNavigate.IsHead ? Visibility.Hidden : Visibility.Visible;
            NextOrCompleteText = IsLatestItem ? CompleteText : NextText;
            NextButtonVisible = HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        //键盘事件接收，确保事件触发在同一个短时间内（比如用户一直按压键盘）只有一次触发
        void OnInputEventReceived(string message)
        {
            // Presses within 500 ms of the last accepted one are dropped. With presses at 0, 300
            // and 600 ms, the one at 300 ms is ignored and the one at 600 ms runs.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now) return;
            m_lastPressKeyTime = DateTime.Now;
            // The command runs on the view's dispatcher because it changes bound properties and
            // may start a recording.
            TaskReciteTheTextView.Dispatcher.Invoke(new Action(() => ExcuteKeyboardInputCommend(message)));
        }

        /// <summary>
        /// Key one toggles recording, key two moves on and key three moves back. Keys two and three
        /// work only while their buttons are visible, so the keyboard cannot bypass hidden buttons.
        /// Any other message is ignored.
        /// </summary>
        void ExcuteKeyboardInputCommend(string message)
        {
            switch (message)
            {
                case "OnKeyboardOne":
                    RecordingCommand.Execute(string.Empty);
                    break;
                case "OnKeyboardTwo":
                    if (NextButtonVisible == Visibility.Visible) NextOneCommand.Execute(string.Empty);
                    break;
                case "OnKeyboardThree":
                    if (LastButtonVisible == Visibility.Visible) LastOneCommand.Execute(string.Empty);
                    break;
            }
        }

        #region Command
        /// <summary>
        /// Each command is created on first read and then reused, so the view binds to the same
        /// instance every time.
        /// </summary>
        RelayCommand<string> _OperationInputCommand;
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand ??
                    (_OperationInputCommand = new RelayCommand<string>(key =>
                    {
                        OnInputEventReceived(key);
                    }));
            }
        }

        RelayCommand<string> _PlayAudioCommand;
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return _PlayAudioCommand ??
                    (_PlayAudioCommand = new RelayCommand<string>(s =>
                    {
                        // Manual playback cancels auto mode first, so a pending auto step cannot
                        // start a recording after the user has taken over.
                        AutoGoOn = false;
                        PlayAudio();
                    }));
            }
        }

        RelayCommand<string> _RecordingCommand;
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand ??
                    (_RecordingCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;
                        Recording();
                    }));
            }
        }

        /// <summary>
        /// Acts as a toggle. While recording, it stops and drops the global recorder and moves the
        /// progress to its end. Otherwise, if model audio exists, it resets the passage and the
        /// timers, sends the scoring request and starts recording through PlayRecorder1.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                // Setting the progress to TotalTime shows the attempt as finished.
                TxtPlayingTime = PlayTime = TotalTime;
            }
            else if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                GenerateEmptyTextHub();//一开始录音时创建一个所有单词都是灰色的色块
                TotalTime = TxtTotalTime;
                PlayTime = TxtPlayingTime = 0;
                // UpdateAnswer shows the record panel and hides the stop panel. The two
                // assignments right after it reverse that, so while recording only the stop panel
                // shows.
                UpdateAnswer();
                RecordPanle = Visibility.Collapsed;
                StopRecordPanle = Visibility.Visible;
                // The model-audio icon is reset before recording so it does not stay in its
                // playing state.
                StopPlay3Audio();
                PlayRecorder1();
                RecordingEnable = true;
            }
        }

        /// <summary>
        /// Any finished recording reveals the next button, even before its score arrives.
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
            NextButtonVisible = Visibility.Visible;
        }

        protected override void OnPlaybackStopped1(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            // When the model audio ends, the reminder display is undone on the UI thread: the
            // hover lock is released, the tips color is reset, and the English text replaces the
            // tips again.
            TaskReciteTheTextView.Dispatcher.Invoke(new Action(() =>
            {
                m_chineseBlock = false;
                TipsForeGround = m_normalTipsForeground;
                MainEnglishContentVisible = Visibility.Visible;
                PlayTipsVisible = Visibility.Hidden;
            }));
            base.OnPlaybackStopped1(sender, e);
            //开启自动跳

            if (AutoGoOn)
            {
                // After the model audio ends in auto mode, the app waits 1.5 s and then starts
                // recording on the UI thread, unless a user action turned auto mode off meanwhile.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1500);
                    if (!AutoGoOn) return;
                    TaskReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                    {
                        // Any player still referenced is stopped and released first, so playback
                        // and recording do not run at the same time.
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        Recording();
                    }));
                });
            }
        }

        /// <summary>
        /// Starting auto mode plays the model audio. From then on the cycle is: playback ends, a
        /// 1.5 s wait, a recording, a score, then DealWithAutoGoon either moves on or records
        /// again.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            PlayAudio();
        }

        RelayCommand<string> _LastOneCommand;
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ??
                    (_LastOneCommand = new RelayCommand<string>(s =>
                    {
                        // On the first question there is nothing to go back to. Otherwise this
                        // instance is disposed before the navigation message goes out, so it
                        // receives no further messages.
                        if (CurIndex == 0) return;
                        AutoGoOn = false;
                        Dispose();
                        Messenger.Default.Send(new ExamQuestionNavigate(), "FirstPlayChangeIndexMessageAction");
                    }));
            }
        }

        RelayCommand<string> _NextOneCommand;
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ??
                    (_NextOneCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;
                        // On the last item, GlobalUser.DoneScore is set to OralSecurity before
                        // moving on.
                        if (IsLatestItem)
                        {
                            GlobalUser.DoneScore = ScoreType.OralSecurity;
                        }
                        PlayNextOne();
                    }));
            }
        }

        void PlayNextOne()
        {
            // Disposes this instance, then asks for the next question with AutoNext set. Both
            // NextOneCommand and DealWithAutoGoon use this path.
            Dispose();
            ExamQuestionNavigate examQuestionNavigate = new ExamQuestionNavigate();
            examQuestionNavigate.AutoNext = true;
            Messenger.Default.Send(examQuestionNavigate, "FristPlayChangeIndexMessageAction");
        }

        RelayCommand<string> _OpenList;
        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ??
                    (_OpenList = new RelayCommand<string>(s =>
                    {
                        // Unlike the previous and next commands, opening the list sends a plain
                        // navigation message without AutoNext and does not dispose this instance.
                        AutoGoOn = false;
                        Messenger.Default.Send(new ExamQuestionNavigate(), "FristPlayChangeIndexMessageAction");
                    }));
            }
        }

        RelayCommand<string> _PlayLastAudioCommand;
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return _PlayLastAudioCommand ??
                    (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                    {
                        // One button acts on whatever is active. An ongoing recording is abandoned
                        // first and the panels go back to idle. Then a playing model audio is
                        // stopped, or else a playing network clip is stopped. Only when neither is
                        // playing does the last recorded answer start from LastAudioUrl.
                        AutoGoOn = false;
                        if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
                        {
                            GlobalUser.Recorder?.Stop();
                            GlobalUser.Recorder = null;
                            TxtPlayingTime = PlayTime = 0;
                            _dTimer?.Stop();
                            RecordingEnable = false;
                            RecordPanle = Visibility.Visible;
                            StopRecordPanle = Visibility.Collapsed;
                        }
                        if (GlobalUser.WavePlayer?.PlaybackState == NAudio.Wave.PlaybackState.Playing)
                        {
                            GlobalUser.WavePlayer?.Stop();
                            GlobalUser.WavePlayer = null;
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
                            PlayBestOrLastAudio(LastAudioUrl, LastPlayType.LastAudio.ToString());
                        }
                    }));
            }
        }

        RelayCommand<string> _OnWordClick;
        public RelayCommand<string> OnWordClick
        {
            get
            {
                return _OnWordClick ??
                    (_OnWordClick = new RelayCommand<string>(wordDetail =>
                    {
                        // WordDetail is set only for words that received a score, so clicks on
                        // unscored words send nothing and return here.
                        if (string.IsNullOrEmpty(wordDetail)) return;

                        var fields = wordDetail.Split(r_spliteSymbol);
                        if (fields.Count() < 2) return;
                        var englishWord = ConvertHelper.TrimEndPunctuation(fields[0]);
                        // An unparsable score leaves 0 and is dropped by the threshold check. The
                        // "#" format rounds to a whole number, so 85.4 shows as "85".
                        double.TryParse(fields[1], out double score);
                        if (score < r_minScore) return;
                        var displayScore = score.ToString("#");

                        // Only words made of ASCII letters, apostrophes and the characters from
                        // ',' to '.' (comma, hyphen, full stop) get a translation popup. Words
                        // with digits or Chinese text stop here.
                        var regex = new Regex(@"^[A-Za-z,-.']+$");
                        if (!regex.IsMatch(englishWord)) return;

                        // The popup receives the trimmed word and the rounded score through the
                        // "ShowTransLatePopup" message.
                        Messenger.Default.Send(new TransLateHub(englishWord, displayScore), "ShowTransLatePopup");
                    }));
            }
        }

        RelayCommand<string> _ChineseMouseEnterCommon;
        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                return _ChineseMouseEnterCommon ??
                    (_ChineseMouseEnterCommon = new RelayCommand<string>(s =>
                    {
                        ChineseMouseEnter();
                    }));
            }
        }

        RelayCommand<string> _ChineseMouseLeaveCommon;
        public RelayCommand<string> ChineseMouseLeaveCommon
        {
            get
            {
                return _ChineseMouseLeaveCommon ??
                    (_ChineseMouseLeaveCommon = new RelayCommand<string>(s =>
                    {
                        ChineseMouseLeave();
                    }));
            }
        }

        void ChineseMouseEnter()
        {
            // While the answer reminder plays, the tips keep the selected color, so hover changes
            // are ignored.
            if (m_chineseBlock) return;
            TipsForeGround = m_selectedTipsForeground;
        }

        void ChineseMouseLeave()
        {
            if (m_chineseBlock) return;
            TipsForeGround = m_normalTipsForeground;
        }

        RelayCommand<string> _AnswerReminderCommand;
        public RelayCommand<string> AnswerReminderCommand
        {
            get
            {
                return _AnswerReminderCommand ??
                    (_AnswerReminderCommand = new RelayCommand<string>(s =>
                    {
                        // Clicks within 0.6 s are ignored, and so are clicks during a recording.
                        // The click time updates only when a click is accepted.
                        if (m_playTipsClickTime.AddSeconds(0.6) > DateTime.Now) return;
                        if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording) return;
                        m_playTipsClickTime = DateTime.Now;
                        AutoGoOn = false;
                        // The English text is replaced by the tips and the hover lock is set
                        // before PlayAudio runs. If model audio is already playing, PlayAudio
                        // stops it and undoes these settings instead.
                        MainEnglishContentVisible = Visibility.Hidden;
                        PlayTipsVisible = Visibility.Visible;
                        TipsForeGround = m_selectedTipsForeground;
                        m_chineseBlock = true;
                        PlayAudio();
                    }));
            }
        }
        #endregion

        void BindQsItemInfo()
        {
            PlayTime = TxtPlayingTime = 0;

            // The limit is counted in 100 ms ticks and includes 50 percent extra time. An answer
            // time of 20 s gives 20 × 10 × 1.5 = 300 ticks, or 30 s. The limit is capped at 600
            // ticks (60 s), so 50 s gives 750 ticks, which is cut to 600.
            int time = (int)(PaperInfoItem.items[0].item_answer_second * 10 * 1.5);
            time = Math.Min(time, 600);
            TotalTime = TxtTotalTime = time;
            _Recording = RecordState.UnRecord;
            // During construction m_isFirstLoad is true and m_playScoreAudio is false. The status
            // check run by this redraw therefore sets only the tips and the history visibility; it
            // plays no clip and starts no auto step.
            RefreshQuestionContent();
            m_questionContentAudio = PaperInfoItem.items[0].source_content;
            ChineseTranslation = PaperInfoItem.items[0].zh_translation;

        }

        void AutoPlayAudio()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(WaitForFirstPlayAudio);
                TaskReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                {
                    PlayAudio();
                }));
            });
        }

        void RefreshQuestionContent()
        {
            // With a stored result, BindHistory shows its score and draws the colored passage.
            // Without one, GenerateTextHub finds no word scores and draws every word transparent.
            if (HistoryItem != null)
            {
                BindHistory();
            }
            else
            {
                GenerateTextHub();
            }
        }

        void GenerateTextHub()
        {
            // Loads the stored word scores first. With no HistoryItem, the queue is not refilled.
            GetWordColorPairs(HistoryItem);
            var predsHubs = new List<PredsHub>();
            var predList = new List<Preds>();
            // Splitting on single whitespace characters means two spaces in a row produce an empty
            // entry. That entry becomes an empty block that never consumes a score.
            string[] words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s",
                RegexOptions.IgnoreCase);
            for (var i = 0; i < words.Count(); i++)
            {
                var key = words[i];
                var remainder = string.Empty;//标点
                if (!string.IsNullOrEmpty(words[i]))
                {
                    // Only the final character is tested, and TrimEnd then strips every trailing
                    // copy of it. "Wait..." becomes "Wait" plus one "." block, while "end.)"
                    // splits off only ")" and keeps "end." as the word.
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        remainder = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }
                var score = string.Empty;
                var wordItem = new Preds
                {
                    Text = words[i],
                    FontWeight = "ExtraLight",
                    TextForeGround = GetWordColor(key, r_transParentColoe, out score)
                };
                // A word passes exactly when it received a color other than transparent, that is,
                // a matching score above the threshold.
                wordItem.Passed = wordItem.TextForeGround != r_transParentColoe;
                if (!string.IsNullOrEmpty(score)) wordItem.WordDetail = string.Format("{0}{1}{2}", words[i], r_spliteSymbol, score);
                predList.Add(wordItem);
                if (!string.IsNullOrEmpty(remainder))
                {
                    // Punctuation blocks are marked IsvalidText false so that SetScoreStatus
                    // leaves them out of its counts.
                    predList.Add(new Preds
                    {
                        Text = remainder,
                        FontWeight = "ExtraLight",
                        TextForeGround = "Black",
                        UnderlineThickness = 0,
                        IsvalidText = false
                    });
                }
            }
            predsHubs.Add(new PredsHub { PredList = predList, KeyWord = PaperInfoItem.items[0].item_keyword, KeyWordVisible = Visibility.Collapsed });
            PredsHubs = predsHubs;
            SetScoreStatus(PredsHubs);
        }

        /// <summary>
        /// Used when recording starts. It splits the words the same way but makes every word
        /// transparent, with no score detail and no status check, so realtime feedback fills in
        /// colors from a blank passage.
        /// </summary>
        void GenerateEmptyTextHub()
        {
            var predsHubs = new List<PredsHub>();
            var predList = new List<Preds>();
            string[] words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s",
                RegexOptions.IgnoreCase);
            for (var i = 0; i < words.Count(); i++)
            {
                var key = words[i];
                var remainder = string.Empty;//标点
                if (!string.IsNullOrEmpty(words[i]))
                {
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        remainder = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }
                var wordItem = new Preds
                {
                    Text = words[i],
                    FontWeight = "ExtraLight",
                    TextForeGround = r_transParentColoe,
                };
                predList.Add(wordItem);
                if (!string.IsNullOrEmpty(remainder))
                {
                    predList.Add(new Preds
                    {
                        Text = remainder,
                        FontWeight = "ExtraLight",
                        TextForeGround = "Black",
                        UnderlineThickness = 0,
                        IsvalidText = false
                    });
                }
            }
            predsHubs.Add(new PredsHub { PredList = predList, KeyWord = PaperInfoItem.items[0].item_keyword, KeyWordVisible = Visibility.Collapsed });
            PredsHubs = predsHubs;
        }

        void SetScoreStatus(List<PredsHub> predsHubs)
        {
            // The word blocks lead to one of three outcomes: nothing passed, everything passed, or
            // some passed. In a ten-word passage, zero passed shows the first-attempt tip. Ten
            // passed shows the history area, clears the tip and moves on in auto mode. Seven
            // passed shows the try-again tip and records again in auto mode.
            if (predsHubs == null || !(predsHubs.Count > 0))
            {
                History = Visibility.Hidden;
                ReciteStatusTipsText = r_reciteThePredTips;
                return;
            }
            // This flag is true when no scorable word has passed, meaning nothing has been recited
            // yet or every word scored at or below the minimum. In that case the first-attempt tip
            // is shown.
            var nonePassed = !PredsHubs.Exists(h => h.PredList.Count(p => p.IsvalidText && p.Passed) > 0);
            if (nonePassed)
            {
                PlayScoreAudioPrepare(false);
                History = Visibility.Hidden;
                ReciteStatusTipsText = r_reciteThePredTips;
                DealWithAutoGoon(false);
                return;
            }
            // True when no scorable word failed. Since the previous check found at least one pass,
            // this means every scorable word passed.
            var passed = !PredsHubs.Exists(h => h.PredList.Exists(p => p.IsvalidText && !p.Passed));
            if (passed)
            {
                PlayScoreAudioPrepare(true);
                History = Visibility.Visible;
                ReciteStatusTipsText = string.Empty;
                DealWithAutoGoon(true);
                return;
            }
            // For a mixed result, DealWithAutoGoon(false) records again in auto mode, and the
            // encouragement clip plays for a score of 0.
            DealWithAutoGoon(false);
            PlayScoreAudioPrepare(false);
            History = Visibility.Hidden;
            ReciteStatusTipsText = r_thinkThinkTips;
        }

        void PlayScoreAudioPrepare(bool hasRecited)
        {
            // Plays at most once per score, because the flag is cleared before playing. Only 0 or
            // 100 is passed on, so this path plays either the lowest or the highest encouragement
            // clip.
            if (!m_playScoreAudio) return;
            m_playScoreAudio = false;
            PlayScoreAudio(hasRecited ? 100 : 0);
        }

        string GetWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            if (string.IsNullOrEmpty(word)) return defaultColor;
            if (!(m_wordColoePairs.Count > 0)) return defaultColor;
            var pair = m_wordColoePairs.Peek();
            word = Regex.Replace(word, @"\s|\p{P}", "", RegexOptions.IgnoreCase);
            var thisWord = Regex.Replace(pair.Item1, @"\s|\p{P}", "", RegexOptions.IgnoreCase);
            if (thisWord.ToLower().Trim() == word.ToLower().Trim())
            {
                m_wordColoePairs.Dequeue();
                score = pair.Item3;
                return pair.Item2;
            }
            return defaultColor;
        }

        void GetWordColorPairs(Exam_Attend_Result_Item syncScoreDetailItem)
        {
            // Reads the per-word overall scores from the stored score JSON: the result's words
            // node is turned back into text and parsed again as a list. A null item leaves the
            // queue as it was; otherwise the queue is cleared before it is refilled.
            if (syncScoreDetailItem == null) return;
            if (m_wordColoePairs == null) m_wordColoePairs = new Queue<Tuple<string, string, string>>();
            m_wordColoePairs.Clear();

            string json = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result).result.words.ToString();
            var response = JsonHelper.FromJson<List<WordsItem>>(json);
            if (response == null) return;
            for (int j = 0; j < response.Count; j++)
            {
                float score = response[j].scores.overall;
                // Scores at or below 20 map to transparent, and higher scores get a color from
                // ConvertNumberToColor. The score text keeps the float's default formatting, such
                // as "85.5", which OnWordClick later parses.
                string color = score <= r_minScore ? r_transParentColoe : ConvertHelper.ConvertNumberToColor(score);
                m_wordColoePairs.Enqueue(new Tuple<string, string, string>(response[j].word, color, score.ToString()));
            }
        }

        /// <summary>
        /// 绑定用户得分
        /// </summary>
        /// <param name="msg"></param>
        void BindUserScoreBox(SyncScoreCallbckMessage msg)
        {
            try
            {
                // Stops the answer timer, so the tenth-second count ends when the result arrives.
                _dTimer?.Stop();

                if (msg != null)
                {
                    // Shows the raw overall score and arms the one-shot encouragement flag, which
                    // the redraw triggered by RefreshHistory consumes next. Errors here, such as a
                    // message without a result, are logged instead of propagating.
                    LastScore = msg.ScoreResult.result.overall.ToString();
                    TxtPlayingTime = PlayTime = 0;
                    FlickerVisibility = Visibility.Visible;
                    //loop播放录音鼓励
                    m_playScoreAudio = true;
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("UI线程加载错误", ex);
            }
        }

        /// <summary>
        /// 自动跳到下一题或者自动播放
        /// </summary>
        /// <param name="hasPased"></param>
        void DealWithAutoGoon(bool hasPased)
        {
            // Before the first score callback nothing happens, so drawing a stored result on load
            // has no side effects.
            if (m_isFirstLoad)
            {
                return;
            }
            FlickerVisibility = Visibility.Collapsed;
            if (AutoGoOn)
            {
                // On the last item, auto mode simply ends.
                if (IsLatestItem)
                {//最后一题
                    AutoGoOn = false;
                }
                else
                {
                    // After 1.5 s, and only if auto mode is still on, a full pass goes to the next
                    // question and any other result starts another recording. Both run on the UI
                    // thread.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1500);
                        if (!AutoGoOn) return;
                        TaskReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                        {
                            if (hasPased)
                            {
                                PlayNextOne();
                            }
                            else
                            {
                                Recording();
                            }
                        }));
                    });
                }
            }
        }

        void BindHistory()
        {
            if (HistoryItem == null) return;
            if (HistoryItem != null)
            {
                // exam_score is stored as a fraction and truncated after scaling, so 0.876 becomes
                // 87. RefreshHistory stores overall / 100, so an overall of 87.6 first shows as
                // "87.6" from BindUserScoreBox and then as "87" here.
                LastScore = ((int)(HistoryItem.exam_score.GetValueOrDefault() * 100)).ToString();
                LastAudioUrl = HistoryItem.user_answer;

                // Redraws the passage from the stored result, which also runs the status check.
                GenerateTextHub();
            }
            // Resets both speaker buttons to idle and shows the English text again.
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;

            MainEnglishContentVisible = Visibility.Visible;
            PlayTipsVisible = Visibility.Hidden;
        }

        private void DTimerOnTick(object sender, EventArgs e)
        {
            // If answering has stopped globally, the timer is stopped and dropped. After this, the
            // later calls to _dTimer in this class allow for it being null.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }

            // With TotalTime 300, the count runs from 0 up to 300, about 30 s. The tick that finds
            // PlayTime at 300 calls CleanUp instead of counting further.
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

        void PlayAudio()
        {
            // Acts as a play/stop toggle for the model audio. A running recording is abandoned
            // first: the recorder is dropped, the count reset and the panels returned to idle.
            // Then, if the player is playing, it is stopped and the reminder display undone;
            // otherwise the model audio starts, provided a source exists.
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer?.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                StopPlay3Audio();
                MainEnglishContentVisible = Visibility.Visible;
                PlayTipsVisible = Visibility.Hidden;
                m_chineseBlock = false;
                TipsForeGround = m_normalTipsForeground;
            }
            else if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
            }
        }

        void PlayFirstAudio(string AudioStr)
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            if (GlobalUser.WavePlayer?.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                if (QsIndex == 0)
                {//重置播放状态
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    StopPlay3Audio();
                    return;
                }
                else
                {//播放生成音频文件时进行切换题目播放片段会报异常
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    StopPlay3Audio();
                }
            }
            if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
            }
        }

        /// <summary>
        /// 停止随身听播放
        /// </summary>
        void StopPlay3Audio()
        {
            // The timer is dropped after stopping, so later calls are harmless through the
            // null-conditional.
            _Play3Timer?.Stop();
            _Play3Timer = null;
            Paly3BgLock = false;
            Paly3BgImg = "icon_playing.png";
        }

        void PlayScoreAudio(float Score)
        {
            // Picks the clip by score band: below 60, 60 up to 80, 80 up to 90, and 90 or more.
            // The clips come from the VoiceFile folder under the application base directory. A
            // score of 75 plays encourage002.mp3.
            string fileName = string.Empty;
            if (Score < 60)
            {
                fileName = "encourage001.mp3";
            }
            else if (Score < 80)
            {
                fileName = "encourage002.mp3";
            }
            else if (Score < 90)
            {
                fileName = "encourage003.mp3";
            }
            else
            {
                fileName = "encourage004.mp3";
            }
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"VoiceFile//", fileName));
        }

        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        /// <summary>
        /// 分析评分结果
        /// </summary>
        /// <param name="msg"></param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            //记录本次评分结果
            if (IsLatestItem && HistoryItem == null) Task.Factory.StartNew(() => FinishedTask());
            // The completion call above runs only for the last item's first score, on a background
            // task. Clearing the first-load flag lets DealWithAutoGoon act on this and later
            // results. BindUserScoreBox runs synchronously on the UI thread before RefreshHistory,
            // so the encouragement flag is armed before the redraw reads it.
            m_isFirstLoad = false;
            TaskReciteTheTextView.Dispatcher.Invoke(new Action(() => BindUserScoreBox(msg)));
            //直接本地获取数据
            RefreshHistory(msg);
        }

        /// <summary>
        /// 刷新历史记录
        /// </summary>
        void RefreshHistory(SyncScoreCallbckMessage curScoreDetail)
        {
            //刷新localbll,只需刷新答题页数据
            var questionID = GlobalUser.SelectPaperInfo.paper_detail
                        ?.FirstOrDefault(d => d.info.Exists(i => i.info_id == PaperInfoItem.info_id))?.qs_id;
            //添加到localbll
            SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(curScoreDetail, PaperInfoItem.items[0].item_id, questionID, 100);
            //绑定历史记录
            if (HistoryItem == null)
            {
                // questionID is the qs_id of the paper detail whose info list holds this item's
                // info_id, or null if none does. On the first score, the record is looked up by
                // qs_id and item_id. If nothing matches, HistoryItem stays null and BindHistory
                // returns without redrawing.
                HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault(e =>
                                e.qs_id == questionID && e.item_id == PaperInfoItem.items[0].item_id);
            }
            else
            {
                // Later scores update the record in place. An overall of 85 is stored as 0.85, and
                // the JSON is rewritten so that GetWordColorPairs reads the new word scores.
                HistoryItem.exam_score = (curScoreDetail.ScoreResult.result.overall / 100f);
                HistoryItem.user_answer = curScoreDetail.ScoreResult.audioUrl;
                HistoryItem.score_result = JsonHelper.ToJson(curScoreDetail.ScoreResult);
            }
            // Redraws the score, the audio link and the colored passage from the updated record.
            BindHistory();
        }

        /// <summary>
        /// 更新答案
        /// </summary>
        void UpdateAnswer()
        {
            // Called by Recording before PlayRecorder1, so the scoring request is sent before the
            // recorder starts. The request carries _waveFileName as the audio file.
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;//stop面板
            //提交评分
            SubmitRecordModel item = new SubmitRecordModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = PaperInfoItem.items[0].item_id,
                item_score = 100,
                exam_score = 0  /*  提交时自己计算的分数 */,
                user_answer = "",
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(PaperInfoItem.items[0].answers[0].answer_content)),
                item_answer_type = 2,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = 1,
                score_type = 1
            };

            // tagUrl routes the final result back to OnScoreCallback. The item counts out of 100
            // with the score left at 0, and the expected answer is the passage after the two
            // ConvertHelper conversions.
            ExamScoreNavigateMessage message = new ExamScoreNavigateMessage(tagUrl, item,
                _waveFileName, EngineQsType.Narrate, ApiPath.ApiPath.READ);
            //强制开启实时反馈
            message.OnRealTime = true;
            // Realtime feedback is always on here. Its results come back under this instance's
            // realtime token to OnReceiveRealtimeFeedbackResult.
            message.Conversion = 100;
            message.OnRealTimeFeedBack = 1;//实时反馈级别
            message.RealtimeFeedbackMessageToken = m_realtimeFeedbackMessageToken;
            Messenger.Default.Send(message, "ExamScoreRootUrl");
        }

        void OnReceiveRealtimeFeedbackResult(RealtimeFeedbackResult message)
        {
            try
            {
                // Null messages are ignored, and any exception while redrawing is logged so it
                // does not reach the sender.
                if (message == null) return;
                GenerateRealTimeFeedbackTextHub(message);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("实时反馈出错", ex);
            }
        }

        /// <summary>
        /// 生成实时反馈
        /// </summary>
        /// <param name="message"></param>
        void GenerateRealTimeFeedbackTextHub(RealtimeFeedbackResult message)
        {
            // Refills the realtime queue from this message alone, then redraws the whole passage.
            // Unlike GenerateTextHub, it sets no Passed flag and runs no status check, so realtime
            // updates change only colors and scores.
            GenerateRealtimeFeedbackWordColorPairs(message);
            var predsHubs = new List<PredsHub>();
            var predList = new List<Preds>();
            string[] words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s",
                RegexOptions.IgnoreCase);
            for (var i = 0; i < words.Count(); i++)
            {
                var key = words[i];
                var remainder = string.Empty;//标点
                if (!string.IsNullOrEmpty(words[i]))
                {
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        remainder = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }
                var score = string.Empty;
                var wordItem = new Preds
                {
                    Text = words[i],
                    FontWeight = "ExtraLight",
                    TextForeGround = GetRealtimeWordColor(key, r_transParentColoe, out score)
                };
                if (!string.IsNullOrEmpty(score)) wordItem.WordDetail = string.Format("{0}{1}{2}", words[i], r_spliteSymbol, score);
                predList.Add(wordItem);
                if (!string.IsNullOrEmpty(remainder))
                {
                    predList.Add(new Preds
                    {
                        Text = remainder,
                        FontWeight = "ExtraLight",
                        TextForeGround = "Black",
                        UnderlineThickness = 0
                    });
                }
            }
            predsHubs.Add(new PredsHub { PredList = predList, KeyWord = PaperInfoItem.items[0].item_keyword, KeyWordVisible = Visibility.Collapsed });
            PredsHubs = predsHubs;
        }

        void GenerateRealtimeFeedbackWordColorPairs(RealtimeFeedbackResult message)
        {
            if (message == null) return;
            if (m_realtimeWordColoePairs == null) m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();
            m_realtimeWordColoePairs.Clear();
            for (int i = 0; i < message.result.words.Length; i++)
            {
                // Uses each word's pronunciation score, an int, with the same threshold: 20 stays
                // transparent and 21 gets a color.
                int score = message.result.words[i].scores.pronunciation;
                string color = score <= r_minScore ? r_transParentColoe : ConvertHelper.ConvertNumberToColor(score);
                m_realtimeWordColoePairs.Enqueue(new Tuple<string, string, string>(message.result.words[i].word, color, score.ToString()));
            }
        }

        string GetRealtimeWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            // Empty words from repeated whitespace return before anything is dequeued.
            if (string.IsNullOrEmpty(word)) return defaultColor;
            if (!(m_realtimeWordColoePairs.Count > 0)) return defaultColor;
            var pair = m_realtimeWordColoePairs.Dequeue();
            word = Regex.Replace(word, @"\s|\p{P}", "", RegexOptions.IgnoreCase);
            var thisWord = Regex.Replace(pair.Item1, @"\s|\p{P}", "", RegexOptions.IgnoreCase);
            if (thisWord.ToLower().Trim() == word.ToLower().Trim())
            {
                score = pair.Item3;
                return pair.Item2;
            }
            return defaultColor;
        }

        public new void Dispose()
        {
            // Declared with new, so it runs only when called through this type, and base.Dispose
            // runs last. Tokens are unregistered first so no late score or realtime message
            // reaches this instance. Then the temporary wave file is deleted, the view reference
            // dropped, and every word block nulled and cleared.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FristPlayChangeIndexMessageAction");
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FirstPlayChangeIndexMessageAction");
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);
            DeleteTempWavefile();
            TaskReciteTheTextView = null;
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
            // PredsHubs is set to null through the property, so the view is notified of the empty
            // value.
            PredsHubs = null;
            m_realtimeWordColoePairs?.Clear();
            m_realtimeWordColoePairs = null;
            base.Dispose();
        }
    }
}
