/*
 * Runs one phonetic-symbol read-aloud question. It shows the word, its phonetic line and an
 * optional picture from the first item of a paper info item, records the learner, and sends the
 * recording off for scoring through the MvvmLight messenger. The constructor chain registers a
 * score handler under a per-instance tag and builds a 100 ms progress timer. BindQsItemInfo then
 * fills the view and may start recording on its own. Recording toggles the shared recorder, and
 * UpdateAnswer sends the scoring request. OnScoreCallback takes the result, updates the global
 * attempt list and, on the UI thread, recolours letters and phonemes by score and may move on.
 * GlobalUser.Recorder, GlobalUser.WavePlayer and AutoGoOn are shared with the base class, and
 * Dispose must run before leaving the question so that handlers are released and pending delayed
 * tasks stop.
 */
using MELRERO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using NAudio.Wave;
using ST.Common;
using ST.Common.WebApi;
using ST.Common.ToolsHelper;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.ViewModel;
using Plugin.Exam.Qs.Properties;
using Framework.Logging;
using VoiceRecorder.Audio;
using Framework.Engine;

namespace Plugin.Exam.Qs.HomWork.SoundMark
{
    public class TaskSoundMarkVM : QsBaseViewModel
    {
        /// <summary>
        /// Only items[0] of this info item is read anywhere in this class: text, audio, keyword,
        /// image, answer time and answer.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Earlier attempt for this item, or null if there is none. LoadData uses it to decide
        /// whether Next is shown, and OnScoreCallback fills it after the first score so that
        /// BindUserScoreBox can write the new result into it.
        /// </summary>
        Exam_Attend_Result_Item HistoryItem;
        private TaskSoundMarkView SoundMarkView;
        public const string ViewName = "TaskSoundMarkVM";
        /// <summary>
        /// Static, so every instance shares it and each full constructor overwrites it. LoadData
        /// reads IsHead from whichever navigator was stored last.
        /// </summary>
        private static ExamQuestionNavigate m_questionNavigater;
        private SimpleDialogVM _DialogVm;
        public SimpleDialogVM DialogVm
        {
            get { return _DialogVm; }
            set
            {
                _DialogVm = value;
                this.RaisePropertyChanged("DialogVm");
            }
        }

        private string _QuestionEnglish;
        public string QuestionEnglish
        {
            get { return _QuestionEnglish; }
            set
            {
                _QuestionEnglish = value;
                this.RaisePropertyChanged("QuestionEnglish");
            }
        }

        /// <summary>
        /// Path of the question audio taken from source_content. When it is empty, Recording will
        /// not start a recording and PlayAudio plays nothing.
        /// </summary>
        private string m_QuestionEnglishAudio = "";

        private string _EnglishSoundmark;
        public string EnglishSoundmark
        {
            get { return _EnglishSoundmark; }
            set
            {
                _EnglishSoundmark = value;
                this.RaisePropertyChanged("EnglishSoundmark");
            }
        }

        /// <summary>
        /// Becomes true when the keyword JSON has an empty sp value. A fresh score then redraws the
        /// word as coloured letters in BindUserScoreBox.
        /// </summary>
        bool _IsSpell = false;

        private string _LastScore;
        public string LastScore
        {
            get { return _LastScore; }
            set
            {
                _LastScore = value;
                this.RaisePropertyChanged("LastScore");
            }
        }


        /// <summary>
        /// Counted in timer ticks, not seconds: the timer fires every 100 ms, so 30 means 3
        /// seconds.
        /// </summary>
        private int _TxtPlayingTime;
        public int TxtPlayingTime
        {
            get { return _TxtPlayingTime; }
            set
            {
                _TxtPlayingTime = value;
                this.RaisePropertyChanged("TxtPlayingTime");
            }
        }


        /// <summary>
        /// Set once in BindQsItemInfo to item_answer_second * 10. Recording copies it back into
        /// TotalTime, so each attempt gets the full limit.
        /// </summary>
        private int _TxtTotalTime;
        public int TxtTotalTime
        {
            get { return _TxtTotalTime; }
            set
            {
                _TxtTotalTime = value;
                this.RaisePropertyChanged("TxtTotalTime");
            }
        }

        private string _SyncTitleIndexStyle;
        public string SyncTitleIndexStyle
        {
            get { return _SyncTitleIndexStyle; }
            set
            {
                _SyncTitleIndexStyle = value;
                this.RaisePropertyChanged("SyncTitleIndexStyle");
            }
        }

        private object _SyncQsInfoImage;
        public object SyncQsInfoImage
        {
            get { return _SyncQsInfoImage; }
            set
            {
                _SyncQsInfoImage = value;
                this.RaisePropertyChanged("SyncQsInfoImage");
            }
        }

        /// <summary>
        /// Bound opacity for the score flash. After a score it is animated from 0.01 to 1 and then
        /// back to 0.
        /// </summary>
        private double _FlickerOpacity;
        public double FlickerOpacity
        {
            get { return _FlickerOpacity; }
            set
            {
                _FlickerOpacity = value;
                this.RaisePropertyChanged("FlickerOpacity");
            }
        }

        private bool _IsPageEnabled = true;
        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                this.RaisePropertyChanged("IsPageEnabled");
            }
        }

        private Visibility _HistoryVisible;
        public Visibility HistoryVisible
        {
            get
            {
                return _HistoryVisible;
            }
            set
            {
                _HistoryVisible = value;
                this.RaisePropertyChanged("HistoryVisible");
            }
        }

        private string _LastAudioUrl;
        public string LastAudioUrl
        {
            get
            {
                return _LastAudioUrl;
            }
            set
            {
                _LastAudioUrl = value;
                this.RaisePropertyChanged("LastAudioUrl");
            }
        }

        private Visibility _TipsVisible;
        public Visibility TipsVisible
        {
            get { return _TipsVisible; }
            set
            {
                _TipsVisible = value;
                this.RaisePropertyChanged("TipsVisible");
            }
        }

        private Visibility _LastButtonVisible;
        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set
            {
                _LastButtonVisible = value;
                this.RaisePropertyChanged("LastButtonVisible");
            }
        }

        private Visibility _NextButtonVisible;
        public Visibility NextButtonVisible
        {
            get { return _NextButtonVisible; }
            set
            {
                _NextButtonVisible = value;
                this.RaisePropertyChanged("NextButtonVisible");
            }
        }

        /// <summary>
        /// Unique per instance (a new Guid). Score messages come back on this tag, so only the
        /// instance that sent a request receives its result.
        /// </summary>
        string tagUrl = "";

        /// <summary>
        /// Placeholders only. GenerateDialogVM replaces both with the configured dialogs during
        /// full construction.
        /// </summary>
        SimpleDialogVM HelpDialog = new SimpleDialogVM();
        SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// Time of the last accepted key event, used by OnInputEventReceived to drop repeats.
        /// </summary>
        DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// Each unregister comes before the matching register for the same instance and token, so a
        /// handler is not registered twice. Any FirstPlayAudioMessage sent on "playbest" disposes
        /// this view model, which tears down the current question.
        /// </summary>
        public TaskSoundMarkVM()
            : base()
        {
            tagUrl = string.Format("TaskSoundMarkVM_{0}", Guid.NewGuid());
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "playbest");
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, (message) => OnScoreCallback(message));
            Messenger.Default.Register<FirstPlayAudioMessage>(this, "playbest", (message) => Dispose());
            TipsVisible = Visibility.Visible;
            HistoryVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Only this constructor creates the progress timer. Each 100 ms tick runs DTimerOnTick,
        /// which advances PlayTime by one.
        /// </summary>
        public TaskSoundMarkVM(int qsIndex, int qsCount)
            : this()
        {
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;
            this._dTimer = new DispatcherTimer();
            this._dTimer.Interval = TimeSpan.FromMilliseconds(100);
            this._dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        /// The view must be stored before BindQsItemInfo runs, because that method writes straight
        /// into the view's panels. The title is 1-based: InfoIndex 0 with qsCount 5 gives "Q1/5".
        /// </summary>
        public TaskSoundMarkVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item historyItem, TaskSoundMarkView wordView, ExamQuestionNavigate examQuestionNavigate, int qsCount)
            : this(examQuestionNavigate.QsIndex, qsCount)
        {
            m_questionNavigater = examQuestionNavigate;
            this.PaperInfoItem = syncQsItem;
            HistoryItem = historyItem;
            this.SyncTitleIndexStyle = string.Format("Q{0}/{1}", examQuestionNavigate.InfoIndex + 1, qsCount);
            this.SoundMarkView = wordView;
            this.SoundMarkView.ScorePanel.Visibility = Visibility.Hidden;
            this.BindQsItemInfo();
            this.GenerateDialogVM();
        }

        /// <summary>
        /// Previous is hidden on the first question. Next stays collapsed until there is an earlier
        /// attempt; OnRecorderStopped1 also reveals it once a recording ends.
        /// </summary>
        public void LoadData()
        {
            this.LastButtonVisible = m_questionNavigater.IsHead ? Visibility.Hidden : Visibility.Visible;
            this.NextOrCompleteText = IsLatestItem ? ResString.Menu_Complete : ResString.Menu_Next;
            NextButtonVisible = HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The help dialog has only a confirm button, which just closes it. Confirming the restart
        /// dialog disposes this instance and asks for the current question to be reloaded.
        /// </summary>
        private void GenerateDialogVM()
        {
            HelpDialog = new SimpleDialogVM
            {
                TitleText = "帮助",
                DialogConfirmContent = "返回",
                ContentList = new List<string> { "看单词上方的音标图片", "出题人叫什么请跟我念什么" },
                CancelButtonVisible = Visibility.Collapsed,
                ConfirmAction = () => HelpDialogConfirmAction()
            };

            RestartDialog = new SimpleDialogVM
            {
                TitleText = "确认重新跟读？",
                DialogConfirmContent = "重跟",
                DialogCancleContent = "取消",
                ContentList = new List<string> { "你现有的跟读将不会保存" },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = () => RestartDialogCancelAction(),
                ConfirmAction = () => RestartDialogConfirmAction()
            };
        }

        /// <summary>
        /// Any event within 500 ms of the last accepted one is dropped, and dropped events do not
        /// reset the clock. Presses at 0, 300 and 600 ms: 0 is accepted, 300 is dropped (0+500 &gt;
        /// 300), and 600 is accepted. The work is then run on the view's dispatcher.
        /// </summary>
        private void OnInputEventReceived(string message)
        {
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
                return;

            m_lastPressKeyTime = DateTime.Now;
            SoundMarkView.Dispatcher.Invoke(new Action(() =>
            {
                this.ExcuteKeyboardInputCommend(message);
            }));
        }

        /// <summary>
        /// Space toggles recording. The arrow keys navigate only when the matching button is
        /// visible, so the keyboard follows the same rules as the buttons.
        /// </summary>
        private void ExcuteKeyboardInputCommend(string message)
        {
            switch (message)
            {
                case "space":
                    this.RecordingCommand.Execute(string.Empty);
                    break;
                case "rightKey":
                    if (NextButtonVisible == Visibility.Visible)
                        NextOneCommand.Execute(string.Empty);
                    break;
                case "leftKey":
                    if (LastButtonVisible == Visibility.Visible)
                        LastOneCommand.Execute(string.Empty);
                    break;
            }
        }

        private RelayCommand<string> _OperationInputCommand;
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived));
            }
        }

        #region PlayAnwserCommand
        /// <summary>
        /// Swaps the question-audio icon to its playing state. OnPlaybackStopped1 swaps it back
        /// when playback ends.
        /// </summary>
        private RelayCommand<string> _PlayAnwserCommand;
        public RelayCommand<string> PlayAnwserCommand
        {
            get
            {
                return _PlayAnwserCommand ?? (_PlayAnwserCommand = new RelayCommand<string>(s =>
               {
                   PlayBestBugle = Visibility.Collapsed;
                   PlayingBestBugle = Visibility.Visible;
                   PlayAudio();
               }));
            }
        }
        #endregion

        #region  RestartCommand
        /// <summary>
        /// Any user action such as this one turns AutoGoOn off, so delayed automatic recording or
        /// advancing will not fire. The page stays disabled until one of the dialog actions
        /// re-enables it.
        /// </summary>
        private RelayCommand<string> _RestartCommand;
        public RelayCommand<string> RestartCommand
        {
            get
            {
                return _RestartCommand ?? (_RestartCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    this.DialogVm = RestartDialog;
                    IsPageEnabled = false;
                    this.DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }
        #endregion

        #region  OpenHelpDialogCommand
        private RelayCommand<string> _OpenHelpDialogCommand;
        public RelayCommand<string> OpenHelpDialogCommand
        {
            get
            {
                return _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    this.DialogVm = HelpDialog;
                    IsPageEnabled = false;
                    this.DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }
        #endregion

        #region  RecordingCommand
        /// <summary>
        /// Turning AutoGoOn off first stops a pending automatic step from toggling the recorder a
        /// second time.
        /// </summary>
        private RelayCommand<string> _RecordingCommand;
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    Recording();
                }));
            }
        }
        #endregion

        /// <summary>
        /// Works as a toggle. If the shared recorder is recording, it is stopped and released.
        /// Otherwise, if there is question audio, a new attempt starts. With no question audio and
        /// no recording in progress, only the icon resets happen.
        /// </summary>
        private void Recording()
        {
            PlayAnswerBugle = Visibility.Visible;
            PlayingAnswerBugle = Visibility.Collapsed;
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                this.RecordingEnable = false;
                // Stopping early still shows the progress as full: with TotalTime 30, both
                // counters jump to 30.
                PlayTime = TotalTime;
                TxtPlayingTime = TotalTime;
            }
            else if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {                
                // Resets progress to zero for the new attempt, using the time limit that
                // BindQsItemInfo stored.
                this.TotalTime = TxtTotalTime;
                PlayTime = 0;
                TxtPlayingTime = 0;                
                // The scoring request goes out before the recorder starts. UpdateAnswer also makes
                // RecordPanle visible, so the two panel lines below must stay after this call to
                // switch to the stop panel.
                this.UpdateAnswer();
                RecordPanle = Visibility.Collapsed;
                StopRecordPanle = Visibility.Visible;
                this.PlayRecorder1();
                this.RecordingEnable = true;
            }
        }

        /// <summary>
        /// Any finished recording makes Next available, even when LoadData hid it for lack of an
        /// earlier attempt.
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);            
            NextButtonVisible = Visibility.Visible;            
        }

        /// <summary>
        /// Chains automatic recording onto the base class's auto-continue start. The delay and
        /// AutoGoOn checks in AutoGoonRecording still apply.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            this.AutoGoonRecording();
        }

        #region Command
        /// <summary>
        /// Does nothing on the first question. Dispose runs before the message is sent, so this
        /// instance's handlers and view reference are released before another question loads.
        /// </summary>
        private RelayCommand<string> _LastOneCommand;
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s =>
                {
                    if (this.CurIndex == 0)
                        return;

                    AutoGoOn = false;
                    this.Dispose();
                    Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), "LoadQsItem");
                }));
            }
        }

        /// <summary>
        /// On the last question it sets DoneScore to AutoScoreShowList before navigating.
        /// </summary>
        private RelayCommand<string> _NextOneCommand;
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(s =>
                {
                    if (IsLatestItem)
                    {
                        GlobalUser.DoneScore = ScoreType.AutoScoreShowList;
                    }
                    AutoGoOn = false;
                    PlayNextOne();
                }));
            }
        }

        /// <summary>
        /// Shared by the Next button and by automatic advance. The message carries AutoNext = true
        /// on the "NextInfoIndex" token.
        /// </summary>
        private void PlayNextOne()
        {
            Dispose();
            Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate { AutoNext = true }, "NextInfoIndex");
        }

        /// <summary>
        /// Unlike the navigation commands, this does not dispose the instance; it only turns off
        /// auto-continue and sends the request.
        /// </summary>
        private RelayCommand<string> _OpenList;
        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ?? (_OpenList = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), "OpenList");
                }));
            }
        }
        #endregion

        /// <summary>
        /// Stops any recording (resetting progress, the timer and the panels) and any wave
        /// playback. It then behaves as a toggle for network audio: if network audio is playing,
        /// this press only stops it; otherwise it plays LastAudioUrl tagged "lastaudio". The first
        /// press plays, the second press stops.
        /// </summary>
        private RelayCommand<string> _PlayLastAudioCommand;
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
                    {
                        GlobalUser.Recorder?.Stop();
                        GlobalUser.Recorder = null;
                        TxtPlayingTime = PlayTime = 0;
                        _dTimer?.Stop();
                        this.RecordingEnable = false;
                        RecordPanle = Visibility.Visible;
                        StopRecordPanle = Visibility.Collapsed;
                    }

                    if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                    }

                    if (!PlayNetAudio.Instance.Stoped)
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                    else
                    {
                        PlayLastBugle = Visibility.Collapsed;
                        PlayingLastBugle = Visibility.Visible;
                        PlayBestOrLastAudio(LastAudioUrl, "lastaudio");
                    }
                }));
            }
        }



        #region PrivateFuc
        /// <summary>
        /// Reads everything from items[0]. An answer time of 5 seconds gives TotalTime 50 ticks.
        /// The word is drawn as a single TextBlock here; BindUserAnswerContent later replaces it
        /// with per-letter blocks.
        /// </summary>
        private void BindQsItemInfo()
        {
            PlayTime = TxtPlayingTime = 0;
            TotalTime = TxtTotalTime = PaperInfoItem.items[0].item_answer_second * 10;
            this._Recording = RecordState.UnRecord;

            this.QuestionEnglish = PaperInfoItem.items[0].item_content;

            this.m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;

            SoundMarkView.QuestionEnglishTextHub.Children.Clear();
            var tbEnt = new TextBlock();
            tbEnt.Text = QuestionEnglish;
            tbEnt.TextWrapping = TextWrapping.Wrap;
            tbEnt.FontSize = 16;
            tbEnt.Margin = new Thickness(0, 0, 6, 0);
            tbEnt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#18be84"));
            SoundMarkView.QuestionEnglishTextHub.Children.Add(tbEnt);

            try
            {
                // The keyword is JSON. yb is wrapped in slashes, so a value X becomes "/X/". If
                // parsing fails, the error is logged, EnglishSoundmark keeps its earlier value and
                // _IsSpell stays false.
                var keyWord = PaperInfoItem.items[0].item_keyword.FromJson<KeyWordEx>();
                this.EnglishSoundmark = "/" + keyWord.yb + "/";
                if (string.IsNullOrEmpty(keyWord.sp))
                {
                    _IsSpell = true;
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("题目音标关键字转换JSON失败：" + PaperInfoItem.items[0].item_keyword, ex);
            }

            // The image is loaded only if the text after the last dot, upper-cased, is found
            // inside the extension string: "a.png" gives "PNG", which matches. A name with no dot
            // is tested as a whole.
            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content) &&
    ".JPEG.JPG.BMP.GIF.PNG".Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                // The address is built from ApiGetInfoImage plus the file name and passed through
                // GetRedirectUrl before the bitmap is created.
                var imageUrl = WebApiProxy.GetRedirectUrl(ApiConfig.ApiGetInfoImage + PaperInfoItem.items[0].img_source_content);
                SyncQsInfoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageUrl));
            }

            SoundMarkView.QsPhonetic.Children.Clear();
            var txtPhont = new TextBlock();
            txtPhont.Text = EnglishSoundmark;
            txtPhont.TextWrapping = TextWrapping.Wrap;
            txtPhont.FontSize = 28;
            txtPhont.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a0a0a0"));
            SoundMarkView.QsPhonetic.Children.Add(txtPhont);

            // With no argument, BindUserScoreBox shows the earlier attempt, if any.
            // AutoGoonRecording then starts recording after a delay, but only while AutoGoOn is
            // on.
            BindUserScoreBox();
            AutoGoonRecording();
        }

        /// <summary>
        /// 分数框显示
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            // Has two modes. With a fresh score, it plays a verdict sound, recolours the letters
            // only in spell mode, flashes, copies the score into HistoryItem and then may
            // auto-advance. With no score but an earlier attempt, it shows that attempt and always
            // recolours the letters. Any exception in either mode is logged and swallowed.
            try
            {
                if (curScoreDetail != null)
                {
                    PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
                    if (_IsSpell)
                    {
                        this.BindUserAnswerContent(curScoreDetail.ScoreResult.result.words.ToString());
                    }
                    // The fade-out starts only when the fade-in completes, and AutoGoonNextone
                    // starts only when the fade-out completes. The chain runs fade in, fade out,
                    // then possibly advance.
                    var dAnimation = new DoubleAnimation(0.01, 1, 800, v => FlickerOpacity = v);
                    dAnimation.BeginAnimation();
                    dAnimation.Completed = () =>
                    {
                        var doubleAnimation = new DoubleAnimation(1, 0.0, 200, v => FlickerOpacity = v);
                        doubleAnimation.BeginAnimation();
                        doubleAnimation.Completed = () =>
                        {
                            AutoGoonNextone();
                        };
                    };
                    // A fresh score is shown as the raw overall number, while an earlier attempt
                    // is shown with the "挑战 N 分" text below.
                    LastScore = curScoreDetail.ScoreResult.result.overall.ToString();
                    LastAudioUrl = curScoreDetail.ScoreResult.audioUrl;
                    PlayLastBugle = Visibility.Visible;
                    HistoryVisible = Visibility.Visible;

                    if (HistoryItem != null)
                    {
                        // Stored as a fraction: an overall score of 85 becomes 0.85. The display
                        // below multiplies by 100 again, so 0.85 shows as 85.
                        HistoryItem.exam_score = curScoreDetail.ScoreResult.result.overall / 100f;
                        HistoryItem.user_answer = curScoreDetail.ScoreResult.audioUrl;
                        HistoryItem.score_result = curScoreDetail.ScoreResult.ToJson();
                    }

                }
                else if (HistoryItem != null)
                {
                    TipsVisible = Visibility.Hidden;
                    HistoryVisible = Visibility.Visible;
                    LastScore = string.Format("挑战 {0} 分", Convert.ToInt32(HistoryItem.exam_score * 100));
                    LastAudioUrl = HistoryItem.user_answer;
                    this.BindUserAnswerContent(HistoryItem.score_result.FromJson<ScoreRoot>().result.words.ToString());
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("BindUserScoreBox:", ex);
            }
        }

        /// <summary>
        /// Sleeps SucceedSleepMillisecond on a pool thread, then checks AutoGoOn and the view
        /// again. A user action or a Dispose during the wait cancels the step. Only then, on the UI
        /// thread, it stops wave playback and calls Recording.
        /// </summary>
        private void AutoGoonRecording()
        {
            if (!AutoGoOn)
                return;

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);
                if (!AutoGoOn || SoundMarkView == null)
                    return;

                SoundMarkView.Dispatcher.Invoke(new Action(() =>
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    this.Recording();
                }));
            });
        }

        /// <summary>
        /// On the last question auto-continue is switched off, so automatic advance never goes past
        /// the end. Otherwise it waits and re-checks the same way AutoGoonRecording does.
        /// </summary>
        private void AutoGoonNextone()
        {
            if (IsLatestItem)
            {
                AutoGoOn = false;
            }

            if (!AutoGoOn)
                return;

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);
                if (!AutoGoOn || SoundMarkView == null)
                    return;
                SoundMarkView.Dispatcher.Invoke(new Action(() =>
                {
                    PlayNextOne();
                }));
            });
        }

        /// <summary>
        /// An empty fluency object is replaced with the number 1.0 before parsing, so the field
        /// reads as a number. Only the per-word colouring is refreshed here.
        /// </summary>
        public override void ShowPlayingResult(string result)
        {
            var scoreResult = result.Replace("\"fluency\":{}", "\"fluency\":1.0").FromJson<ScoreRoot>();
            this.BindUserAnswerContent(scoreResult.result.words.ToString());
        }

        /// <summary>
        /// While the timer runs, each 100 ms tick adds one to PlayTime until it reaches TotalTime;
        /// then CleanUp runs. With TotalTime 30, CleanUp follows the 31st tick, about 3 s after the
        /// start. If GlobalUser.DoAnswer is false, the timer is stopped and dropped, and later
        /// ticks cannot come from it.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (!GlobalUser.DoAnswer)
            {
                this._dTimer?.Stop();
                this._dTimer = null;
                return;
            }
            if (PlayTime < TotalTime)
            {
                ++PlayTime;
                TxtPlayingTime = PlayTime;
            }
            else
            {
                CleanUp();
            }
        }

        /// <summary>
        /// 播放题干音频
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                this.RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
            }

            if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                PlayAudio1(m_QuestionEnglishAudio, true);
            }
        }

        /// <summary>
        /// Restores the question-audio icon whenever playback stops, whatever stopped it.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }

        /// <summary>
        /// 播放分数音频
        /// </summary>
        private void PlayScoreAudio(float score)
        {
            var sound = string.Empty;

            if (score < 60)
            {
                sound = "test_result_bad002.mp3";
            }
            else if (score < 80)
            {
                sound = "test_result_normal002.mp3";
            }
            else if (score < 90)
            {
                sound = "test_result_well002.mp3";
            }
            else
            {
                sound = "test_result_excellent002.mp3";
            }


            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wav", sound));
        }

        /// <summary>
        /// Closes the help dialog and gives the page back to the user.
        /// </summary>
        private void HelpDialogConfirmAction()
        {
            IsPageEnabled = true;
            this.DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// The page is re-enabled and this instance is disposed before the restart message is sent,
        /// so the reloaded question does not share handlers with this one.
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            IsPageEnabled = true;
            this.DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send<bool>(true, "RestartCurInfoIndex");
        }

        /// <summary>
        /// Closes the restart dialog without changing the current attempt.
        /// </summary>
        private void RestartDialogCancelAction()
        {
            IsPageEnabled = true;
            this.DialogVm.DialogVisible = Visibility.Hidden;
        }

        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        /// <summary>
        /// This can run off the UI thread, so the score box is updated through the application
        /// dispatcher. When the last question is scored with no earlier attempt, FinishedTask runs
        /// on a background task.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            if (IsLatestItem && HistoryItem == null)
            {
                Task.Factory.StartNew(() =>
                {
                    FinishedTask();
                });
            }

            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
            PlayAnswerBugle = Visibility.Visible;
            PlayingAnswerBugle = Visibility.Collapsed;

            // Finds the question id by locating the paper_detail entry whose info list contains
            // this info_id. If none matches, the id is null.
            var questionID = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d => d.info.Exists(i => i.info_id == this.PaperInfoItem.info_id))?.qs_id;

            // Adds the result to the global attempt list with full marks of 100, keyed by item_id
            // and question id.
            msg.AddLocalDataToSelectExamAttendResult(PaperInfoItem.items[0].item_id, questionID, 100);

            // After the first score, HistoryItem is looked up by qs_id and item_id so
            // BindUserScoreBox can write the score into it. If nothing matches, it stays null and
            // only the display is updated.
            if (HistoryItem == null)
            {
                HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault(e => e.qs_id == questionID && e.item_id == PaperInfoItem.items[0].item_id);
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindUserScoreBox(msg);
            }));
        }

        /// <summary>
        /// A null parse result leaves the current word text in place. Otherwise each phonic's spell
        /// is drawn after removing anything in angle brackets. Colour bands by overall score: above
        /// 75, above 60 up to 75, above 30 up to 60, and 30 or less. For example, 60 falls in the
        /// third band and 61 in the second. The same list then feeds the phonetic line.
        /// </summary>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                List<WordsItem> wordsList = answerText.FromJson<List<WordsItem>>();
                if (wordsList == null)
                {
                    return;
                }
                SoundMarkView.QuestionEnglishTextHub.Children.Clear();

                var wrappanel = new WrapPanel();
                TextBlock spell = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {
                    for (int j = 0; j < wordsList[i].phonics.Count; j++)
                    {
                        spell = new TextBlock();
                        spell.Text = Regex.Replace(wordsList[i].phonics[j].spell, "<.*?>", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonics[j].overall > 75)
                        {
                            spell.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#11d3aa"));
                        }
                        else if (wordsList[i].phonics[j].overall > 60 && wordsList[i].phonics[j].overall <= 75)
                        {
                            spell.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fcc900"));
                        }
                        else if (wordsList[i].phonics[j].overall > 30 && wordsList[i].phonics[j].overall <= 60)
                        {
                            spell.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fe6502"));
                        }
                        else
                        {
                            spell.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2a25"));
                        }
                        spell.FontSize = FontSizeStrings.SmallSoundMarSize;
                        wrappanel.Children.Add(spell);
                    }
                }

                SoundMarkView.QuestionEnglishTextHub.Children.Add(wrappanel);
                this.BindUserAnswerPhonetic(wordsList);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the phonetic line as "/", coloured phonemes, "/". It uses the same four colour
        /// bands as the letters, applied to each phoneme's pronunciation score. It changes the
        /// phonemes list of the words it is given.
        /// </summary>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                SoundMarkView.QsPhonetic.Children.Clear();

                var wrappanel = new WrapPanel();
                var slash = new TextBlock();
                slash.Text = "/";
                slash.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a0a0a0"));
                slash.FontSize = FontSizeStrings.BigWordSize;
                wrappanel.Children.Add(slash);


                TextBlock pronunciation;
                for (int i = 0; i < wordsList.Count; i++)
                {
                    if (wordsList[i].scores != null)
                    {
                        // Stress marks are inserted from the highest offset down, so earlier
                        // offsets stay valid. With marks at 1 and 4, inserting at 4 first keeps
                        // offset 1 pointing at the right phoneme. Inserting at 1 first would push
                        // the phoneme at 4 to index 5.
                        foreach (var stressItem in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes phonesItem = new Phonemes();
                            // ref_stress 1 gives a primary mark; any other non-zero value gives a
                            // secondary mark. The mark copies the score of the phoneme it
                            // precedes, so it gets the same colour.
                            phonesItem.phoneme = stressItem.ref_stress == 1 ? " ' " : " , ";
                            phonesItem.pronunciation = wordsList[i].phonemes[stressItem.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(stressItem.phoneme_offset, phonesItem);
                        }
                    }

                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        pronunciation = new TextBlock();
                        pronunciation.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, "<.*?>", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            pronunciation.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#11d3aa"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            pronunciation.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fcc900"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            pronunciation.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fe6502"));
                        }
                        else
                        {
                            pronunciation.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2a25"));
                        }
                        pronunciation.FontSize = FontSizeStrings.BigWordSize;
                        wrappanel.Children.Add(pronunciation);
                    }
                }

                slash = new TextBlock();
                slash.Text = "/";
                slash.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a0a0a0"));
                slash.FontSize = FontSizeStrings.BigWordSize;
                wrappanel.Children.Add(slash);

                SoundMarkView.QsPhonetic.Children.Add(wrappanel);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Maps a single digit from 0 to 9 to its bitmap resource at height 58. Any other value,
        /// including 10 or a negative number, shows the 0 image.
        /// </summary>
        private Image GetScoreImage(int score)
        {
            var image = new Image();
            image.Height = 58;
            switch (score)
            {
                case 0: image.Source = Resources._0.ChangeBitmapToImageSource(); break;
                case 1: image.Source = Resources._1.ChangeBitmapToImageSource(); break;
                case 2: image.Source = Resources._2.ChangeBitmapToImageSource(); break;
                case 3: image.Source = Resources._3.ChangeBitmapToImageSource(); break;
                case 4: image.Source = Resources._4.ChangeBitmapToImageSource(); break;
                case 5: image.Source = Resources._5.ChangeBitmapToImageSource(); break;
                case 6: image.Source = Resources._6.ChangeBitmapToImageSource(); break;
                case 7: image.Source = Resources._7.ChangeBitmapToImageSource(); break;
                case 8: image.Source = Resources._8.ChangeBitmapToImageSource(); break;
                case 9: image.Source = Resources._9.ChangeBitmapToImageSource(); break;
                default: image.Source = Resources._0.ChangeBitmapToImageSource(); break;
            }
            return image;
        }

        /// <summary>
        /// Shows the record panel, then sends the scoring request for items[0] with item_score 100,
        /// exam_score 0 and an empty user_answer. The expected answer is answers[0].answer_content
        /// passed through ConvertHelper.ToDBC and then Zh2En.
        /// </summary>
        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;
            var item = PaperInfoItem.items[0];

            var param = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = item.item_id,
                item_score = 100,
                exam_score = 0,
                user_answer = "",
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(item.answers[0].answer_content)),
                item_answer_type = 2,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = item.item_no,
                score_type = 1
            };
            // tagUrl travels with the request, so the result comes back to the OnScoreCallback
            // handler registered under that tag in the constructor.
            Messenger.Default.Send<ExamScoreNavigateMessage>(new ExamScoreNavigateMessage(tagUrl, param, _waveFileName, EngineQsType.SoundMark, "soundmark_take") { Conversion = 100, OnRealTime = true }, "ExamScoreNavigate");
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose: only calls made through a
        /// TaskSoundMarkVM-typed reference run this version. It unregisters both message types
        /// under every token used here and clears the view reference. Pending automatic tasks test
        /// that reference and stop, and then the base cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "playbest");
            this.SoundMarkView = null;
            base.Dispose();
        }
        #endregion
    }
}
