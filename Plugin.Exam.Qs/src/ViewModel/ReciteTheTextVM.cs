/*
 * Runs one recite-the-text question page in WPF. It shows the reference passage as a row of word
 * entries, plays the question audio, records the learner reciting it and hands the recording to
 * the scorer through the MVVM Light messenger. Scores come back twice: realtime feedback recolours
 * the words during recording, and a final callback triggers a history request, after which the
 * passage is rebuilt and coloured from the stored result. A word's colour decides whether it
 * counts as recited, and that decides the status tip, the score sound and, in auto mode, whether
 * to go to the next question or record again. Recorder, player and auto mode are shared through
 * GlobalUser, so each start action first stops whatever the other is doing, and Dispose runs
 * before any navigation.
 */
using MELRERO.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.View;
using Plugin.Exam.Qs.View.TransLatePopup;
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
using System.Windows.Threading;
using VoiceRecorder.Audio;
using Plugin.Exam.Qs.UtilityModels;
using Framework.Logging;

namespace Plugin.Exam.Qs.ViewModel
{
    /// <summary>
    /// The page uses the five-argument constructor. The shorter constructors only set up messaging
    /// and the progress timer and leave PaperInfoItem, HistoryItem and the view unset, so every
    /// method that reads them needs the full constructor.
    /// </summary>
    public class ReciteTheTextVM : QsBaseViewModel
    {
        /// <summary>
        /// Every method reads items[0] and its answers[0], so both lists must be non-empty.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        /// Its last entry, when present, supplies the earlier score, the earlier answer audio and
        /// the per-word scores that colour the passage. DoResquestCurItemInfoRefresh replaces it
        /// after each scoring.
        /// </summary>
        private SyncScoreHistoryItem HistoryItem { get; set; }

        /// <summary>
        /// Used for its Dispatcher, so that work started from timer, audio or worker threads
        /// updates bound properties on the UI thread.
        /// </summary>
        private ReciteTheTextView ReciteTheTextView;

        public const string ViewName = "ReciteTheTextView";

        /// <summary>
        /// StopPlay3Audio stops and nulls this timer, so any code that uses it must allow for null.
        /// </summary>
        public DispatcherTimer _Play3Timer { get; set; }




        /// <summary>
        /// 当前播放的音频的次数
        /// </summary>
        private int PalyNumber = 0;

        #region ----------属性-----------

        /// <summary>
        /// The Guid suffix makes the token unique to this instance, so realtime feedback for
        /// another page's recording is never delivered here. UpdateAnswer hands it to the scorer
        /// along with the recording.
        /// </summary>
        private string m_realtimeFeedbackMessageToken;

        private SimpleDialogVM _DialogVm;

        public SimpleDialogVM DialogVm
        {
            get { return _DialogVm; }
            set
            {
                _DialogVm = value;
                RaisePropertyChanged("DialogVm");
            }
        }

        private bool _IsPageEnabled = true;//当前页面要不要监听按键,弹出二级窗口时要置为False

        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }
        

        /// <summary>
        /// Switched between m_normalTipsForeground and m_selectedTipsForeground by mouse hover and
        /// by the answer reminder.
        /// </summary>
        private string _TipsForeGround;

        public string TipsForeGround
        {
            get { return _TipsForeGround; }
            set
            {
                _TipsForeGround = value;
                RaisePropertyChanged("TipsForeGround");
            }
        }
        

        private string _TargetPronText;

        public string TargetPronText
        {
            get { return _TargetPronText; }
            set
            {
                _TargetPronText = value;
                RaisePropertyChanged("TargetPronText");
            }
        }

        private string _MisPronText;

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
        /// Recording progress shown on the page, counted in ticks of the 100 ms timer. It is always
        /// assigned together with PlayTime, so the two stay equal.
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
        /// Recording length in 100 ms ticks, computed by BindQsItemInfo. Recording copies it into
        /// TotalTime before each new attempt.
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
        /// Position text such as "3/10" for question 3 of 10, set once in the full constructor.
        /// </summary>
        private string _SyncTitleIndexStyle;

        public string SyncTitleIndexStyle
        {
            get { return _SyncTitleIndexStyle; }
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged("SyncTitleIndexStyle");
            }
        }

        private string _SyncQsYbContent;

        public string SyncQsYbContent
        {
            get { return _SyncQsYbContent; }
            set
            {
                _SyncQsYbContent = value;
                RaisePropertyChanged("SyncQsYbContent");
            }
        }

        private string _SyncQsZhContent;

        public string SyncQsZhContent
        {
            get { return _SyncQsZhContent; }
            set
            {
                // Some setters skip the notification when the value is unchanged; the others raise
                // it on every assignment.
                if (_SyncQsZhContent == value) return;
                _SyncQsZhContent = value;
                RaisePropertyChanged("SyncQsZhContent");
            }
        }

        private string _SyncQsExEContent;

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

        private string _SyncQsExZContent;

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

        /// <summary>
        /// Image path for the play button. StopPlay3Audio puts back the idle image.
        /// </summary>
        private object _paly3BgImg;

        public object Paly3BgImg
        {
            get { return _paly3BgImg; }
            set
            {
                _paly3BgImg = value;
                RaisePropertyChanged("Paly3BgImg");

            }
        }

        private bool _Paly3BgLock = false;

        public bool Paly3BgLock
        {
            get { return _Paly3BgLock; }
            set
            {
                _Paly3BgLock = value;
                RaisePropertyChanged("Paly3BgLock");
            }
        }

        private object _ChineseBgImg;

        public object ChineseBgImg
        {
            get { return _ChineseBgImg; }
            set
            {
                _ChineseBgImg = value;
                RaisePropertyChanged("ChineseBgImg");
            }
        }

        /// <summary>
        /// Made visible only when every word of the passage has been recited (see SetScoreStatus);
        /// it is hidden otherwise and on load.
        /// </summary>
        private Visibility _History = Visibility.Hidden;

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
        /// Set to the raw overall score when a score callback arrives. BindHistory then replaces it
        /// with the formatted earlier-answer text if a history entry exists.
        /// </summary>
        private string _LastScore;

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
        /// Answer audio from the last history entry. PlayLastAudioCommand plays it through
        /// PlayNetAudio.
        /// </summary>
        private string _LastAudioUrl;

        public string LastAudioUrl
        {
            get { return _LastAudioUrl; }
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged("LastAudioUrl");
            }
        }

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
        /// Made visible when a final score is bound. DealWithAutoGoon collapses it again once the
        /// passage has been re-evaluated.
        /// </summary>
        private Visibility _FlickerVisibility = Visibility.Collapsed;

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
            get
            {
                return _ChineseVisibility;
            }
            set
            {
                if (_ChineseVisibility == value) return;
                _ChineseVisibility = value;
                RaisePropertyChanged("ChineseVisibility");
            }
        }

        /// <summary>
        /// 自动往下翻页
        /// </summary>
        public override bool AutoGoOn
        {
            // Backed by GlobalUser.AutoGoOn, so the mode carries across question pages. Setting it
            // true starts the auto flow at once through StartAutoGoOn. Setting it false only
            // clears the flag; the delayed tasks in OnPlaybackStopped1 and DealWithAutoGoon check
            // it again after their pause and give up.
            get { return GlobalUser.AutoGoOn; }
            set
            {
                if (GlobalUser.AutoGoOn == value) return;
                GlobalUser.AutoGoOn = value;
                RaisePropertyChanged("AutoGoOn");

                if (value == true)
                {
                    StartAutoGoOn();
                }
            }
        }

        
        /// <summary>
        /// Holds the passage as one hub of word entries. Each generator builds a new list and
        /// assigns it, so the binding sees the change; Dispose empties and nulls it.
        /// </summary>
        private List<PredsHub> _PredsHubs;

        public List<PredsHub> PredsHubs
        {
            get { return _PredsHubs; }
            set
            {
                _PredsHubs = value;
                RaisePropertyChanged("PredsHubs");
            }
        }

        private string _ChineseTranslation;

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

        /// <summary>
        /// Chosen by SetScoreStatus from the two tip constants, or cleared when every word has
        /// passed.
        /// </summary>
        private string _ReciteStatusTipsText;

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

        /// <summary>
        /// Toggled as a pair with PlayTipsVisible. The answer reminder hides the English passage
        /// and shows the playing tip; stopping playback reverses both.
        /// </summary>
        private Visibility _MainEnglishContentVisible;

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

        private Visibility _PlayTipsVisible;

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

        private string _EnglishContent;

        public string EnglishContent
        {
            get { return _EnglishContent; }
            set
            {
                _EnglishContent = value;
                RaisePropertyChanged("EnglishContent");
            }
        }

        /// <summary>
        /// The constructor hides this on question 1 and hides NextButtonVisible on the last
        /// question.
        /// </summary>
        private Visibility _LastButtonVisible;

        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set
            {
                _LastButtonVisible = value;
                RaisePropertyChanged("LastButtonVisible");
            }
        }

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

        #endregion

        #region ----------变量----------

        /// <summary>
        /// Set from source_content. While it is empty, PlayAudio and Recording do nothing, so no
        /// attempt can start.
        /// </summary>
        private string m_questionContentAudio = "";
        
        /// <summary>
        /// Token for final score callbacks, made unique to this instance by its Guid. UpdateAnswer
        /// sends it with the recording, and the constructor listens on it.
        /// </summary>
        private string tagUrl = "";
        /// <summary>
        /// Words scoring 20 or less are coloured r_transParentColoe and count as not recited.
        /// OnWordClick separately ignores scores under 20.
        /// </summary>
        private readonly int r_minScore = 20;
        /// <summary>
        /// Marks a word as not recited. Passed is true exactly when a word's colour differs from
        /// this value.
        /// </summary>
        private readonly string r_transParentColoe = "#FF010101";
        private readonly string r_reciteThePredTips = "背出红色单词就可以评测啦~";
        private readonly string r_thinkThinkTips = "你已经记得大多数单词了，再想改进，再仔细看一次吧~";

        /// <summary>
        /// Armed by BindUserScoreBox when a final score arrives and consumed by
        /// PlayScoreAudioPrepare. The score sound therefore plays once per scoring and not when the
        /// page first loads.
        /// </summary>
        private bool m_playScoreAudio = false;//播放分数

        /// <summary>
        /// Stays true until the first score callback. While it is true, DealWithAutoGoon never
        /// treats the passage as passed, so a page opened with a fully recited history does not
        /// jump straight to the next question.
        /// </summary>
        private bool m_isFirstLoad = true;
        private string m_normalTipsForeground = "#FFB5B5B5";
        private string m_selectedTipsForeground = "#eb0049";
        /// <summary>
        /// Set while the answer reminder plays, so that hovering does not change the tip colour.
        /// PlayAudio and OnPlaybackStopped1 clear it when that playback stops.
        /// </summary>
        private bool m_chineseBlock = false;
        /// <summary>
        /// Time of the last accepted answer-reminder click, used for its 0.6 s debounce.
        /// </summary>
        private DateTime m_playTipsClickTime = DateTime.Now;

        /// <summary>
        /// These are placeholders until GenerateDialogVM replaces both with configured dialogs.
        /// </summary>
        private SimpleDialogVM HelpDialog = new SimpleDialogVM();
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// Time of the last accepted keyboard command, used for the 500 ms debounce in
        /// OnInputEventReceived.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;
        /// <summary>
        /// Joins a word and its score in Preds.WordDetail, for example "world&amp;85"; OnWordClick
        /// splits it again.
        /// </summary>
        private readonly char r_spliteSymbol = '&';
        #endregion


        #region -------构造---------
        public ReciteTheTextVM()
        {
            // Both tokens get a fresh Guid, so messages addressed to this page instance reach no
            // other instance.
            tagUrl = $"ReciteWord-QsItem-{Guid.NewGuid()}";
            m_realtimeFeedbackMessageToken = RealtimeFeedbackTokenPrefix + Guid.NewGuid().ToString();

            // Registrations for this instance are cleared first, leaving only the three
            // subscriptions made below.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ReleasePageToken);
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, PageAudioToken);

            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));
            // A string sent on ReleasePageToken disposes this instance, whatever its content.
            Messenger.Default.Register<string>(this, ReleasePageToken, message => Dispose());
            Messenger.Default.Register<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken, message => OnReceiveRealtimeFeedbackResult(message));

        }

        /// <summary>
        /// 这个构造由页面进行初始化
        /// </summary>
        /// <param name="qsIndex"></param>
        /// <param name="qsCount"></param>
        public ReciteTheTextVM(int qsIndex, int qsCount) : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
            // The progress timer ticks every 100 ms and is not started here. Each tick advances
            // PlayTime by one, so TotalTime is counted in tenths of a second.
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }
        /// <summary>
        /// Sets up the page for the question: navigation buttons, the passage text, and, through
        /// BindQsItemInfo, the timing, the audio source and the first colouring from history.
        /// GenerateDialogVM runs last and replaces the placeholder dialogs.
        /// </summary>
        public ReciteTheTextVM(Paper_InfoItem paperInfoItem, SyncScoreHistoryItem historyItem, ReciteTheTextView wordView, int qsIndex, int qsCount)
            : this(qsIndex, qsCount)
        {
            TipsForeGround = m_normalTipsForeground;
            MainEnglishContentVisible = Visibility.Visible;
            PlayTipsVisible = Visibility.Hidden;

            PaperInfoItem = paperInfoItem;
            HistoryItem = historyItem;
            SyncTitleIndexStyle = $"{qsIndex}/{qsCount}";
            NextButtonVisible = LastButtonVisible = Visibility.Visible;
            // qsIndex is 1-based here. The back button is hidden on question 1 and the next button
            // on question qsCount, so with a single question both are hidden.
            if (qsIndex == 1)
            {
                LastButtonVisible = Visibility.Hidden;
            }
            if (qsIndex == qsCount)
            {
                NextButtonVisible = Visibility.Hidden;
            }

            ReciteTheTextView = wordView;


            History = Visibility.Hidden;
            // Throws if the question has no item or no answer.
            EnglishContent = PaperInfoItem.items[0].answers[0].answer_content;

            Paly3BgImg = "Images/ReciteTheText/btn_play.png";
            BindQsItemInfo();
            GenerateDialogVM();
        }

        /// <summary>
        /// Builds the help and restart dialogs once. The open-dialog commands show them by
        /// assigning DialogVm and disabling page input until a button handler turns it back on.
        /// </summary>
        private void GenerateDialogVM()
        {
            HelpDialog = new SimpleDialogVM
            {
                TitleText = "键盘快捷操作说明",
                DialogConfirmContent = "知道了",
                ContentList = new List<string>
                {
                     "空格键：播放和停止录音键",
                     "左右方向键 ← →: 切换题目"
                },
                CancelButtonVisible = Visibility.Collapsed,
                ConfirmAction = new Action(HelpDialogConfirmAction)
            };
            RestartDialog = new SimpleDialogVM
            {
                TitleText = "确定重考?",
                DialogConfirmContent = "确定",
                DialogCancleContent = "取消",
                ContentList = new List<string>
                {
                     "重考会清除此次做题记录"
                },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = new Action(RestartDialogCancelAction),
                ConfirmAction = new Action(RestartDialogConfirmAction)
            };

        }

        #region -----窗口的二级弹窗
        private void HelpDialogConfirmAction()
        {
            //二级弹窗确定
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }
        /// <summary>
        /// Disposes before sending the restart message, so this page drops its subscriptions and
        /// word lists first.
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            //二级弹窗确定
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            this.Dispose();
            Messenger.Default.Send<bool>(true, "ReciteWordRestart");
        }
        private void RestartDialogCancelAction()
        {
            //二级弹窗取消
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }
        #endregion




        /// <summary>
        /// 键盘按键输入信号接收响应方法
        /// </summary>
        /// <param name="message"></param>
        private void OnInputEventReceived(string message)
        {
            // Presses within 500 ms of the last accepted one are dropped. Only accepted presses
            // move the timestamp, so a held key fires at most about twice a second.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now) return;
            m_lastPressKeyTime = DateTime.Now;
            // Commands run synchronously on the view's dispatcher because they change bound
            // properties.
            ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
            {
                ExcuteKeyboardInputCommend(message);
            }));

        }

        /// <summary>
        /// 执行复述键盘操作
        /// </summary>
        /// <param name="message"></param>
        private void ExcuteKeyboardInputCommend(string message)
        {

            // Maps the three keyboard tokens to the same commands the buttons use, so each one
            // also turns auto mode off. Other tokens are ignored.
            switch (message)
            {
                case KeyboardMessageToken.PLAY:
                    RecordingCommand.Execute(string.Empty);
                    break;
                case KeyboardMessageToken.RIGHT:
                    NextOneCommand.Execute(string.Empty);
                    break;
                case KeyboardMessageToken.LEFT:
                    LastOneCommand.Execute(string.Empty);
                    break;
            }
        }
        #endregion


        #region ----------命令------------

        private RelayCommand<string> _OperationInputCommand;

        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand
                    ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived));
            }
        }

        private RelayCommand<string> _PlayAudioCommand;

        /// <summary>
        /// 播放或者停止1-1音频
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            // Play triggered by the user turns auto mode off first, so no pending automatic step
            // follows it.
            get { return _PlayAudioCommand ?? (_PlayAudioCommand = new RelayCommand<string>(s => { AutoGoOn = false; PlayAudio(); })); }
        }


        private RelayCommand<string> _RecordingCommand;

        /// <summary>
        /// 开始停止录音
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get { return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s => { AutoGoOn = false; Recording(); })); }
        }
        /// <summary>
        /// Works as a three-state toggle. While recording, it stops and sets the progress to full.
        /// If the progress is already full, it only resets it to zero. Otherwise it starts a new
        /// attempt. After a stop, one press clears the bar and the next press records again; with
        /// no question audio, nothing starts.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                // Setting PlayTime to TotalTime makes the next call take the reset branch instead
                // of starting another recording at once.
                PlayTime = TxtPlayingTime = TotalTime;
            }
            else if (PlayTime >= TotalTime)
            {
                PlayTime = TxtPlayingTime = 0;
            }
            else
            {
                if (string.IsNullOrEmpty(m_questionContentAudio))
                    return;
                // Clears all colouring, so realtime feedback paints the passage from scratch.
                GenerateEmptyTextHub();
                TotalTime = TxtTotalTime;
                PlayTime = TxtPlayingTime = 0;
                // The answer message is sent as recording starts, with score 0 and an empty
                // answer. Scoring then arrives as realtime feedback on
                // m_realtimeFeedbackMessageToken, and the final result arrives through tagUrl.
                // It is sent before the panels switch, because UpdateAnswer resets them.
                UpdateAnswer();
                RecordPanle = Visibility.Collapsed;
                StopRecordPanle = Visibility.Visible;
                // Any play-button state is reset before the recorder starts.
                StopPlay3Audio();
                PlayRecorder1();
                RecordingEnable = true;

            }
        }

        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
        }



        /// <summary>
        /// Runs when question audio playback ends. The reminder state is undone on the UI thread,
        /// and in auto mode recording starts 1.5 s later unless auto mode was switched off in the
        /// meantime.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
            {
                m_chineseBlock = false;
                TipsForeGround = m_normalTipsForeground;
                MainEnglishContentVisible = Visibility.Visible;
                PlayTipsVisible = Visibility.Hidden;
            }));
            base.OnPlaybackStopped1(sender, e);
            if (AutoGoOn)
            {
                //如果是自动播放，则继续播放
                Task.Factory.StartNew(() =>
                {
                    // The pause runs on a worker thread. The auto flag is checked again afterwards
                    // because any user command may have cleared it.
                    Thread.Sleep(1500);
                    if (!AutoGoOn) return;

                    ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                    {
                        // The finished player is released before Recording, so
                        // GlobalUser.WavePlayer is null when the recording starts.
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        Recording();
                    }));
                });
            }


        }


        /// <summary>
        /// Entered when AutoGoOn becomes true. The auto flow begins by recording, and after scoring
        /// DealWithAutoGoon decides whether to continue.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();

            Recording();
        }

        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> LastOneCommand
        {
            // Does nothing on the first question (CurIndex 0). Otherwise it disposes this page
            // before asking the host to switch, and unlike PlayNextOne it sends the navigate
            // message without AutoNext set.
            get { return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s => { if (CurIndex == 0) return; AutoGoOn = false; Dispose(); Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), "ExamQuestionSwitch"); })); }
        }

        private RelayCommand<string> _NextOneCommand;

        /// <summary>
        /// 播放下一题
        /// </summary>
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                // Turns auto mode off, then does nothing on the last question.
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(
                                              s => { AutoGoOn = false; if (IsLatestItem) { return; } PlayNextOne(); }
                                          ));
            }
        }

        /// <summary>
        /// Shared by the next command and by auto mode. Disposing first drops the subscriptions
        /// before the host switches questions.
        /// </summary>
        private void PlayNextOne()
        {
            this.Dispose();
            Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate() { AutoNext = true }, "ExamQuestionSwitch");
        }


        private RelayCommand<string> _OpenList;


        /// <summary>
        /// 显示输题列表
        /// </summary>
        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ??
                    (_OpenList = new RelayCommand<string>(s => { AutoGoOn = false; Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), "ExamQuestionList"); }));
            }
        }

        private RelayCommand<string> _PlayLastAudioCommand;

        /// <summary>
        /// 播放上次作答音频
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                // Stops any recording and discards its progress, then toggles playback. If
                // question audio is playing, it is stopped. Otherwise the earlier answer audio
                // starts if PlayNetAudio is idle, or is stopped if it is already playing.
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
                    {
                        GlobalUser.Recorder?.Stop();
                        GlobalUser.Recorder = null;
                        PlayTime = TxtPlayingTime = 0;
                        _dTimer?.Stop();
                        RecordingEnable = false;
                        RecordPanle = Visibility.Visible;
                        StopRecordPanle = Visibility.Collapsed;
                    }

                    if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        StopPlay3Audio();
                    }
                    else
                    {
                        // Swapping the two visibilities shows the playing icon while the earlier
                        // answer plays.
                        if (PlayNetAudio.Instance.Stoped)
                        {
                            PlayLastBugle = Visibility.Collapsed;
                            PlayingLastBugle = Visibility.Visible;
                            PlayBestOrLastAudio(LastAudioUrl);

                        }
                        else
                        {
                            PlayNetAudio.Instance.StopPlayback();
                        }
                    }
                }));
            }
        }



        private RelayCommand<string> _OnWordClick;

        /// <summary>
        /// 单词被点击
        /// </summary>
        public RelayCommand<string> OnWordClick
        {
            get
            {
                // Handles clicks on a scored word. WordDetail must hold "word&score"; the score
                // must be at least 20 and the trimmed word letters only before it is sent for
                // translation. For "world&85" the score is sent as "85.0", while "world&10" and
                // "don't&90" send nothing.
                return _OnWordClick ?? (_OnWordClick = new RelayCommand<string>(
                          wordDetail =>
                          {
                              if (string.IsNullOrEmpty(wordDetail)) return;

                              var words = wordDetail.Split(new[] { r_spliteSymbol });

                              if (words.Count() < 2) return; //防止这个错误：System.IndexOutOfRangeException: Index was outside the bounds of the array
                              var word = words[0].TrimEndPunctuation();
                              // A score that fails to parse stays 0 and is rejected by the next
                              // check.
                              double.TryParse(words[1],out double scoreD);

                              if (scoreD < r_minScore)
                                  return;
                              var score = scoreD.ToString("0.0");

                              //全部是英语字符才可以翻译
                              Regex r = new Regex("^[A-Za-z]+$");
                              if (false == r.IsMatch(word))
                                  return;

                              Messenger.Default.Send<TransLateHub>(new TransLateHub(word, score), "TransLateActivated");
                          }));
            }
        }


        private RelayCommand<string> _ChineseMouseEnterCommon;

        /// <summary>
        /// 鼠标进入中文区域
        /// </summary>
        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get { return _ChineseMouseEnterCommon ?? (_ChineseMouseEnterCommon = new RelayCommand<string>(s => { ChineseMouseEnter(); })); }
        }
        /// <summary>
        /// The hover highlight is suppressed while the answer reminder holds the tip colour.
        /// </summary>
        private void ChineseMouseEnter()
        {
            if (m_chineseBlock) return;
            TipsForeGround = m_selectedTipsForeground;
        }


        private RelayCommand<string> _ChineseMouseLeaveCommon;

        /// <summary>
        /// 鼠标离开中文区域
        /// </summary>
        public RelayCommand<string> ChineseMouseLeaveCommon
        {
            get { return _ChineseMouseLeaveCommon ?? (_ChineseMouseLeaveCommon = new RelayCommand<string>(s => { ChineseMouseLeave(); })); }
        }
        private void ChineseMouseLeave()
        {
            if (m_chineseBlock) return;
            TipsForeGround = m_normalTipsForeground;
        }


        private RelayCommand<string> _AnswerReminderCommand;

        /// <summary>
        /// 提示答案命令
        /// </summary>
        public RelayCommand<string> AnswerReminderCommand
        {
            get
            {
                return _AnswerReminderCommand ?? (_AnswerReminderCommand = new RelayCommand<string>(
                    s =>
                    {
                        // Clicks within 0.6 s of the last accepted one, and clicks during
                        // recording, are ignored.
                        if (m_playTipsClickTime.AddSeconds(0.6) > DateTime.Now) return;
                        if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording) return;
                        m_playTipsClickTime = DateTime.Now;

                        AutoGoOn = false;
                        
                        // Hides the passage, shows the playing tip and locks the tip colour.
                        // Because PlayAudio toggles, a click while question audio is already
                        // playing stops it and restores the passage instead.
                        MainEnglishContentVisible = Visibility.Hidden;
                        PlayTipsVisible = Visibility.Visible;

                        TipsForeGround = m_selectedTipsForeground;
                        m_chineseBlock = true;
                        PlayAudio();
                    }));
            }
        }

        private RelayCommand<string> _OpenHelpDialogCommand;
        /// <summary>
        /// 帮助弹窗命令
        /// </summary>
        public RelayCommand<string> OpenHelpDialogCommand
        {
            get
            {
                return _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(
                    s =>
                    {
                        AutoGoOn = false;
                        DialogVm = HelpDialog;
                        // Page input stays disabled until the dialog's button handler sets
                        // IsPageEnabled back.
                        IsPageEnabled = false;
                        DialogVm.DialogVisible = Visibility.Visible;
                    }));
            }
        }

        private RelayCommand<string> _RestartCommand;

        /// <summary>
        /// 重新开始
        /// </summary>
        public RelayCommand<string> RestartCommand
        {
            get
            {
                return _RestartCommand ?? (_RestartCommand = new RelayCommand<string>(
                    s =>
                    {
                        AutoGoOn = false;
                        DialogVm = RestartDialog;
                        IsPageEnabled = false;
                        DialogVm.DialogVisible = Visibility.Visible;
                    }));
            }
        }

        #endregion

        #region ---------方法-------


        /// <summary>
        /// 绑定试题信息
        /// </summary>
        private void BindQsItemInfo()
        {

            PlayTime = TxtPlayingTime = 0;

            // Recording length in 100 ms ticks is the answer time plus half again, capped at 600
            // ticks (60 s). For item_answer_second 20 this gives 20 × 10 × 1.5 = 300 ticks, or 30
            // s; 50 s would give 750 and is capped to 600.
            int recordTicks = (int)(PaperInfoItem.items[0].item_answer_second * 10 * 1.5);
            if (recordTicks > 600)
                recordTicks = 600;
            TotalTime = TxtTotalTime = recordTicks;
            _Recording = RecordState.UnRecord;
            RefreshQuestionContent();
            m_questionContentAudio = PaperInfoItem.items[0].source_content;

            ChineseTranslation = PaperInfoItem.items[0].zh_translation;
        }



        /// <summary>
        /// Waits WaitForFirstPlayAudio on a worker thread, then plays the question audio on the UI
        /// thread.
        /// </summary>
        private void AutoPlayAudio()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(this.WaitForFirstPlayAudio);
                ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                {
                    PlayAudio();
                }));
            });
        }

        /// <summary>
        /// With a history entry, BindHistory fills in the earlier score and audio and calls
        /// GenerateTextHub. Without one, the passage is built directly; on first load the score
        /// queue is empty, so every word comes out uncoloured and the recite tip is shown.
        /// </summary>
        private void RefreshQuestionContent()
        {
            if (HistoryItem.last != null) BindHistory();
            else GenerateTextHub();
        }

        /// <summary>
        /// Builds the passage from the final scores in HistoryItem.last. The reference text is
        /// split on whitespace, one trailing punctuation mark per token becomes a separate dark
        /// entry, and each word takes its colour and score from GetWordColor. It ends with
        /// SetScoreStatus, which drives the tip, the score sound and auto mode.
        /// </summary>
        private void GenerateTextHub()
        {
            GetWordColorPairs(HistoryItem.last);

            List<PredsHub> tmpPredsHubs = new List<PredsHub>();


            List<Preds> tmpPreds = new List<Preds>();
            //以空格切割单词
            var words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s+", RegexOptions.IgnoreCase);



            // Leading or trailing whitespace in the reference text yields empty tokens, which
            // become empty entries in the default colour.
            for (int i = 0; i < words.Count(); i++)
            {
                var word = words[i];
                string punctionWord = string.Empty;
                if (!string.IsNullOrEmpty(words[i]))
                {
                    //去除句尾的标点
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        // TrimEnd removes every repeat of the final mark, but only one copy is
                        // kept. "Wait..." becomes "Wait" plus ".", and "Hi!?" becomes "Hi!" plus
                        // "?".
                        punctionWord = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }

                var score = string.Empty;
                // The untrimmed token is passed for matching, which works because GetWordColor
                // strips everything but letters and digits before comparing.
                Preds itemPrePs = new Preds
                {
                    Text = words[i],
                    FontWeight = "Normal",
                    TextForeGround = GetWordColor(word, r_transParentColoe, out score)
                };

                

                // A word counts as passed exactly when it was matched to a score above 20 and so
                // received a score colour.
                itemPrePs.Passed = itemPrePs.TextForeGround != r_transParentColoe;
                //上划线的事情此处不处理
                if (!string.IsNullOrEmpty(score))
                {
                    // WordDetail is set for every matched word, including those at or below 20, so
                    // OnWordClick applies its own threshold.
                    itemPrePs.WordDetail = $"{words[i]}{r_spliteSymbol}{score}";
                }
                tmpPreds.Add(itemPrePs);
                //标点符号颜色也要做处理
                if (!string.IsNullOrEmpty(punctionWord))
                {
                    // IsvalidText false keeps punctuation out of the passed and not-recited checks
                    // in SetScoreStatus.
                    tmpPreds.Add(new Preds
                    {
                        Text = punctionWord,
                        FontWeight = "Normal",
                        TextForeGround = "#FF2E2E2E",
                        UnderlineThickness = 0,
                        IsvalidText = false
                    });
                }
            }

            tmpPredsHubs.Add(new PredsHub
            {
                PredList = tmpPreds,
                KeyWord = PaperInfoItem.items[0].item_keyword,
                KeyWordVisible = Visibility.Collapsed
            });


            PredsHubs = tmpPredsHubs;
            SetScoreStatus(PredsHubs);
        }

        /// <summary>
        /// Uses the same split as GenerateTextHub, but every word is uncoloured and has no score,
        /// and SetScoreStatus is not called. The tip and auto state therefore stay as they were
        /// while a new attempt records.
        /// </summary>
        private void GenerateEmptyTextHub()
        {
            List<PredsHub> tmpPredsHubs = new List<PredsHub>();

            List<Preds> tmpPreds = new List<Preds>();
            //以空格切割单词
            var words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s+", RegexOptions.IgnoreCase);



            for (int i = 0; i < words.Count(); i++)
            {
                string punctionWord = string.Empty;
                if (!string.IsNullOrEmpty(words[i]))
                {
                    //去除句尾的标点
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        punctionWord = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }

                Preds itemPrePs = new Preds
                {
                    Text = words[i],
                    FontWeight = "Normal",
                    TextForeGround = r_transParentColoe
                };

                //上划线的事情此处不处理
                tmpPreds.Add(itemPrePs);
                //标点符号颜色也要做处理
                if (!string.IsNullOrEmpty(punctionWord))
                {
                    tmpPreds.Add(new Preds
                    {
                        Text = punctionWord,
                        FontWeight = "Normal",
                        TextForeGround = "#FF2E2E2E",
                        UnderlineThickness = 0,
                        IsvalidText = false
                    });
                }
            }

            tmpPredsHubs.Add(new PredsHub
            {
                PredList = tmpPreds,
                KeyWord = PaperInfoItem.items[0].item_keyword,
                KeyWordVisible = Visibility.Collapsed
            });


            PredsHubs = tmpPredsHubs;

        }

        /// <summary>
        /// 处理进度条显示的状态，
        /// 背出试题结果已经显示的状态
        /// 没有背出试题的状态
        /// 为评分等待状态
        /// </summary>
        private void SetScoreStatus(List<PredsHub> predsHubs)
        {
            // An empty passage is treated as nothing recited, without playing a sound or touching
            // auto mode.
            if (predsHubs == null || predsHubs.Count <= 0)
            {
                History = Visibility.Hidden;
                ReciteStatusTipsText = r_reciteThePredTips;
                return;
            }

            // Classifies the valid, non-punctuation words as none passed, all passed, or some
            // passed. With 5 words of which 3 passed, neither check holds and the improve tip is
            // shown. With all 5 passed, the history area appears and the tip is cleared.
            var noneRecited = !PredsHubs.Exists(h => h.PredList.Count(p => p.IsvalidText && p.Passed) > 0);

            if (noneRecited)
            {
                PlayScoreAudioPrepare(false);
                History = Visibility.Hidden;
                ReciteStatusTipsText = r_reciteThePredTips;
                DealWithAutoGoon(false);
                return;
            }

            var allPassed = !PredsHubs.Exists(h => h.PredList.Exists(p => p.IsvalidText && !p.Passed));

            if (allPassed)
            {
                PlayScoreAudioPrepare(true);
                History = Visibility.Visible;
                ReciteStatusTipsText = string.Empty;
                DealWithAutoGoon(true);
            }
            else
            {
                DealWithAutoGoon(false);
                PlayScoreAudioPrepare(false);
                History = Visibility.Hidden;
                ReciteStatusTipsText = r_thinkThinkTips;
            }
        }

        /// <summary>
        /// Plays at most one sound per scoring, because the flag armed in BindUserScoreBox is
        /// cleared before playing. A fully passed passage plays the 100-point sound and anything
        /// less plays the 0-point one.
        /// </summary>
        private void PlayScoreAudioPrepare(bool hasRecited)
        {
            if (m_playScoreAudio == false) return;
            m_playScoreAudio = false;
            PlayScoreAudio(hasRecited ? 100 : 0);
        }

        /// <summary>
        /// Matches passage words to the scored words in order. Only the queue head is compared,
        /// using letters and digits only and ignoring case. On a match the head is dequeued and its
        /// colour and score are returned; otherwise it stays for later words. For queue [Hello:85,
        /// world:10] and "Hello, big world.", Hello is coloured, big gets the default, and world
        /// matches but 10 maps to the default colour with score "10".
        /// </summary>
        private string GetWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;
            if (string.IsNullOrEmpty(word))
                return defaultColor;

            // Once the scores run out, every remaining word is uncoloured.
            if (!(m_wordColoePairs.Count > 0))
                return defaultColor;

            var curWordColorPair = m_wordColoePairs.Peek();

            word = Regex.Replace(word, @"[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
            var curTestWord = Regex.Replace(curWordColorPair.Item1, @"[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);

            if (curTestWord.ToLower().Trim() == word.ToLower().Trim())
            {
                m_wordColoePairs.Dequeue();
                score = curWordColorPair.Item3;
                return curWordColorPair.Item2;
            }

            return defaultColor;
        }

        //单词-颜色序列
        private Queue<Tuple<string, string, string>> m_wordColoePairs = new Queue<Tuple<string, string, string>>();
        /// <summary>
        /// Refills the queue from a stored result. score_result is parsed, its words node is turned
        /// back into text and then parsed again as a word list. A null detail leaves the queue as
        /// it was.
        /// </summary>
        private void GetWordColorPairs(SyncScoreDetailItem syncScoreDetailItem)
        {
            if (null == syncScoreDetailItem) return;

            if (null == m_wordColoePairs)
                m_wordColoePairs = new Queue<Tuple<string, string, string>>();

            m_wordColoePairs.Clear();

            // score_result must contain result.words. A missing part throws here, and nothing in
            // this method catches it.
            string jsonStr = JsonHelper.FromJson<ScoreRoot>(syncScoreDetailItem.score_result).result.words.ToString();
            var words = JsonHelper.FromJson<List<WordsItem>>(jsonStr);

            if (null == words)
                return;

            for (int i = 0; i < words.Count; i++)
            {
                var score = words[i].scores.overall;
                //分数不高于最低分的当作未背出
                var color = score <= r_minScore ? r_transParentColoe : ConvertHelper.ConvertNumberToColor(score);
                m_wordColoePairs.Enqueue(new Tuple<string, string, string>(words[i].word, color, score.ToString()));
            }
        }

        /// <summary>
        /// Runs on the UI thread for each final score. It stops the progress timer, shows the
        /// overall score, resets the progress and arms the one-shot score sound. A null message
        /// only stops the timer, and errors are logged and swallowed.
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage msg)
        {
            try
            {

                _dTimer?.Stop();
                if(msg != null)
                {
                    // Needs msg.ScoreResult.result; if any part is missing, it throws and the
                    // catch below logs it.
                    LastScore = msg.ScoreResult.result.overall.ToString();
                    TxtPlayingTime = PlayTime = 0;
                    FlickerVisibility = Visibility.Visible;
                    m_playScoreAudio = true;
                    ResetAudioButtonStatus();
                }

            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("绑定语音评测结果错误", ex);
            }
        }


        /// <summary>
        /// 自动往下翻页的状态处理。
        /// 调用实现类中的开始自动翻页的动作，
        /// 播放结果的动作
        /// 再判断是否需要往下翻页
        /// </summary>
        /// <param name="hasPased"></param>
        private void DealWithAutoGoon(bool hasPased)
        {
            // Before the first score callback, the passage never counts as passed, so auto mode
            // records again instead of moving on.
            if (m_isFirstLoad)
            {
                hasPased = false;
            }
            FlickerVisibility = Visibility.Collapsed;
            // Auto mode ends on the last question. Otherwise, after 1.5 s and only if auto mode is
            // still on, a passed passage moves to the next question and anything else starts a new
            // recording.
            if (AutoGoOn)
            {
                if (IsLatestItem)
                {
                    AutoGoOn = false;
                }
                else
                {
                    //如果是自动播放，则继续播放
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1500);
                        if (!AutoGoOn) return;
                        ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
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

        /// <summary>
        /// Shows the earlier attempt from HistoryItem.last and rebuilds the coloured passage from
        /// it. The icon and content visibilities are reset even when there is no history entry.
        /// </summary>
        private void BindHistory()
        {
            if (HistoryItem == null) return;
            if (HistoryItem.last != null)
            {
                // For exam_score 87 the text reads "上次作答：87分". It overwrites the raw score set by
                // BindUserScoreBox.
                LastScore = string.Format("上次作答：{0}分", Convert.ToInt32(HistoryItem.last.exam_score));
                LastAudioUrl = HistoryItem.last.user_answer;
                GenerateTextHub();
            }
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;

            MainEnglishContentVisible = Visibility.Visible;
            PlayTipsVisible = Visibility.Hidden;

        }

        /// <summary>
        /// Each 100 ms tick advances the progress by one until it reaches TotalTime; from then on
        /// CleanUp is called instead.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            // The timer stops for good once GlobalUser.DoAnswer is no longer true. It is nulled,
            // so later uses of _dTimer must allow for null.
            if (GlobalUser.DoAnswer != true)
            {
                _dTimer?.Stop();
                _dTimer = null;
            }
            else if (PlayTime >= TotalTime)
            {
                CleanUp();
            }
            else
            {
                PlayTime++;
                TxtPlayingTime = PlayTime;
            }
        }


        /// <summary>
        /// Toggles the question audio. A running recording is stopped and its progress discarded
        /// first. If the player is playing, it is stopped and the reminder state undone; otherwise
        /// playback starts, unless there is no audio source.
        /// </summary>
        private void PlayAudio()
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

            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {

                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                StopPlay3Audio();
                MainEnglishContentVisible = Visibility.Visible;
                PlayTipsVisible = Visibility.Hidden;
                m_chineseBlock = false;
                TipsForeGround = m_normalTipsForeground;
            }
            else
            {
                if (string.IsNullOrEmpty(m_questionContentAudio))
                    return;

                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
            }
        }

        /// <summary>
        /// Like PlayAudio, except that audio already playing is restarted rather than only stopped,
        /// and on QsIndex 0 it is only stopped. The reminder state is not touched.
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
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

            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                if (QsIndex != 0)
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    StopPlay3Audio();
                }
                else
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    StopPlay3Audio();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(m_questionContentAudio))
            {
                PalyNumber++;
                PlayAudio1(m_questionContentAudio, true);
            }
        }

        /// <summary>
        /// 停止第三个音频需要进行高频调用
        /// </summary>
        private void StopPlay3Audio()
        {
            _Play3Timer?.Stop();
            _Play3Timer = null;
            Paly3BgLock = false;
            Paly3BgImg = "Images/ReciteTheText/btn_play.png";
        }

        /// <summary>
        /// Picks the feedback sound by score band: below 60 fail, 60 up to 80 medium, 80 up to 90
        /// good, and 90 or above excellent; for example, 75 plays medium. Its only caller,
        /// PlayScoreAudioPrepare, passes 0 or 100, so the fail and excellent sounds are the ones
        /// played.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string AudioFileName = string.Empty;
            if (Score < 60)
            {
                AudioFileName = @"Sound/fail.mp3";
            }
            else if (Score < 80)
            {
                AudioFileName = @"Sound/medium.mp3";
            }
            else if (Score < 90)
            {
                AudioFileName = @"Sound/good.mp3";
            }
            else
            {
                AudioFileName = @"Sound/excellent.mp3";
            }

            // The path combines the application base directory, the plugin's resource folder and
            // the chosen file.
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Common.GlobalCommon.qsPluginSetting.ExamResourcePath, AudioFileName));
        }
        #endregion

        #region ----webapi的调用部分----
        /// <summary>
        /// Left empty; this page runs its flow from the constructor and the commands.
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        /// <summary>
        /// Runs for each final score received on tagUrl. It marks the first score as received,
        /// binds the score on the UI thread, then requests the item history so the passage is
        /// recoloured from the stored result.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            m_isFirstLoad = false;
            ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
            {
                BindUserScoreBox(msg);
            }));
            RefreshHistory();
        }

        /// <summary>
        /// 重新请求题目的历史结果刷新显示页面
        /// </summary>
        private void RefreshHistory()
        {
            // The request runs on a worker thread. BindHistory then runs on the UI thread whether
            // or not the request succeeded, showing whatever HistoryItem holds at that point.
            Task.Factory.StartNew(DoResquestCurItemInfoRefresh).ContinueWith(Task =>
             {
                 ReciteTheTextView.Dispatcher.Invoke(new Action(() =>
                   {
                       BindHistory();
                   }));
             });
        }

        /// <summary>
        /// 请求当前试题的历史作答记录
        /// </summary>
        private void DoResquestCurItemInfoRefresh()
        {
            // The request is keyed by the attended paper, the item and the user token. Only a zero
            // retCode replaces HistoryItem; a failed parse is logged and leaves the old value.
            HistoryItemModel historyItemModel = new HistoryItemModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = PaperInfoItem.items[0].item_id,
                token = GlobalUser.USER.Token
            };
            RespCode resp = WebApiProxy.GetHtmlRespInfo<HistoryItemModel>(historyItemModel, ApiType.ItemHistory, null, "GET");
            try
            {
                if (resp?.retCode == 0)
                {
                    HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(resp.retData.ToString());
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("刷新试题历史作答记录错误", ex);
            }
        }

        /// <summary>
        /// 上报结果
        /// </summary>
        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;

            //提交当前答案
            float exam_score = 0;
            string user_answer = "";
            // item_answer carries the reference passage converted by ToDBC and then Zh2En.
            SubmitRecordModel itemSubmitRecord = new SubmitRecordModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = PaperInfoItem.items[0].item_id,
                item_score = 100,
                exam_score = exam_score,
                user_answer = user_answer,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(PaperInfoItem.items[0].answers[0].answer_content)),
                item_answer_type = 2,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = 1,
                score_type = 1
            };
            var msg = new ExamScoreNavigateMessage(
                tagUrl, itemSubmitRecord
                , _waveFileName, Framework.Engine.EngineQsType.RIEU, CaptureDevice, null)
            {
                OnRealTime = true,
                OnRealTimeFeedBack = 1,
                RealtimeFeedbackMessageToken = this.m_realtimeFeedbackMessageToken
            };
            Messenger.Default.Send<ExamScoreNavigateMessage>(msg, "ExamScoreNavigate");
        }

        #endregion

        #region ----实时反馈的结果进行处理----

        //实时反馈的单词-颜色序列
        private Queue<Tuple<string, string, string>> m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();

        /// <summary>
        /// Errors while building the realtime passage are logged and dropped, so one bad message
        /// does not stop later ones.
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
                Log4NetHelper.Error("OnReceiveRealtimeFeedbackResult 绑定实时反馈结果错误", ex);
            }
        }

        /// <summary>
        /// Lays out the passage like GenerateTextHub but colours it from the latest realtime
        /// result. It does not call SetScoreStatus, so tips, sounds and auto mode are left alone
        /// during recording.
        /// </summary>
        private void GenerateRealTimeFeedbackTextHub(RealtimeFeedbackResult message)
        {

            GenerateRealtimeFeedbackWordColorPairs(message);
            List<PredsHub> tmpPredsHubs = new List<PredsHub>();


            List<Preds> tmpPreds = new List<Preds>();
            //以空格切割单词
            var words = Regex.Split(PaperInfoItem.items[0].answers[0].answer_content, @"\s+", RegexOptions.IgnoreCase);



            for (int i = 0; i < words.Count(); i++)
            {
                var word = words[i];
                string punctionWord = string.Empty;
                if (!string.IsNullOrEmpty(words[i]))
                {
                    //去除句尾的标点
                    if (char.IsPunctuation(words[i], words[i].Length - 1))
                    {
                        punctionWord = words[i][words[i].Length - 1].ToString();
                        words[i] = words[i].TrimEnd(words[i][words[i].Length - 1]);
                    }
                }
                var score = string.Empty;

                Preds itemPrePs = new Preds
                {
                    Text = words[i],
                    FontWeight = "Normal",
                    TextForeGround = GetRealtimeWordColor(word, r_transParentColoe, out score),
                };

                //上划线的事情此处不处理
                if (!string.IsNullOrEmpty(score))
                {
                    // As in GenerateTextHub, WordDetail is set for any matched word, so a click
                    // can show its realtime score.
                    itemPrePs.WordDetail = $"{words[i]}{r_spliteSymbol}{score}";
                }
                tmpPreds.Add(itemPrePs);
                //标点符号颜色也要做处理
                if (!string.IsNullOrEmpty(punctionWord))
                {
                    tmpPreds.Add(new Preds
                    {
                        Text = punctionWord,
                        FontWeight = "Normal",
                        TextForeGround = "#FF2E2E2E",
                        UnderlineThickness = 0
                    });
                }
            }

            tmpPredsHubs.Add(new PredsHub
            {
                PredList = tmpPreds,
                KeyWord = PaperInfoItem.items[0].item_keyword,
                KeyWordVisible = Visibility.Collapsed
            });
            PredsHubs = tmpPredsHubs;

        }


        /// <summary>
        /// Each message replaces the whole queue, so every result repaints the passage from the
        /// start instead of adding to it.
        /// </summary>
        private void GenerateRealtimeFeedbackWordColorPairs(RealtimeFeedbackResult message)
        {
            if (null == message) return;

            if (null == m_realtimeWordColoePairs)
                m_realtimeWordColoePairs = new Queue<Tuple<string, string, string>>();

            m_realtimeWordColoePairs.Clear();

            for (int i = 0; i < message.result.words.Length; i++)
            {
                // Realtime results use the pronunciation score, a whole number (for example 20,
                // which is hidden). Final results use the overall score instead.
                var score = message.result.words[i].scores.pronunciation;
                //分数不高于最低分的当作未背出
                var color = score <= r_minScore ? r_transParentColoe :
                    ConvertHelper.ConvertNumberToColor(score);
                m_realtimeWordColoePairs.Enqueue(new Tuple<string, string, string>(message.result.words[i].word, color, score.ToString()));
            }
        }

        private string GetRealtimeWordColor(string word, string defaultColor, out string score)
        {
            score = string.Empty;

            if (string.IsNullOrEmpty(word))
                return defaultColor;

            if (!(m_realtimeWordColoePairs.Count > 0))
                return defaultColor;

            var curWordColorPair = m_realtimeWordColoePairs.Dequeue();

            word = Regex.Replace(word, @"[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
            var curTestWord = Regex.Replace(curWordColorPair.Item1, @"[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);

            if (curTestWord.ToLower().Trim() == word.ToLower().Trim())
            {
                score = curWordColorPair.Item3;
                return curWordColorPair.Item2;
            }

            return defaultColor;
        }

        #endregion

        #region ---------垃圾回收---------

        /// <summary>
        /// Hides the base Dispose, so it runs only when called through this type, as every call in
        /// this class does. It drops the messenger registrations, calls DeleteTempWavefile, nulls
        /// each word entry and list the view was bound to, and then disposes the base.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ReleasePageToken);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, PageAudioToken);
            Messenger.Default.Unregister<RealtimeFeedbackResult>(this, m_realtimeFeedbackMessageToken);

            DeleteTempWavefile();

            //变量的垃圾回收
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
            // The realtime queue is left null. GenerateRealtimeFeedbackWordColorPairs would
            // recreate it, but by then the feedback subscription has already been removed.
            m_realtimeWordColoePairs?.Clear();
            m_realtimeWordColoePairs = null;
            base.Dispose();

        }
        #endregion
    }


}
