/*
 * Runs one phonetic-learning question screen. It fills the view's text and phonetic panels from
 * the first item of a Paper_InfoItem, plays the question audio, and records an attempt. The
 * attempt is sent for scoring through the MvvmLight messenger, and the result recolours each
 * letter group and phoneme by its score. The score reply comes back on a token unique to this
 * instance; BindUserScoreBox shows it and RefreshHistory re-fetches the best and last attempts
 * from the web API, then binds them again on the UI thread. The record and play actions share
 * GlobalUser.Recorder, GlobalUser.WavePlayer and PlayNetAudio.Instance, and the play commands stop
 * any running recorder or local playback before they start. Progress is counted in 100 ms timer
 * ticks, and navigation calls Dispose before sending its message so this instance stops receiving
 * messages.
 */
namespace Plugin.Exam.Qs.ViewModel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Common;
    using MELRERO.Common;

    using Framework.Logging;

    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    using NAudio.Wave;

    using Plugin.Exam.Qs.Properties;
    using Plugin.Exam.Qs.View;

    using ST.Common;
    using ST.Common.ToolsHelper;
    using ST.Models.Api;
    using ST.Models.Paper;
    using ST.Models.Score;

    #endregion

    /// <summary>
    ///     音标学习  VM
    /// </summary>
    public class SyncPhoneticLearnViewVM : QsBaseViewModel
    {
        #region  Fields

        /// <summary>
        /// Constant name string for this view model; it is not read anywhere in this class.
        /// </summary>
        public const string ViewName = "SyncPhoneticLearnViewVM";

        /// <summary>
        /// Question data for this screen. Only items[0] is read, so every method that touches it
        /// needs at least one item.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        ///     题目音频
        /// </summary>
        private string m_QuestionEnglishAudio = "";

        /// <summary>
        /// Messenger token unique to this instance, built from a new Guid. UpdateAnswer sends it
        /// with the recording, and the constructor listens for score replies on it, so a reply
        /// reaches only the instance that sent the attempt.
        /// </summary>
        private string tagUrl = "";

        /// <summary>
        /// Time of the last accepted key command. It is only updated when a press is accepted,
        /// which gives a 500 ms debounce window.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// Best and last attempts from history. It comes from the constructor and is replaced by
        /// RefreshHistory after each scored attempt.
        /// </summary>
        private SyncScoreHistoryItem HistoryItem;

        /// <summary>
        /// View whose panels this class rebuilds in code and whose Dispatcher it uses to get back
        /// onto the UI thread.
        /// </summary>
        private SyncPhoneticLearnView PhoneticLearnView;


        /// <summary>
        /// While true, OnInputEventReceived drops every key command.
        /// </summary>
        private bool m_isMispronOpend = false;

        /// <summary>
        /// The command fields below are created lazily by their property getters and then reused.
        /// </summary>
        private RelayCommand<string> _OperationInputCommand;

        private RelayCommand<string> _PlayAudioCommand;

        private RelayCommand<string> _RecordingCommand;

        private RelayCommand<string> _LastOneCommand;

        private RelayCommand<string> _NextOneCommand;

        private RelayCommand<string> _PlayLastAudioCommand;

        private RelayCommand<string> _PlayBestAudioCommand;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Sets up the messenger wiring shared by the other constructors.
        /// </summary>
        public SyncPhoneticLearnViewVM()
        {
            // A Guid keeps the token distinct from every other instance, including earlier
            // instances of this same question.
            tagUrl = string.Format("SyncScoreresponse_Tag_Url_{0}", Guid.NewGuid());

            // Each Unregister call runs before the matching Register, so this recipient is never
            // left holding a second copy of a handler.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);

            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FirstPlayAudioMessage");

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "NetPlayBackStopMessage");

            // Score replies on this instance's own token go to OnScoreCallback.
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, this.OnScoreCallback);

            // Any FirstPlayAudioMessage sent on this token disposes this instance and removes all
            // of its registrations.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, "FirstPlayAudioMessage", (message) => this.Dispose());

            // Handled once only, because OnSyncFirstPlayAudio unregisters this token before it
            // plays.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, "NetPlayBackStopMessage", this.OnSyncFirstPlayAudio);

            // The history area stays hidden until BindUserScoreBox finds a best or last attempt.
            this.HistoryVisible = Visibility.Hidden;
        }

        /// <summary>
        ///     题目界面M V V M
        /// </summary>
        /// <param name="qsIndex">
        ///     The qs index.
        ///     题目索引
        /// </param>
        /// <param name="qsCount">
        ///     The qs count.
        ///     题目个数
        /// </param>
        public SyncPhoneticLearnViewVM(int qsIndex, int qsCount)
            : this()
        {
            // This constructor runs before the full constructor's body, so QsIndex is already set
            // when BindQsItemInfo picks font sizes and panels by it.
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;
            
            // Each tick of the timer is one unit of PlayTime, so TotalTime is measured in tenths
            // of a second.
            this._dTimer = new DispatcherTimer();
            // For example, an answer time of 5 s becomes 50 ticks in BindQsItemInfo, and 50 × 100
            // ms is the full 5 s.
            this._dTimer.Interval = TimeSpan.FromMilliseconds(100);
            this._dTimer.Tick += this.DTimerOnTick;
        }

        public SyncPhoneticLearnViewVM(Paper_InfoItem syncQsItem, SyncScoreHistoryItem historyItem
            , SyncPhoneticLearnView wordView, int qsIndex, int qsCount)
            : this(qsIndex, qsCount)
        {
            // The data fields and the view must be set before BindQsItemInfo, which reads
            // PaperInfoItem and HistoryItem and clears and fills the view's panels.
            this.PaperInfoItem = syncQsItem;
            this.HistoryItem = historyItem;
            this.SyncTitleIndexStyle = string.Format("/Img/Tip_{0}.png", qsIndex, qsCount);
            this.PhoneticLearnView = wordView;
            // The score panel starts hidden.
            this.PhoneticLearnView.ScorePanel.Visibility = Visibility.Hidden;
            // This builds the initial text, the phonetic line and the history display.
            this.BindQsItemInfo();
        }
        #endregion

        /// <summary>
        /// Shows or hides the navigation buttons from the base class's position: the back button is
        /// hidden on index 0 and the next button is hidden on the latest item.
        /// </summary>
        public void LoadData()
        {
            LastButtonVisible = CurIndex == 0 ? Visibility.Hidden : Visibility.Visible;
            NextButtonVisible = IsLatestItem ? Visibility.Hidden : Visibility.Visible;
        }

        #region Public Properties
        private string _QuestionEnglish;
        private string _EnglishSoundmark;
        private string _LastScore;
        /// <summary>
        /// Progress counters shown in the view. They are kept in step with the base PlayTime and
        /// TotalTime, and both are counted in 100 ms ticks.
        /// </summary>
        private int _TxtPlayingTime = 0;
        private int _TxtTotalTime = 0;
        private string _SyncTitleIndexStyle;
        private string _PronunciationEssentialsContent;
        private string _BestScore;
        private string _BestAudioUrl;
        private double _FlickerOpacity;
        private Visibility _HistoryVisible;
        private Visibility _LastButtonVisible;
        private Visibility _NextButtonVisible;
        private Visibility _PronunciationEssentialsVisible = Visibility.Hidden;
        private string _LastAudioUrl;
        private string _ChineseText;
        private bool _IsPageEnabled = true;
        private Visibility _PhoneticVisible = Visibility.Visible;
        /// <summary>
        /// 拼读练习 full scpell text
        /// </summary>
        public string QuestionEnglish
        {
            get { return _QuestionEnglish; }
            set
            {
                _QuestionEnglish = value;
                RaisePropertyChanged("QuestionEnglish");
            }
        }

        public string EnglishSoundmark
        {
            get { return _EnglishSoundmark; }
            set
            {
                _EnglishSoundmark = value;
                RaisePropertyChanged("EnglishSoundmark");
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

        public Visibility PronunciationEssentialsVisible
        {
            get { return _PronunciationEssentialsVisible; }
            set
            {
                _PronunciationEssentialsVisible = value;
                RaisePropertyChanged("PronunciationEssentialsVisible");
            }
        }

        public string PronunciationEssentialsContent
        {
            get { return _PronunciationEssentialsContent; }
            set
            {
                _PronunciationEssentialsContent = value;
                RaisePropertyChanged("PronunciationEssentialsContent");
            }
        }

        public string BestScore
        {
            get { return _BestScore; }
            set
            {
                _BestScore = value;
                RaisePropertyChanged("BestScore");
            }
        }

        public string BestAudioUrl
        {
            get { return _BestAudioUrl; }
            set
            {
                _BestAudioUrl = value;
                RaisePropertyChanged("BestAudioUrl");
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
        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }

        public Visibility HistoryVisible
        {
            get { return _HistoryVisible; }
            set
            {
                _HistoryVisible = value;
                RaisePropertyChanged("HistoryVisible");
            }
        }

        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set
            {
                _LastButtonVisible = value;
                RaisePropertyChanged("LastButtonVisible");
            }
        }

        public Visibility NextButtonVisible
        {
            get { return _NextButtonVisible; }
            set
            {
                _NextButtonVisible = value;
                RaisePropertyChanged("NextButtonVisible");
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

        public string ChineseText
        {
            get { return _ChineseText; }
            set
            {
                _ChineseText = value;
                RaisePropertyChanged("ChineseText");
            }
        }

        public Visibility PhoneticVisible
        {
            get { return _PhoneticVisible; }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged only when the value
                // actually changes.
                if (_PhoneticVisible != value)
                {
                    _PhoneticVisible = value;
                    RaisePropertyChanged("PhoneticVisible");
                }
            }
        }

        #endregion
        #region Properties

        #region Command

        #region OperationInputCommand

        private void OnInputEventReceived(string message)
        {
            // Debounce: a press within 500 ms of the last accepted one is dropped. For example,
            // presses at 0, 300 and 600 ms run only the first and the third. Presses in the first
            // 500 ms after construction are also dropped, because the field starts at the
            // construction time.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }
            if (m_isMispronOpend)
            {
                return;
            }
            // The timestamp is updated only after both guards pass, so rejected presses do not
            // extend the window.
            m_lastPressKeyTime = DateTime.Now;

            // Invoke is synchronous, and the commands it runs change UI elements and bound state
            // that must be touched on the view's thread.
            PhoneticLearnView.Dispatcher.Invoke(
                () =>
                    {
                        this.ExcuteKeyboardInputCommend(message);
                    });

        }
        /// <summary>
        ///     功能键操作press
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        private void ExcuteKeyboardInputCommend(string message)
        {
            // Maps the key names onto the same commands the buttons use, which are created on
            // first use by their getters. Any other string is ignored.
            switch (message)
            {
                case "PlayAudio":
                    this.PlayAudioCommand.Execute(string.Empty);
                    break;
                case "Record":
                    this.RecordingCommand.Execute(string.Empty);
                    break;
                case "NextOne":
                    this.NextOneCommand.Execute(string.Empty);
                    break;
                case "LastOne":
                    this.LastOneCommand.Execute(string.Empty);
                    break;
            }
        }



        /// <summary>
        ///     Gets the operation input command.
        /// </summary>
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return this._OperationInputCommand ?? (this._OperationInputCommand = new RelayCommand<string>(this.OnInputEventReceived, false));
            }
        }

        #endregion

        #region PlayAudio

        /// <summary>
        ///     Gets the play audio command.
        /// </summary>
        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                // Plays the question audio. Pressing again while local playback is running stops
                // it, because PlayAudio toggles.
                return this._PlayAudioCommand
                       ?? (this._PlayAudioCommand = new RelayCommand<string>(
                           (s) =>
                               {
                                   this.PlayingIconEnable = true;
                                   this.PlayAudio();
                               }, false));
            }
        }
        #endregion

        #region Recording

        /// <summary>
        ///     Gets the recording command.
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                // Recording toggles too: the same command starts a recording, stops it, or resets
                // a finished progress bar, depending on the current state.
                return this._RecordingCommand ?? (this._RecordingCommand = new RelayCommand<string>(this.Recording, false));
            }
        }

        #endregion
        #region Recording

        /// <summary>
        /// </summary>
        private void Recording(string s)
        {
            // First case: a recording is running. It is stopped and the shared recorder is
            // released.
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                // Jumping PlayTime to TotalTime makes the next timer tick take the CleanUp path in
                // DTimerOnTick instead of counting on.
                this.PlayTime = this.TxtPlayingTime = this.TotalTime;
            }
            else if (PlayTime >= TotalTime)
            {
                // Second case: the previous attempt already ran to its end. The press only resets
                // the progress to 0 and does not start a new recording.
                this.PlayTime = this.TxtPlayingTime = 0;
            }
            else
            {
                // Without question audio, nothing is recorded.
                if (string.IsNullOrEmpty(m_QuestionEnglishAudio))
                {
                    return;
                }
                // TotalTime is restored from the displayed total before counting from 0 again.
                this.TotalTime = this.TxtTotalTime;
                this.PlayTime = this.TxtPlayingTime = 0;
                // The scoring request goes out before PlayRecorder1 is called. UpdateAnswer shows
                // the record panel, and the next two lines then switch to the stop panel.
                this.UpdateAnswer();
                this.RecordPanle = Visibility.Collapsed;
                this.StopRecordPanle = Visibility.Visible;
                PlayRecorder1();
                RecordingEnable = true;
            }
        }

        #endregion
        #region LastOne

        /// <summary>
        ///     首题前一题
        /// </summary>
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return this._LastOneCommand
                       ?? (this._LastOneCommand = new RelayCommand<string>(
                           (s) =>
                               {
                                    // On the first question, going back does nothing.
                                    if (CurIndex == 0)
                                        return;
                                    // Clearing AutoGoOn cancels any auto-advance that is still
                                    // waiting, because AutoGoonNextone checks the flag again after
                                    // its sleep.
                                    AutoGoOn = false;
                                    // Dispose runs before the navigation message, so this instance
                                    // is unregistered before the next question's view model starts
                                    // listening.
                                    Dispose();
                                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), "ResetPlayBackStopped");
                               }, false));
            }
        }

        #endregion
        #region NextOne

        /// <summary>
        ///     下一题 在最后一题按钮换成提交按钮
        /// </summary>
        /// <returns>
        /// </returns>
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                // A manual next press also clears AutoGoOn, so a pending auto-advance cannot move
                // a second time.
                return this._NextOneCommand
                       ?? (this._NextOneCommand = new RelayCommand<string>((s) => { this.AutoGoOn = false; this.PlayNextOne(); }, false));
            }
        }

        /// <summary>
        ///     The play next one.
        /// </summary>
        private void PlayNextOne()
        {
            // Used by both manual and automatic advance. Unregistering comes first, so late score
            // replies on tagUrl no longer reach this screen.
            Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), "NextQs");                       
        }

        #endregion
        #region PlayLastAudio
        /// <summary>
        ///     Gets the play audio command.
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return this._PlayLastAudioCommand
                       ?? (this._PlayLastAudioCommand = new RelayCommand<string>(
                           (s) =>
                               {
                                    // Plays the last recorded attempt. The user's choice overrides
                                    // auto-advance.
                                    this.AutoGoOn = false;
                                    // A recording in progress is abandoned rather than finished:
                                    // progress goes back to 0, the timer stops and the record
                                    // panel returns.
                                    if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
                                   {
                                        GlobalUser.Recorder?.Stop();
                                        GlobalUser.Recorder = null;
                                        this.PlayTime = this.TxtPlayingTime = 0;
                                        this._dTimer?.Stop();
                                        RecordingEnable = false;
                                        RecordPanle = Visibility.Visible;
                                        StopRecordPanle = Visibility.Collapsed;
                                   }
                                   // Local playback, such as the question audio, is stopped and
                                   // released so the two do not play over each other.
                                   if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                                   {
                                        GlobalUser.WavePlayer?.Stop();
                                        GlobalUser.WavePlayer = null;
                                   }

                                   // Network playback acts as a toggle: if it is still playing,
                                   // this press only stops it, and the next press plays the
                                   // attempt.
                                   if (!PlayNetAudio.Instance.Stoped)
                                   {
                                       PlayNetAudio.Instance.StopPlayback();                                                                                
                                   }
                                   else
                                   {
                                       // The icon switches to its playing state before playback
                                       // starts. The second argument keeps this playback apart
                                       // from the best-attempt one.
                                       PlayLastBugle = Visibility.Collapsed;
                                       PlayingLastBugle = Visibility.Visible;
                                       this.PlayBestOrLastAudio(this.LastAudioUrl,"TempLastLocal");                                       
                                   }                                   
                               }, false));
            }
        }
        #endregion
        #region 播放最高音频

        /// <summary>
        ///     Gets the play audio command.
        /// </summary>
        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                return this._PlayBestAudioCommand
                       ?? (this._PlayBestAudioCommand = new RelayCommand<string>(
                           (s) =>
                               {
                                   // Same sequence as PlayLastAudioCommand, applied to the best
                                   // attempt's audio.
                                   this.AutoGoOn = false;                                   
                                   if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
                                   {
                                        GlobalUser.Recorder?.Stop();
                                        GlobalUser.Recorder = null;
                                        this.PlayTime = this.TxtPlayingTime = 0;
                                        this._dTimer?.Stop();
                                        RecordingEnable = false;
                                        RecordPanle = Visibility.Visible;
                                        StopRecordPanle = Visibility.Collapsed;
                                    }
                                   if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                                   {
                                        GlobalUser.WavePlayer?.Stop();
                                        GlobalUser.WavePlayer = null;
                                   }
                                   // A press while network audio is playing stops it instead of
                                   // starting the best attempt.
                                   if (!PlayNetAudio.Instance.Stoped)
                                   {
                                       PlayNetAudio.Instance.StopPlayback();                                                                               
                                   }
                                   else
                                   {
                                       PlayBestBugle = Visibility.Collapsed;
                                       PlayingBestBugle = Visibility.Visible;

                                       // The tag differs from the one used for the last attempt.
                                       this.PlayBestOrLastAudio(this.BestAudioUrl, "TempBestLocal");
                                   }
                               }, false));
            }
        }

        #endregion
        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// 绑定题目信息
        /// </summary>
        private void BindQsItemInfo()
        {
            // Resets the progress, then converts the item's answer seconds into 100 ms ticks. For
            // example, 3 s gives TotalTime 30.
            this.PlayTime = this.TxtPlayingTime = 0;
            TotalTime = TxtTotalTime = (PaperInfoItem.items[0].item_answer_second * 10);
            // This sets the backing field directly, so no change notification for the record state
            // is raised here.
            _Recording = Common.RecordState.UnRecord;

            QuestionEnglish = PaperInfoItem.items[0].item_content;

            // The question's audio source. If it is empty, PlayAudio, Recording and PlayFirstAudio
            // return without doing anything.
            m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;
            
            #region 显示文本

            // The plain question text is drawn in one colour until a score arrives, and
            // BindUserAnswerContent then replaces it with coloured letter groups.
            PhoneticLearnView.QuestionEnglishTextHub.Children.Clear();
            TextBlock textPanel = new TextBlock();
            textPanel.Text = QuestionEnglish;
            textPanel.TextWrapping = TextWrapping.Wrap;
            // Index 1 uses the large word size. Every other index uses the smaller size.
            if (QsIndex == 1)
            {
                textPanel.FontSize = FontSizeStrings.BigWordSize;
            }
            else
            {
                textPanel.FontSize = FontSizeStrings.SmallSoundMarSize;
            }
            textPanel.Margin = new Thickness(0, 0, 6, 0);
            textPanel.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFF0FCFF"));
            PhoneticLearnView.QuestionEnglishTextHub.Children.Add(textPanel);

            #endregion

            // The keyword JSON holds the Chinese meaning (desc) and the phonetic text (yb). If
            // parsing fails, the error is logged and both properties keep their previous values.
            try
            {
                var keyWord = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                ChineseText = keyWord.desc;
                EnglishSoundmark = "[" +keyWord.yb +"]";
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("Json:" + PaperInfoItem.items[0].item_keyword, ex);
            }
            #region 音标

            // The phonetic line also starts uncoloured and is later replaced by
            // BindUserAnswerPhonetic.
            PhoneticLearnView.QsPhonetic.Children.Clear();
            TextBlock txtpho = new TextBlock
            {
                Text = EnglishSoundmark,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallSoundMarSize,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0FCFF")),
            };
            PhoneticLearnView.QsPhonetic.Children.Add(txtpho);
            // On index 1 the pronunciation essentials (item_remark) are shown and the phonetic
            // line is hidden.
            if (QsIndex == 1)
            {
                PronunciationEssentialsVisible = Visibility.Visible;
                PhoneticVisible = Visibility.Hidden;
                PronunciationEssentialsContent = PaperInfoItem.items[0].item_remark;
            }

            #endregion           
            // With no argument, only history is shown. There is no score audio and no
            // auto-advance.
            this.BindUserScoreBox();
        }

        /// <summary>
        /// 绑定几次成绩
        /// </summary>
        /// <param name="curScoreDetail"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            try
            {
                #region 当前分数

                // A score message is only passed in from OnScoreCallback. It resets progress,
                // shows the raw overall score, plays the matching feedback sound and may schedule
                // auto-advance.
                if (curScoreDetail != null)
                {
                    TxtPlayingTime = PlayTime = 0;
                    LastScore = curScoreDetail.ScoreResult.result.overall.ToString();
                    PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
                    AutoGoonNextone();
                }

                #endregion
                // Everything sits in one try block: if the best entry throws, the last entry is
                // skipped and the error is logged.
                if (HistoryItem != null)
                {
                    #region 最高分数
                    // Either entry being present makes the history area visible.
                    if (HistoryItem.best != null)
                    {
                        this.HistoryVisible = Visibility.Visible;
                        BestScore = string.Format("得分:{0}", Convert.ToInt32(HistoryItem.best.exam_score));
                        BestAudioUrl = HistoryItem.best.user_answer;
                    }

                    #endregion

                    #region 历史分数
                    if (HistoryItem.last != null)//历史
                    {
                        this.HistoryVisible = Visibility.Visible;
                        // When history has a last entry, this formatted text replaces the raw
                        // score set above. The last attempt's word scores also recolour the
                        // question text and phonetics.
                        LastScore = string.Format("得分:{0}", Convert.ToInt32(HistoryItem.last.exam_score));
                        LastAudioUrl = HistoryItem.last.user_answer;
                        // score_result is itself a JSON string: it is parsed into ScoreRoot, and
                        // its words are turned back into text for BindUserAnswerContent.
                        this.BindUserAnswerContent(JsonHelper.FromJson<ScoreRoot>(HistoryItem.last.score_result).result.words.ToString());
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("获取历史记录出错", ex);
            }
        }

        private void AutoGoonNextone()
        {
            // Auto-advance is switched off on the latest item, so there is nothing after it to
            // move to.
            if (IsLatestItem)
            {
                AutoGoOn = false; //最后一题自动继续失效
            }
            if (!AutoGoOn)
                return;
            // The wait runs on a background task so the UI thread stays free during the sleep.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);
                // The flag is read again after the sleep, so a navigation or playback press made
                // during the wait (which clears AutoGoOn) cancels the move.
                if (!AutoGoOn) return;
                // PlayNextOne touches messenger state and navigation, so it is moved back onto the
                // view's thread.
                PhoneticLearnView.Dispatcher.Invoke(() =>
                {
                    PlayNextOne();
                });
            });
        }

        /// <summary>
        ///     历史分数详情
        /// </summary>
        public override void ShowPlayingResult(string result)
        {
          
            // Each "null," in the JSON is replaced by an empty string before parsing, for example
            // "x":null, becomes "x":"",. This applies only to nulls followed by a comma.
            var score = JsonHelper.FromJson<ScoreRoot>(result.Replace("null,", "\"\","));
            #region 显示文本
            this.BindUserAnswerContent(score.result.words.ToString());
            #endregion
        }
        #region 闪动分数区

      

        void DTimerOnTick(object sender, EventArgs e)
        {
            // If answering has stopped, the timer is stopped and dropped. Later calls reach it
            // through ?. only.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }
            // Once PlayTime reaches TotalTime, CleanUp runs in place of further counting. With
            // TotalTime 30 this happens on the 31st tick.
            if (this.PlayTime >= this.TotalTime)
            {
                this.CleanUp();
                return;
            }
            // Both counters move together, so the bound display follows PlayTime.
            this.PlayTime++;
            TxtPlayingTime = PlayTime;
        }

        #endregion

        #region 播放问题语音

        /// <summary>
        ///     播放题目语音
        /// </summary>
        private void PlayAudio()
        {
            // A running recording is abandoned first, the same way as in the playback commands.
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
            // This acts as a toggle: a press during local playback only stops it. Otherwise the
            // question audio is played, if there is any.
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
            }
            else
            {
                if (string.IsNullOrEmpty(m_QuestionEnglishAudio))
                {
                    return;
                }
                PlayAudio1(m_QuestionEnglishAudio, true);
            }
            
        }

        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            // Base handling runs first, then the best-attempt icon is put back to its idle state.
            base.OnPlaybackStopped1(sender, e);
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }
        /// <summary>
        /// 语音分豆
        /// </summary>
        /// <param name="Score"></param>
        private void PlayScoreAudio(float Score)
        {
            string audioPath = string.Empty;
            // Picks one of four feedback sounds: below 60, 60 to under 80, 80 to under 90, and 90
            // or more. For example, 79.5 falls in the second band and 90 falls in the last.
            if (Score<60)
            {
                audioPath = "indication_shortofbeans.mp3";
            }
            else if (Score < 80)
            {
                audioPath = "indication_levelgood.mp3";
            }
            else if (Score < 90)
            {
                audioPath = "indication_levelexcellent.mp3";
            }
            else
            {
                audioPath = "indication_levelperfect.mp3";
            }

            // The sound files are looked up in an Mp3 folder under the application's base
            // directory.
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mp3", audioPath));
        }
        #endregion

        #region 开始方法

        /// <summary>
        /// 开始考试
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }
        #endregion

        #region 评分回调

        /// <summary>
        ///     The post score.
        /// </summary>
        /// <param name="msg">
        ///     The msg.
        /// </param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // The reply may arrive off the UI thread, so display updates are invoked on the view's
            // dispatcher. A failure is logged and does not stop the history refresh.
            PhoneticLearnView.Dispatcher.Invoke(
                () =>
                {
                    try
                    {
                        BindUserScoreBox(msg);
                        ResetAudioButtonStatus();
                    }
                    catch (Exception ex)
                    {
                        Log4NetHelper.Error("设置评分结果图片出错", ex);
                    }
                });
            // Showing the score comes first. The refresh then loads the best and last attempts,
            // which now include the attempt just scored.
            RefreshHistory();
        }

        /// <summary>
        /// </summary>
        private void RefreshHistory()
        {
            // The web call is synchronous inside a background task, so it does not block the UI
            // thread.
            Task.Factory.StartNew(
                () =>
                {
                    HistoryItemModel curreq = new HistoryItemModel()
                    {
                        exam_attend_id = GlobalUser.AttendPaperItemId,
                        item_id = PaperInfoItem.items[0].item_id,
                        token = GlobalUser.USER.Token
                    };
                    // The request names the current attempt, the item and the user's token.
                    var resp = ST.Common.WebApi.WebApiProxy.GetHtmlRespInfo(curreq, ApiType.HistoryItems, null, "FastSoundMarkStep4ViewVM");

                    try
                    {
                        // Only a reply with retCode 0 replaces HistoryItem. Otherwise the previous
                        // history is kept.
                        if (resp?.retCode == 0)
                        {
                            HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(resp.retData.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Log4NetHelper.Error("获取历史记录出错", ex);
                    }
                }).ContinueWith(task =>
                {
                    // This continuation runs whether or not the fetch succeeded, rebinding history
                    // on the UI thread without replaying the score sound.
                    PhoneticLearnView.Dispatcher.Invoke(() => { BindUserScoreBox(); });
                });
        }

        /// <summary>
        ///  绑定答题后的题目内容
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                // The words JSON gives, for each word, its letter groups (phonics) with scores.
                // Parse errors are logged by the catch below.
                List<WordsItem> words = JsonHelper.FromJson<List<WordsItem>>(answerText);
                #region 文本

                PhoneticLearnView.QuestionEnglishTextHub.Children.Clear();
                WrapPanel outPanel = new WrapPanel();
                TextBlock textPanel = new TextBlock();
                // One TextBlock is made per letter group, and all of them go into a single
                // WrapPanel so long words can wrap.
                for (int i = 0; i < words.Count; i++)
                {
                    for (int j = 0; j < words[i].phonics.Count; j++)
                    {
                        textPanel = new TextBlock();
                        // Everything except letters and digits is removed, for example "a-e"
                        // becomes "ae".
                        textPanel.Text = Regex.Replace(words[i].phonics[j].spell, @"[^a-zA-Z0-9]", "",
                        RegexOptions.IgnoreCase);
                        // Four colour bands by overall score: above 75, above 60 up to 75, above
                        // 30 up to 60, and 30 or below. For example, 75 falls in the second band
                        // and 30 in the last.
                        if (words[i].phonics[j].overall > 75)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2ed5d6"));

                        }
                        else if (words[i].phonics[j].overall > 60 && words[i].phonics[j].overall <= 75)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0FC4F"));
                        }
                        else if (words[i].phonics[j].overall > 30 && words[i].phonics[j].overall <= 60)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE08412"));
                        }
                        else
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFB0302B"));
                        }
                        // The font follows the same QsIndex rule as the initial question text.
                        if (QsIndex == 1)
                        {
                            textPanel.FontSize = FontSizeStrings.BigWordSize;
                        }
                        else
                        {
                            textPanel.FontSize = FontSizeStrings.SmallSoundMarSize;
                        }
                        outPanel.Children.Add(textPanel);
                    }
                }
                PhoneticLearnView.QuestionEnglishTextHub.Children.Add(outPanel);

                #endregion
                // The phonetic line is rebuilt from the same parsed list.
                BindUserAnswerPhonetic(words);
            }
            catch (Exception ex1)
            {
                Log4NetHelper.Error(ex1);
            }
        }

        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                #region 音标
                // The phonetic line is drawn as an opening bracket, one coloured TextBlock per
                // phoneme, then a closing bracket.
                PhoneticLearnView.QsPhonetic.Children.Clear();
                WrapPanel outPanel = new WrapPanel();
                TextBlock beginPanel = new TextBlock();
                beginPanel.Text = "[";
                beginPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0FCFF"));
                beginPanel.FontSize = FontSizeStrings.BigWordSize;
                outPanel.Children.Add(beginPanel);
                for (int i = 0; i < wordsList.Count; i++)
                {
                    // Words without a scores object get no stress marks.
                    if (wordsList[i].scores != null)
                    {
                        // A stress mark is inserted before its phoneme with that phoneme's score
                        // so it shares the colour. Inserting from the highest offset down keeps
                        // the offsets still to come in place.
                        foreach (Stress stres in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes phoneme = new Phonemes();
                            // ref_stress 1 gives one mark, and any other non-zero value gives the
                            // other. For example, offsets 3 and 0 are inserted in that order;
                            // inserting at 0 first would have moved the original phoneme 3 to
                            // index 4.
                            phoneme.phoneme = stres.ref_stress == 1 ? "’" : "‘";
                            // The mark takes the score of the phoneme it stands before, so it
                            // falls in the same colour band.
                            phoneme.pronunciation = wordsList[i].phonemes[stres.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(stres.phoneme_offset, phoneme);
                        }
                    }
                    // The insertions change the list in place. BindUserAnswerContent passes a
                    // freshly parsed list on each call, so the marks are not added twice.
                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        TextBlock textPanel = new TextBlock();
                        // Bracketed parts are removed lazily, one pair at a time, for example
                        // "a[b]c[d]" becomes "ac".
                        textPanel.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, @"\[(.*?)\]", "",
                              RegexOptions.IgnoreCase);
                        // Same four bands as the letter groups, applied to each phoneme's
                        // pronunciation score.
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2ed5d6"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0FC4F"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE08412"));
                        }
                        else
                        {
                            textPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFB0302B"));
                        }
                        textPanel.FontSize = FontSizeStrings.BigWordSize;
                        outPanel.Children.Add(textPanel);
                    }
                }
                // The closing bracket matches the opening one in colour and size.
                TextBlock endPanel = new TextBlock();
                endPanel.Text = "]";
                endPanel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0FCFF"));
                endPanel.FontSize = FontSizeStrings.BigWordSize;
                outPanel.Children.Add(endPanel);
                PhoneticLearnView.QsPhonetic.Children.Add(outPanel);
                #endregion
            }
            catch (Exception ex1)
            {
                Log4NetHelper.Error(ex1);
            }
        }
        #endregion

        #region share


        /// <summary>
        /// Gets the score message.
        /// 获取分数图片
        /// </summary>
        /// <param name="score">
        /// The score.
        /// </param>
        /// <returns>
        /// The System.Windows.Controls.Image.
        /// </returns>
        private Image GetScoreImage(int score)
        {
            // Returns an image 58 units high for a single digit.
            Image img = new Image();
            img.Height = 58;
            // Digits 0 to 9 pick their own image. Any other value, including negatives and numbers
            // of two or more digits, falls back to the 0 image.
            switch (score)
            {
                case 0:
                    img.Source = Resources._0.ChangeBitmapToImageSource();
                    break;
                case 1:
                    img.Source = Resources._1.ChangeBitmapToImageSource();
                    break;
                case 2:
                    img.Source = Resources._2.ChangeBitmapToImageSource();
                    break;
                case 3:
                    img.Source = Resources._3.ChangeBitmapToImageSource();
                    break;
                case 4:
                    img.Source = Resources._4.ChangeBitmapToImageSource();
                    break;
                case 5:
                    img.Source = Resources._5.ChangeBitmapToImageSource();
                    break;
                case 6:
                    img.Source = Resources._6.ChangeBitmapToImageSource();
                    break;
                case 7:
                    img.Source = Resources._7.ChangeBitmapToImageSource();
                    break;
                case 8:
                    img.Source = Resources._8.ChangeBitmapToImageSource();
                    break;
                case 9:
                    img.Source = Resources._9.ChangeBitmapToImageSource();
                    break;
                default:
                    img.Source = Resources._0.ChangeBitmapToImageSource();
                    break;
            }
            return img;
        }

        /// <summary>
        ///     The update answer.
        ///     添加答案
        /// </summary>
        private void UpdateAnswer()
        {
            // Restores the record panel. Recording switches it back to the stop panel right after
            // this call returns.
            this.RecordPanle = Visibility.Visible;
            this.StopRecordPanle = Visibility.Collapsed;
            //添加用户答案
            Paper_ItemsItem curAnswer = PaperInfoItem.items[0];
            float myscore = 0;
            string userAudio = "";
            // A trailing period makes every period in the reference answer be removed, for example
            // "Mr. Smith." becomes "Mr Smith". This changes the paper item itself, so later calls
            // see the stripped text.
            if(curAnswer.answers[0].answer_content != null)
            {
                if (curAnswer.answers[0].answer_content.EndsWith("."))
                {
                    curAnswer.answers[0].answer_content = curAnswer.answers[0].answer_content.Replace(".", "");
                }
            }            
            // Builds the scoring request for items[0] and answers[0]; the reference answer goes
            // through ToDBC and then Zh2En before it is sent.
            var curReq = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = curAnswer.item_id,
                item_score = 100,
                exam_score = myscore,
                user_answer = userAudio,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(curAnswer.answers[0].answer_content)),
                item_answer_type = 2,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = curAnswer.item_no,
                score_type = 2
            };
            // tagUrl travels with the request, so the scoring reply comes back on the token
            // OnScoreCallback is registered under.
            ExamScoreNavigateMessage mesg = new ExamScoreNavigateMessage(tagUrl, curReq, _waveFileName, Framework.Engine.EngineQsType.Unset);//将答案发出去
            // The message is flagged for real-time scoring before it is sent on the
            // "ScoreNavigate" token.
            mesg.OnRealTime = true;
            Messenger.Default.Send<ExamScoreNavigateMessage>(mesg,
                "ScoreNavigate");
        }
        #endregion
        #endregion
        private void OnSyncFirstPlayAudio(FirstPlayAudioMessage message)
        {
            // Unregistering before playing makes this a one-shot handler. Later messages on this
            // token are ignored.
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "NetPlayBackStopMessage");
            PlayFirstAudio(message.AudioStr);
        }

        /// <summary>
        ///     播放第一个声音
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
        {
            // A running recording is abandoned and the record panel comes back before anything
            // plays.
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
            // Any local playback is stopped. On index 0 that is all that happens, so the press
            // acts as a stop; on other indexes the question audio then restarts from the
            // beginning.
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                if (QsIndex == 0)
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    PlayingIconEnable = false;
                    return;
                }
                else
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    PlayingIconEnable = false;
                }
            }

            // Without question audio the method ends here, and PlayingIconEnable is left unset.
            if (string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                return;
            }

            PlayAudio1(m_QuestionEnglishAudio, true);
            PlayingIconEnable = true;
        }


        /// <summary>
        /// 页面切换
        /// </summary>
        public new void Dispose()
        {
            // Removes every registration this instance made: the score token and both
            // FirstPlayAudioMessage tokens.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);

            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "NetPlayBackStopMessage");

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "FirstPlayAudioMessage");

            // Declared with new rather than override, so these unregistrations run only when
            // Dispose is called through this type, as every call in this class does.
            base.Dispose();
        }
    }
}
