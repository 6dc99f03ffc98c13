/*
 * Drives one read-aloud item of a homework paper: it shows the first sub-item's sentence,
 * translation and optional picture, plays the model audio, records the learner, sends the
 * recording for scoring and redraws the view with the result. The fullest constructor fills the
 * bound properties and builds child controls straight into the TaskPredView it is given, so most
 * methods need PredView to be set. A score request goes out through the Messenger with this
 * instance's unique tagUrl, and the score comes back on that same token to OnScoreCallback, which
 * repaints the words by score band, the score digits, the three rating items and the history
 * record, and then asks for a pronunciation diagnosis. Audio uses the shared GlobalUser.WavePlayer
 * and GlobalUser.Recorder, and a 100 ms timer counts recording progress. Dispose drops each
 * Messenger registration made in the constructor and the view reference, and both navigation
 * commands call it before sending their message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.Properties;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.View.SubItem;
using Plugin.Exam.Qs.ViewModel;
using Plugin.Exam.Qs.ViewModel.SubItem;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Another.ScoreAnother;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using Framework.Logging;
using ST.Common.Diagnosis;
using Framework.Engine;
using Plugin.Exam.Qs.View;

namespace Plugin.Exam.Qs.HomWork.Pred
{
    /// <summary>
    /// View model for a single read-aloud item. It works on one Paper_InfoItem but only ever reads
    /// items[0] of it.
    /// </summary>
    public class TaskPredViewVM : QsBaseViewModel
    {
        #region fields

        /// <summary>
        /// Fixed name string for this view model type.
        /// </summary>
        public const string ViewName = "TaskPredViewVM";
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Only set to null in Dispose within this class.
        /// </summary>
        public StackPanel _QsItemContent;

        /// <summary>
        /// Path or URL of the model audio for the sentence, taken from items[0].source_content.
        /// While it is empty, PlayAudio and the recording start both return without doing anything.
        /// </summary>
        private string _syncQsContentAudio = "";
        /// <summary>
        /// The learner's earlier attempt at this item. It is null until a first score arrives, and
        /// then RefreshHistory sets it from GlobalUser.SelectExamAttendResult. Its presence decides
        /// whether the Next button is shown on load and whether the last item triggers
        /// FinishedTask.
        /// </summary>
        private Exam_Attend_Result_Item HistoryItem;
        /// <summary>
        /// Navigation data passed in at construction. It supplies QsIndex, the title index and the
        /// IsHead flag used by LoadData.
        /// </summary>
        private ExamQuestionNavigate m_questionNavigater;
        private HistoryScoreItemViewModel m_currentScoreItemModel;
        /// <summary>
        /// This field and the next two are set together by OnSentencesDiagnosisWorkCallback and
        /// cleared together by CloseMispronPopup. BeginMispronCommand opens the practice popup only
        /// when all three are non-null.
        /// </summary>
        private WordsItem m_wordsItem = null;
        private Phonics m_phonics = null;
        private PaperMispron m_paperMispron = null;
        /// <summary>
        /// The view this model writes child controls into. Dispose sets it to null, and the delayed
        /// recording start in OnPlaybackStopped1 checks for null before using it.
        /// </summary>
        private TaskPredView PredView;
        #endregion
        #region Comands

        private RelayCommand<string> _OperationInputCommand;
        /// <summary>
        /// Recording progress in timer ticks of 100 ms, mirrored from PlayTime for binding.
        /// </summary>
        private int _TxtPlayingTime;
        /// <summary>
        /// Answer time limit in 100 ms ticks, set once in BindQsItemInfo and copied back into
        /// TotalTime at each recording start.
        /// </summary>
        private int _TxtTotalTime;
        private string _SyncTitleIndexStyle;
        private object _SyncQsInfoImage;
        private string _SyncQsContent;
        private string _SyncQsYsContent;
        private object _ChineseBgImg;
        private string _SyncQsZhContent;

        /// <summary>
        /// Receives key names from the view. All of them go through OnInputEventReceived, which
        /// debounces them and maps them to the other commands.
        /// </summary>
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(key =>
                {
                    OnInputEventReceived(key);
                }));
            }
        }

        public int TxtPlayingTime
        {
            get
            {
                return _TxtPlayingTime;
            }
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged("TxtPlayingTime");
            }
        }

        public int TxtTotalTime
        {
            get
            {
                return _TxtTotalTime;
            }
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged("TxtTotalTime");
            }
        }

        /// <summary>
        /// Title text such as the label followed by "1/5". It is built in the constructor from
        /// InfoIndex + 1 and the item count.
        /// </summary>
        public string SyncTitleIndexStyle
        {
            get
            {
                return _SyncTitleIndexStyle;
            }
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged("SyncTitleIndexStyle");
            }
        }

        /// <summary>
        /// Bound image source. It is set to a BitmapImage only when the item has a picture file
        /// with a recognised extension.
        /// </summary>
        public object SyncQsInfoImage
        {
            get
            {
                return _SyncQsInfoImage;
            }
            set
            {
                _SyncQsInfoImage = value;
                RaisePropertyChanged("SyncQsInfoImage");
            }
        }

        public string SyncQsContent
        {
            get
            {
                return _SyncQsContent;
            }
            set
            {
                _SyncQsContent = value;
                RaisePropertyChanged("SyncQsContent");
            }
        }

        /// <summary>
        /// Bound text showing the reading speed. BindFiveStarUc fills it from result.speed.
        /// </summary>
        public string SyncQsYsContent
        {
            get
            {
                return _SyncQsYsContent;
            }
            set
            {
                _SyncQsYsContent = value;
                RaisePropertyChanged("SyncQsYsContent");
            }
        }

        #region 中文提示部分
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
        /// The setter also writes GlobalUser.ShowChineseTip, so the choice carries over to the next
        /// item's constructor, which reads it back.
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

        private Visibility _ChineseVisibility = Visibility.Collapsed;
        public Visibility ChineseVisibility
        {
            get
            {
                return _ChineseVisibility;
            }
            set
            {
                _ChineseVisibility = value;
                RaisePropertyChanged("ChineseVisibility");
            }
        }

        /// <summary>
        /// Chinese translation of the sentence, from items[0].zh_translation.
        /// </summary>
        public string SyncQsZhContent
        {
            get
            {
                return _SyncQsZhContent;
            }
            set
            {
                _SyncQsZhContent = value;
                RaisePropertyChanged("SyncQsZhContent");
            }
        }


        #endregion

        #region 发音错误提示部分
        private Visibility _MispronIngVisible;
        /// <summary>
        /// Visibility of the "being diagnosed" hint. It is shown with MispronedVisible hidden, and
        /// the two swap when the practice popup reports a gain.
        /// </summary>
        public Visibility MispronIngVisible
        {
            get { return _MispronIngVisible; }
            set { _MispronIngVisible = value; RaisePropertyChanged("MispronIngVisible"); }
        }

        private Visibility _MispronVisible = Visibility.Collapsed;
        /// <summary>
        /// Outer visibility of the whole mispronunciation hint. It is hidden when recording or
        /// practice starts, and shown again by the diagnosis or practice callbacks.
        /// </summary>
        public Visibility MispronVisible
        {
            get { return _MispronVisible; }
            set { _MispronVisible = value; RaisePropertyChanged("MispronVisible"); }
        }

        private string _TargetPronText;
        /// <summary>
        /// Hint text made of the weak word, a fixed label and the first phoneme of the flagged
        /// phonics.
        /// </summary>
        public string TargetPronText
        {
            get { return _TargetPronText; }
            set { _TargetPronText = value; RaisePropertyChanged("TargetPronText"); }
        }

        private Visibility _MispronedVisible;
        public Visibility MispronedVisible
        {
            get { return _MispronedVisible; }
            set { _MispronedVisible = value; RaisePropertyChanged("MispronedVisible"); }
        }

        private string _TargetWord;
        /// <summary>
        /// Word reported by the practice popup after it raised the score.
        /// </summary>
        public string TargetWord
        {
            get { return _TargetWord; }
            set { _TargetWord = value; RaisePropertyChanged("TargetWord"); }
        }

        #endregion


        #region  统一的Command



        private Visibility _LastButtonVisible;
        private Visibility _NextButtonVisible;

        /// <summary>
        /// Shown unless the navigator says this is the head item. The V key checks this before it
        /// goes back.
        /// </summary>
        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set { _LastButtonVisible = value; RaisePropertyChanged("LastButtonVisible"); }
        }

        /// <summary>
        /// Hidden on load when there is no earlier attempt, and made visible once a recording
        /// stops. The C key checks this before it moves on.
        /// </summary>
        public Visibility NextButtonVisible
        {
            get { return _NextButtonVisible; }
            set { _NextButtonVisible = value; RaisePropertyChanged("NextButtonVisible"); }
        }

        private RelayCommand<string> _BeginMispronCommand;
        /// <summary>
        /// Opens the pronunciation practice popup for the word picked out by the last diagnosis. It
        /// first disables the score item's play icon and hides the hint, then sends the popup model
        /// with this instance's FinishedCallback. Setting m_isMispronOpend blocks keyboard
        /// shortcuts until the popup's close message clears it.
        /// </summary>
        public RelayCommand<string> BeginMispronCommand
        {
            get
            {
                return _BeginMispronCommand ?? (_BeginMispronCommand = new RelayCommand<string>(s =>
                {
                    if (this.m_currentScoreItemModel != null)
                    {
                        m_currentScoreItemModel.PlayingIconEnable = false;
                    }
                    this.MispronVisible = Visibility.Hidden;

                    if (this.m_wordsItem != null && this.m_phonics != null && this.m_paperMispron != null)
                    {
                        this.ResetAudioButtonStatus();
                        string audiopath = File.Exists(_waveFileName) ? _waveFileName : this.HistoryItem.user_answer;

                        MisSentencesPopupModel popupModel = new MisSentencesPopupModel(this.m_wordsItem, this.m_phonics, this.m_paperMispron, 1);
                        popupModel.FinishedCallback = this.OnmisSentencesFinished;
                        Messenger.Default.Send(popupModel, "OpenMispronPopup");
                        m_isMispronOpend = true;
                    }

                }));
            }
        }

        /// <summary>
        /// Called by the popup when practice ends. A gain of zero or less changes nothing; a
        /// positive gain switches the hint from "needs attention" to "improved" and names the word.
        /// </summary>
        private void OnmisSentencesFinished(float increaseScore, string word)
        {
            if (increaseScore <= 0)
            {
                return;
            }
            this.MispronVisible = Visibility.Visible;
            this.MispronIngVisible = Visibility.Hidden;
            this.TargetWord = word;
            this.MispronedVisible = Visibility.Visible;
        }

        private RelayCommand<string> _ChineseMouseEnterCommon;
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

        private RelayCommand<string> _ChineseMouseLeaveCommon;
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

        /// <summary>
        /// The hover images swap only while the tip is not locked open. Once locked, the image set
        /// by the toggle and constructor stays in place.
        /// </summary>
        private void ChineseMouseEnter()
        {
            if (!ChineseBgLock)
                ChineseBgImg = "/Plugin.Exam.Qs;component/Resources/Imgs/pred_bd.png";
        }

        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock)
                ChineseBgImg = "/Plugin.Exam.Qs;component/Resources/Imgs/pred_bd_new.png";
        }

        private RelayCommand<string> _ChineseCommand;
        public RelayCommand<string> ChineseCommand
        {
            get
            {
                // Toggles the Chinese tip. Locking it shows the translation, and unlocking it
                // hides it again. Because of the property setter, the choice is also stored
                // globally.
                return _ChineseCommand ?? (_ChineseCommand = new RelayCommand<string>(s =>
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
            }
        }

        private RelayCommand<string> _CloseExamCommand;

        public RelayCommand<string> CloseExamCommand
        {
            get
            {
                return _CloseExamCommand ?? (_CloseExamCommand = new RelayCommand<string>(s =>
                {

                }));
            }
        }

        private RelayCommand<string> _PlayAudioCommand;

        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return _PlayAudioCommand ?? (_PlayAudioCommand = new RelayCommand<string>(s =>
                {
                    // A manual play ends auto-continue mode first, so that OnPlaybackStopped1 does
                    // not start a recording on its own.
                    AutoGoOn = false;
                    PlayAudio();
                }));
            }
        }

        /// <summary>
        /// Stops any running recording before it touches playback, because the recorder and player
        /// are shared through GlobalUser. After that it acts as a toggle: if the model audio is
        /// playing it is stopped, otherwise it starts from _syncQsContentAudio.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                // Setting PlayTime to TotalTime marks the progress as full, and the timer is
                // stopped so it does not keep counting after the recorder is gone.
                PlayTime = TotalTime;
                _dTimer?.Stop();
                RecordingEnable = false;
            }

            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                PlayingIconEnable = false;
            }
            else
            {
                if (string.IsNullOrEmpty(_syncQsContentAudio))
                {
                    return;
                }
                PlayAudio1(_syncQsContentAudio, true);
                PlayingIconEnable = true;
            }
        }

        private RelayCommand<string> _RecordingCommand;

        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s =>
                {
                    // Starting or stopping a recording hides any earlier mispronunciation hint and
                    // leaves auto-continue mode.
                    this.MispronVisible = Visibility.Hidden;
                    AutoGoOn = false;
                    Recording();
                }));
            }
        }

        /// <summary>
        /// Toggle: if recording, it stops and fills the progress to TotalTime. Otherwise it resets
        /// the progress, sends the scoring request and starts the recorder. UpdateAnswer runs first
        /// so the score request carrying this instance's tagUrl and _waveFileName is sent before
        /// the recorder starts.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                PlayTime = TotalTime;
                TxtPlayingTime = TotalTime;
            }
            else
            {
                if (string.IsNullOrEmpty(_syncQsContentAudio))
                {
                    return;
                }
                // TotalTime is restored from TxtTotalTime at each start, so a limit changed
                // elsewhere in the meantime is put back to the value set when the item was bound.
                TotalTime = TxtTotalTime;
                PlayTime = TxtPlayingTime = 0;

                UpdateAnswer();
                PlayRecorder1();
                RecordingEnable = true;
            }
        }


        /// <summary>
        /// Once a recording ends, the Next button is shown even for an item with no earlier
        /// attempt, so the C key and the Next button work from then on.
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
            NextButtonVisible = Visibility.Visible;
        }

        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            // In auto-continue mode, recording starts 1.5 seconds after the model audio ends, unless
            // auto mode was turned off or the item was left meanwhile. The wait runs off the UI
            // thread, and the work then returns to the dispatcher.
            if (AutoGoOn)
            {
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(1500);
                    if (!AutoGoOn || PredView == null) return;

                    PredView.Dispatcher.Invoke(new Action(() =>
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                        Recording();
                    }));
                });

            }
        }

        /// <summary>
        /// Entry point of auto-continue: the model audio is played, and when it ends
        /// OnPlaybackStopped1 starts the recording after a delay.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            PlayAudio();
        }

        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> LastOneCommand
        {
            get
            {
                // Does nothing on the first item (CurIndex 0). Otherwise it leaves auto mode and
                // disposes this instance before sending the navigation message, so this instance
                // no longer receives score or audio messages for the item it is leaving.
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s =>
                {
                    if (CurIndex == 0)
                    {
                        return;
                    }
                    AutoGoOn = false;
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), ExamQuestionNavigate.ModelTarget);

                }));
            }
        }

        private RelayCommand<string> _NextOneCommand;

        public RelayCommand<string> NextOneCommand
        {
            get
            {
                // On the last item it records in GlobalUser that the score was obtained before
                // moving on.
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(s =>
                {
                    if (IsLatestItem)
                    {
                        GlobalUser.DoneScore = ScoreType.qsScoreGot;
                    }
                    AutoGoOn = false;

                    PlayNextOne();

                }));
            }
        }

        /// <summary>
        /// Dispose runs before the message is sent, because the receiver may build the next item's
        /// view model right away. AutoNext marks the move as forward, and it is sent on the
        /// ExamQuestionNavigate name token, unlike the ModelTarget token used for going back.
        /// </summary>
        private void PlayNextOne()
        {
            Dispose();

            ExamQuestionNavigate Navigate = new ExamQuestionNavigate(0, 0, 0, false);
            Navigate.AutoNext = true;
            Messenger.Default.Send(Navigate, nameof(ExamQuestionNavigate));

        }
        #endregion
        #endregion

        /// <summary>
        /// Each instance gets a GUID-based tagUrl, so a score callback sent on that token reaches
        /// only the instance that asked for it. Each registration is preceded by an unregister so
        /// that building the model twice does not add duplicate handlers.
        /// </summary>
        public TaskPredViewVM()
            : base()
        {
            this.tagUrl = $"TaskPredViewVM_{Guid.NewGuid()}";

            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, this.tagUrl);
            Messenger.Default.Register<SyncScoreCallbckMessage>(
               this,
               this.tagUrl,
               message => OnScoreCallback(message));

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MisSentencesPopupModel.CloseMessageModelTarget);
            // A first-play message on the shared token disposes this instance, while one on the
            // _Self token plays this item's audio.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget, message => Dispose());

            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget_Self);
            Messenger.Default.Register<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget_Self, message => OnSyncFirstPlayAudio(message));

            // The popup's close message on this token clears the mispronunciation state and lets
            // keys through again.
            Messenger.Default.Register<string>(this, MisSentencesPopupModel.CloseMessageModelTarget, message => CloseMispronPopup(message));
        }

        /// <summary>
        /// Sets the index and count and creates the progress timer. The 100 ms interval is why
        /// TotalTime and PlayTime count in tenths of a second.
        /// </summary>
        public TaskPredViewVM(int qsIndex, int qsCount)
            : this()
        {
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;

            _dTimer = new System.Windows.Threading.DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }

        private bool m_isMispronOpend = false;
        /// <summary>
        /// Starts at construction time, so any key pressed within the first 500 ms after the item
        /// is built is ignored by the debounce.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// Chains through the other two constructors, so the registrations and the timer exist
        /// before the view is touched. PredView has to be assigned before the score panels are
        /// hidden and BindQsItemInfo runs, because both write into the view. The score, star and
        /// digit panels start hidden and are shown only once a result or history is bound.
        /// </summary>
        public TaskPredViewVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item history, TaskPredView predView, ExamQuestionNavigate questionNavigater, int qsCount)
            : this(questionNavigater.QsIndex, qsCount)
        {

            this.HistoryItem = history;
            this.m_questionNavigater = questionNavigater;
            this.PaperInfoItem = syncQsItem;
            this.SyncTitleIndexStyle = $"内容跟读{questionNavigater.InfoIndex + 1}/{qsCount}";

            PredView = predView;

            PredView.FiveStarBoxBorder.Visibility = Visibility.Hidden;
            PredView.ScoreBoxView.Visibility = Visibility.Hidden;
            PredView.ScorePanel.Visibility = Visibility.Hidden;

            //中文提示
            this.ChineseBgLock = GlobalUser.ShowChineseTip;
            // Restores the tip state saved by an earlier item, using the locked image when the tip
            // is shown.
            this.ChineseVisibility = ChineseBgLock ? Visibility.Visible : Visibility.Hidden;
            this.ChineseBgImg = ChineseBgLock ? "/Plugin.Exam.Qs;component/Resources/Imgs/pred_bd.png" : "/Plugin.Exam.Qs;component/Resources/Imgs/pred_bd_new.png";

            //绑定Qsitem的基本信息
            BindQsItemInfo();
        }

        /// <summary>
        /// Adds the single HistoryScoreItemView in grid column 1, row 0, hidden. BindUserScoreBox
        /// creates it only when the panel is empty and then always reads it back as Children[0].
        /// </summary>
        private void GenerateScoreBoxView()
        {
            HistoryScoreItemView item = new HistoryScoreItemView();
            item.SetValue(Grid.ColumnProperty, 1);
            item.SetValue(Grid.RowProperty, 0);
            item.Margin = new Thickness(20, 0, 10, 0);
            item.Visibility = Visibility.Hidden;
            PredView.ScoreBoxView.Children.Add(item);
        }

        /// <summary>
        /// Debounces keys to one every 500 ms. Keys are also ignored while the practice popup is
        /// open. Only an accepted key updates the timestamp, so a burst of rejected keys does not
        /// push the window back. The command runs on the view's dispatcher because the input may
        /// arrive off the UI thread.
        /// </summary>
        private void OnInputEventReceived(string message)
        {
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }

            if (m_isMispronOpend == true)
            {
                return;
            }
            m_lastPressKeyTime = DateTime.Now;
            PredView.Dispatcher.Invoke(new Action(() =>
            {
                ExcuteKeyboardInputCommend(message);
            }));
        }

        /// <summary>
        /// Z plays or stops the model audio, X starts or stops the recording, C goes to the next
        /// item and V to the previous one. C and V act only while their button is visible. Other
        /// keys are ignored.
        /// </summary>
        private void ExcuteKeyboardInputCommend(string message)
        {
            switch (message)
            {
                case "Z":
                    PlayAudioCommand.Execute(string.Empty);
                    break;
                case "X":
                    RecordingCommand.Execute(string.Empty);
                    break;
                case "C":
                    if (NextButtonVisible == Visibility.Visible)
                    {
                        NextOneCommand.Execute(string.Empty);
                    }
                    break;
                case "V":
                    if (LastButtonVisible == Visibility.Visible)
                    {
                        LastOneCommand.Execute(string.Empty);
                    }
                    break;
            }
        }
        #region 数据绑定
        /// <summary>
        /// Fills the view from items[0] only: the sentence and its answer text, the audio source,
        /// the translation and the optional picture. It then shows any earlier attempt through
        /// BindUserScoreBox(null).
        /// </summary>
        private void BindQsItemInfo()
        {

            PlayTime = TxtPlayingTime = 0;
            // The limit is the answer time plus five seconds, in 100 ms ticks. For example, an
            // item_answer_second of 8 gives (8 + 5) * 10 = 130 ticks, which is 13 seconds.
            TotalTime
                = this.TxtTotalTime =
                (PaperInfoItem.items[0].item_answer_second + 5) * 10;

            _Recording = RecordState.UnRecord;

            SyncQsContent = PaperInfoItem.items[0].answers[0].answer_content;

            _syncQsContentAudio = PaperInfoItem.items[0].source_content;

            // The plain sentence is shown as one centred TextBlock. After scoring,
            // BindUserAnswerContent replaces it with one TextBlock per word.
            PredView.QsItemContent.Children.Clear();

            //显示中文翻译
            SyncQsZhContent = PaperInfoItem.items[0].zh_translation;

            TextBlock item = new TextBlock();
            item.Text = SyncQsContent;
            item.HorizontalAlignment = HorizontalAlignment.Center;
            item.TextWrapping = TextWrapping.Wrap;
            item.FontSize = 28;
            item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ff333333"));
            this.PredView.QsItemContent.Children.Add(item);

            #region 加载文本说明
            // Takes the text after the last dot, upper-cased, and looks for it inside the
            // upper-cased extension list. For example, "a/photo.png" gives "PNG", which matches.
            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content)
                        && ".jpg.png.gif.bmp".ToUpper().Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                // The picture name is appended to GlobalApi.SupplyImageUrl and passed through
                // WebApiProxy.GetRedirectUrl before the bitmap is created.
                string imgPath = WebApiProxy.GetRedirectUrl(GlobalApi.SupplyImageUrl + PaperInfoItem.items[0].img_source_content);
                SyncQsInfoImage = new BitmapImage(new Uri(imgPath));
            }

            #endregion

            BindUserScoreBox(null);
        }

        /// <summary>
        /// Token for this instance's score messages, set in the constructor to "TaskPredViewVM_"
        /// plus a new GUID.
        /// </summary>
        private string tagUrl = "";
        /// <summary>
        /// With a message it shows a fresh score; with null it shows the stored HistoryItem, if
        /// there is one. A message is ignored unless its ModelTarget equals tagUrl, its EType is
        /// "success" and it has a result. Any exception is logged rather than raised, so a bad
        /// result can leave the view partly updated.
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage msg = null)
        {
            try
            {
                if (PredView.ScoreBoxView.Children.Count == 0)
                {
                    GenerateScoreBoxView();
                }

                if (null != msg)
                {
                    if (msg.ModelTarget != tagUrl)
                        return;
                    if (msg.EType != "success")
                        return;
                    if (null == msg.ScoreResult?.result)
                        return;
                    HistoryScoreItemView item = PredView.ScoreBoxView.Children[0] as HistoryScoreItemView;
                    if (null != item)
                    {
                        if (item.Visibility != Visibility.Visible)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        // A new score item model replaces the old one each time, and
                        // m_currentScoreItemModel keeps it so that BeginMispronCommand can disable
                        // its play icon.
                        m_currentScoreItemModel = new HistoryScoreItemViewModel(this, this.tagUrl, msg.ScoreResult, 1);
                        item.DataContext = m_currentScoreItemModel;
                    }

                    // The history record is updated before the view is repainted, so HistoryItem
                    // already holds the new audio URL and score when the diagnosis and the popup
                    // use it.
                    RefreshHistory(msg);

                    PredView.ScoreBoxView.Visibility = Visibility.Visible;

                    BindUserAnswerContent(msg.ScoreResult.result.words.ToJson());

                    BindFiveStarUc(msg.ScoreResult);
                    BindUserScore(Convert.ToInt32(msg.ScoreResult.result.overall));

                    //同步播放语音
                    PlayScoreAudio(Convert.ToInt32(msg.ScoreResult.result.overall) / 100f);
                    // The overall score is divided by 100 for PlayScoreAudio. For example, an
                    // overall of 85 becomes 0.85, which selects the third clip.
                    DealWithAutoGoonAndMispron(msg);

                }
                else if (null != HistoryItem)
                {
                    // An earlier attempt with an empty score_result shows nothing. Unlike the live
                    // path, the history path plays no feedback audio and draws no score digits.
                    if (!string.IsNullOrEmpty(HistoryItem.score_result))
                    {
                        // Backslashes are removed from the stored JSON before parsing. The word
                        // list below is read from the same parsed result.
                        ScoreRoot root = JsonHelper.FromJson<ScoreRoot>(HistoryItem.score_result.Replace("\\", ""));
                        #region 新版评分柱
                        // Same reuse of the single score item as for a live result, here fed from
                        // the parsed history JSON.
                        HistoryScoreItemView item = PredView.ScoreBoxView.Children[0] as HistoryScoreItemView;
                        if (null != item)
                        {
                            if (item.Visibility != Visibility.Visible)
                            {
                                item.Visibility = Visibility.Visible;
                            }
                            m_currentScoreItemModel = new HistoryScoreItemViewModel(this, this.tagUrl, root, 1);
                            item.DataContext = m_currentScoreItemModel;
                        }
                        PredView.ScoreBoxView.Visibility = Visibility.Visible;
                        #endregion
                        BindUserAnswerContent(root.result.words.ToJson());

                        BindFiveStarUc(root);
                    }
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("TaskPredViewVM_BindUserScoreBox", ex);
            }
        }
        private void DealWithAutoGoonAndMispron(SyncScoreCallbckMessage msg)
        {
            BeginMispron(msg);
        }

        /// <summary>
        /// If there is an earlier attempt, its score (overall / 100), audio URL and JSON are
        /// overwritten in place. Otherwise a new local record is added with item score 100, and
        /// HistoryItem is looked up again by the question id and item id. That lookup finds nothing
        /// if the paper detail has no question containing this info_id.
        /// </summary>
        private void RefreshHistory(SyncScoreCallbckMessage msg)
        {
            if (this.HistoryItem != null)
            {
                this.HistoryItem.exam_score = msg.ScoreResult.result.overall / 100f;
                this.HistoryItem.user_answer = msg.ScoreResult.audioUrl;
                this.HistoryItem.score_result = JsonHelper.ToJson(msg.ScoreResult);
            }
            else
            {
                // Finds the question id of the paper question whose info list contains this item's
                // info_id. It is null if none matches or there is no paper detail.
                string questionID = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d => d.info.Exists(i => i.info_id == this.PaperInfoItem.info_id))?.qs_id;

                SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(msg, this.PaperInfoItem.items[0].item_id, questionID, 100);

                this.HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault
                    (e =>
                    e.qs_id == questionID &&
                    e.item_id == this.PaperInfoItem.items[0].item_id);
            }
        }


        private void OnSentencesDiagnosisCallback(WordsItem wordsItem, Phonics phonics, PaperMispron paperMispron)
        {
            TargetPronText = wordsItem.word + "需要更加注意发音::::  " + phonics.phoneme[0] + "  ";
            MispronedVisible = Visibility.Hidden;
            MispronIngVisible = Visibility.Visible;
            MispronVisible = Visibility.Visible;
        }

        /// <summary>
        /// The diagnosis worker is started from its constructor and reports through
        /// OnSentencesDiagnosisWorkCallback. No reference to it is kept.
        /// </summary>
        private void BeginMispron(SyncScoreCallbckMessage msg)
        {
            new SentencesDiagnosisWork(msg.ScoreResult, this.OnSentencesDiagnosisWorkCallback, 1);
        }

        /// <summary>
        /// The worker may report nulls when there is nothing to practise; then the hint state is
        /// left as it is. Otherwise it stores the three values that BeginMispronCommand needs and
        /// shows the "needs attention" hint with the first phoneme.
        /// </summary>
        private void OnSentencesDiagnosisWorkCallback(WordsItem wordsItem, Phonics phonics, PaperMispron paperMispron)
        {
            if (wordsItem == null || phonics == null || paperMispron == null)
            {
                return;
            }

            m_wordsItem = wordsItem;
            m_phonics = phonics;
            m_paperMispron = paperMispron;
            TargetPronText = wordsItem.word + "需要更加注意发音哦:  " + phonics.phoneme[0] + "  ";

            MispronIngVisible = Visibility.Visible;
            MispronedVisible = Visibility.Hidden;
            MispronVisible = Visibility.Visible;
        }

        /// <summary>
        /// Unregisters itself first, so only the first message on the _Self token ever plays audio
        /// for this instance.
        /// </summary>
        private void OnSyncFirstPlayAudio(FirstPlayAudioMessage message)
        {
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget_Self);
            PlayFirstAudio(message.AudioStr);
        }

        /// <summary>
        /// Stops any recording and resets progress to zero, unlike PlayAudio, which fills it. If
        /// audio is already playing on the item with QsIndex 0, this call only stops it and
        /// returns. For other items it stops the audio and restarts this item's model audio.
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
                if (this.QsIndex == 0)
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

            if (!string.IsNullOrEmpty(_syncQsContentAudio))
            {
                PlayAudio1(_syncQsContentAudio, true);
                PlayingIconEnable = true;
            }
        }

        /// <summary>
        /// Shows a result given as a JSON string. Backslashes are removed before parsing, as in the
        /// history path, and then the stars, the digits and the coloured words are drawn.
        /// </summary>
        public override void ShowPlayingResult(string result)
        {
            var root = JsonHelper.FromJson<ScoreRoot>(result.Replace("\\", ""));
            BindFiveStarUc(root);
            BindUserScore(Convert.ToInt32(root.result.overall));
            BindUserAnswerContent(root.result.words.ToJson());
        }

        /// <summary>
        /// Rebuilds the three rating items for fluency, pronunciation and integrity in grid columns
        /// 0 to 2. The border is hidden at the start and shown only at the end, so if any step
        /// throws, the rebuild is logged and the border stays hidden.
        /// </summary>
        private void BindFiveStarUc(ScoreRoot scoreRoot)
        {
            try
            {
                PredView.FiveStarBoxBorder.Visibility = Visibility.Hidden;
                SyncQsYsContent = "";
                PredView.FiveStarBox.Children.Clear();
                this.SyncQsYsContent = string.Format("朗读速度：{0} 词/分钟", scoreRoot.result.speed);

                var fiveStarItem1 = new EvaluationScoreItemView();
                var eval = new EvaluationScoreItemViewModel("流利度", Convert.ToSingle(scoreRoot.result.fluency));
                fiveStarItem1.DataContext = eval;
                fiveStarItem1.SetValue(Grid.ColumnProperty, 0);
                fiveStarItem1.SetValue(Grid.RowProperty, 0);
                PredView.FiveStarBox.Children.Add(fiveStarItem1);

                var fiveStarItem2 = new EvaluationScoreItemView();
                eval = new EvaluationScoreItemViewModel("发音准确度", Convert.ToSingle(scoreRoot.result.pronunciation));
                fiveStarItem2.DataContext = eval;
                fiveStarItem2.SetValue(Grid.ColumnProperty, 1);
                fiveStarItem2.SetValue(Grid.RowProperty, 0);
                PredView.FiveStarBox.Children.Add(fiveStarItem2);

                var fiveStarItem3 = new EvaluationScoreItemView();
                eval = new EvaluationScoreItemViewModel("完整性", Convert.ToSingle(scoreRoot.result.integrity));
                fiveStarItem3.DataContext = eval;
                fiveStarItem3.SetValue(Grid.ColumnProperty, 2);
                fiveStarItem3.SetValue(Grid.RowProperty, 0);
                PredView.FiveStarBox.Children.Add(fiveStarItem3);

                PredView.FiveStarBox.Visibility = Visibility.Visible;
                PredView.FiveStarBoxBorder.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("给evaluationbox赋值时异常：", ex);
            }
        }


        /// <summary>
        /// Counts one tick per 100 ms until PlayTime reaches TotalTime, then calls CleanUp. With
        /// the 130-tick example, CleanUp runs on the tick after PlayTime reaches 130.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            // When answering is switched off, the timer is stopped and dropped. Every later use of
            // _dTimer allows for it being null.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }

            if (PlayTime < TotalTime)
            {
                PlayTime++;
                TxtPlayingTime = PlayTime;
            }
            else
            {
                CleanUp();
            }
        }
        #endregion
        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }


        /// <summary>
        /// For the last item with no earlier attempt, FinishedTask runs on a background task. The
        /// timer stop, progress reset and repaint are marshalled to the view's dispatcher, because
        /// the score callback may arrive on another thread.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            if (this.IsLatestItem && this.HistoryItem == null)
            {
                Task.Factory.StartNew(() => FinishedTask());
            }

            PredView.Dispatcher.Invoke(new Action(() =>
           {
               #region  设置一个计时器暂停
               if (_dTimer != null && _dTimer.IsEnabled)
               {
                   _dTimer.Stop();
               }
               PlayTime = TxtPlayingTime = 0;
               PlayingIconEnable = false;
               #endregion
               this.BindUserScoreBox(msg);
           }));
        }

        /// <summary>
        /// Parses the scored words as a WordsItem list. If that gives null, it tries the WordB
        /// array form instead, and the fallback also handles a null array. Each word becomes its
        /// own TextBlock, replacing the plain sentence.
        /// </summary>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                var wordsList = JsonHelper.FromJson<List<WordsItem>>(answerText);
                if (wordsList == null)
                {
                    var list = JsonHelper.FromJson<WordB[]>(answerText);

                    BindUserAnswerContentAnother(list);

                    return;
                }
                PredView.QsItemContent.Children.Clear();
                TextBlock item = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {

                    item = new TextBlock();
                    // Paragraph tags are stripped from each word without regard to case, for
                    // example "<p>Hello</P>" becomes "Hello".
                    item.Text = Regex.Replace(wordsList[i].word, @"<\/?p>", "", RegexOptions.IgnoreCase);
                    // Four colour bands by word score: above 75, above 60 up to 75, above 30 up to
                    // 60, and everything else. For example, 75 falls in the second band, 60 in the
                    // third and 30 in the last.
                    float score = wordsList[i].scores.overall;
                    if (score > 75)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF239FFF"));
                    }
                    else if (score > 60 && score <= 75)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF94BF07"));
                    }
                    else if (score > 30 && score <= 60)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE0A806"));
                    }
                    else
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF0000"));
                    }
                    item.FontSize = 28;
                    item.Margin = new Thickness(0, 0, 6, 0);
                    this.PredView.QsItemContent.Children.Add(item);
                }

            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Same drawing and bands as BindUserAnswerContent, for WordB words. A null array falls
        /// back to the words in GlobalUser.LastSpecialScoreJson, and it returns without change if
        /// that JSON is empty or does not parse.
        /// </summary>
        private void BindUserAnswerContentAnother(WordB[] sentList)
        {
            try
            {
                if (sentList == null)
                {
                    if (string.IsNullOrEmpty(GlobalUser.LastSpecialScoreJson))
                    {
                        return;
                    }
                    var scoreRoot = JsonHelper.FromJson<Rootobject>(GlobalUser.LastSpecialScoreJson);

                    if (scoreRoot == null)
                    {
                        return;
                    }
                    sentList = scoreRoot.result.words;
                }

                PredView.QsItemContent.Children.Clear();
                TextBlock item = new TextBlock();

                for (int i = 0; i < sentList.Count(); i++)
                {
                    item = new TextBlock();
                    item.Text = Regex.Replace(sentList[i].word, @"<\/?p>", "", RegexOptions.IgnoreCase);
                    if (sentList[i].scores.overall > 75)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF239FFF"));
                    }
                    else if (sentList[i].scores.overall > 60 && sentList[i].scores.overall <= 75)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF94BF07"));
                    }
                    else if (sentList[i].scores.overall > 30 && sentList[i].scores.overall <= 60)
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE0A806"));
                    }
                    else
                    {
                        item.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF0000"));
                    }
                    item.FontSize = 28;
                    item.Margin = new Thickness(0, 0, 6, 0);
                    this.PredView.QsItemContent.Children.Add(item);
                }

            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Splits the score into decimal digits and shows one digit image each, without leading
        /// zeros. For example, 87 gives 0, 8 and 7, so the images are "8" and "7". 100 gives 1, 0
        /// and 0, and the tens zero is kept because a hundreds digit is present. 5 shows only "5",
        /// and 0 shows a single "0".
        /// </summary>
        private void BindUserScore(int score)
        {
            int singlenum = 0;
            int tennum;
            int hundrednum;

            hundrednum = score / 100;
            score = score % 100;

            tennum = score / 10;
            score = score % 10;

            singlenum = score / 1;

            PredView.ScorePanel.Visibility = Visibility.Hidden;
            PredView.ScoreInfopanel.Children.Clear();

            Image img;
            if (hundrednum != 0)
            {
                img = GetScoreImage(hundrednum);
                img.Width = 36;
                img.Height = 56;
                PredView.ScoreInfopanel.Children.Add(img);
            }
            if (tennum != 0 || (hundrednum > 0 && tennum == 0))
            {
                img = GetScoreImage(tennum);
                img.Width = 36;
                img.Height = 56;
                PredView.ScoreInfopanel.Children.Add(img);
            }
            if (singlenum >= 0)
            {
                img = GetScoreImage(singlenum);
                img.Width = 36;
                img.Height = 56;
                PredView.ScoreInfopanel.Children.Add(img);
            }

            if (hundrednum + tennum + singlenum >= 0)
            {
                PredView.ScorePanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks a feedback clip from a 0 to 1 score: below 0.6, below 0.8, below 0.9, or 0.9 and
        /// above. It plays it from the SystemAudio folder under the application base directory.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string AudioFileName = string.Empty;
            if (Score < 0.6)
            {
                AudioFileName = "today_conti_lowScore.mp3";
            }
            else if (Score < 0.8)
            {
                AudioFileName = "today_good_conti.mp3";
            }
            else if (Score < 0.9)
            {
                AudioFileName = "today_special_good_conti.mp3";
            }
            else
            {
                AudioFileName = "today_conti_fullScore.mp3";
            }
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemAudio", AudioFileName));
        }

        /// <summary>
        /// Maps a single digit 0 to 9 to its resource bitmap. Any other value shows the zero image.
        /// The height set here is overwritten by BindUserScore.
        /// </summary>
        private Image GetScoreImage(int score)
        {
            Image img = new Image();
            img.Height = 58;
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
        /// Builds the scoring request for items[0], with the expected answer text passed through
        /// ToDBC and Zh2En, an item score of 100 and an empty user answer. It is sent on
        /// SyncScoreMessage.ModelTarget along with this instance's tagUrl and the recording file
        /// name.
        /// </summary>
        private void UpdateAnswer()
        {
            Paper_ItemsItem item = this.PaperInfoItem.items[0];

            SubmitRecordModel request = new SubmitRecordModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId, //答卷id
                item_id = item.item_id,//子题id(或小题id)
                item_score = 100,
                exam_score = 0,
                user_answer = "",//用户答案
                item_answer = item.answers[0].answer_content.ToDBC().Zh2En(),
                item_answer_type = 2,
                precision = 1,//发音正确百分比（0.4）
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = item.item_no,
                score_type = ScoreType.exam// 查看评分细节
            };

            // The tagUrl given here is the token the score result is expected back on. The
            // constructor registered OnScoreCallback for it, and BindUserScoreBox rejects any
            // other target.
            ExamScoreNavigateMessage message
                = new ExamScoreNavigateMessage(this.tagUrl, request, this._waveFileName, EngineQsType.onePagePred, "success");
            message.Conversion = 100;
            message.OnRealTime = true;
            Messenger.Default.Send<ExamScoreNavigateMessage>(message, SyncScoreMessage.ModelTarget);
        }

        /// <summary>
        /// Runs when the practice popup closes. It forgets the diagnosed word so
        /// BeginMispronCommand does nothing until a new diagnosis, and it lets keyboard shortcuts
        /// through again.
        /// </summary>
        private void CloseMispronPopup(string message)
        {
            m_wordsItem = null;
            m_phonics = null;
            m_paperMispron = null;
            m_isMispronOpend = false;
        }

        /// <summary>
        /// Sets the navigation buttons: Back is hidden on the head item, the Next button's text
        /// marks the last item as the finish, and Next stays collapsed until there is an earlier
        /// attempt or a recording ends.
        /// </summary>
        public void LoadData()
        {
            this.LastButtonVisible = this.m_questionNavigater.IsHead ? Visibility.Hidden : Visibility.Visible;
            this.NextOrCompleteText = this.IsLatestItem ? "完成" : "下一题";
            this.NextButtonVisible = this.HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Declared with new, so only calls made through a TaskPredViewVM reference reach it; a
        /// call through the base type runs only base.Dispose. It removes every registration the
        /// constructor made and drops the view, so a delayed recording start finds PredView null
        /// and stops.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, this.tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, QsBaseViewModel.FirstPlayAudioModelTarget_Self);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MisSentencesPopupModel.CloseMessageModelTarget);
            Messenger.Default.Unregister<string>(this, MisSentencesPopupModel.CloseMessageModelTarget);

            this.PredView = null;
            this._QsItemContent = null;

            base.Dispose();
        }
    }
}
