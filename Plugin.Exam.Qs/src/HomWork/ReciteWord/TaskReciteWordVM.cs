/*
 * Runs one recite-a-word homework item: it takes the first entry of a paper item, shows the word,
 * its phonetic transcription, the Chinese meaning and an optional picture, and lets the learner
 * play the model audio, record an answer and get a score. Recording() calls UpdateAnswer, which
 * sends an ExamScoreNavigateMessage through the MVVM Light Messenger tagged with this instance's
 * tagUrl. The score comes back as a SyncScoreCallbckMessage on the same tag and passes through
 * OnScoreCallback, BindUserScoreBox and BindUserCurScore. These colour the letters and phonemes,
 * give stronger hints after repeated failures, and on a score of 60 or more save the result and
 * flash the page before moving on. While the inherited AutoGoOn flag is set, failures restart
 * recording and passes advance to the next word after a delay. Any manual command clears the flag.
 * Navigation is by Messenger tokens, and Dispose is called before each navigation so the instance
 * stops receiving messages.
 */
using MELRERO.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Framework.Engine;
using Framework.Logging;
using VoiceRecorder.Audio;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.Properties;
using Plugin.Exam.Qs.ViewModel;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;

namespace Plugin.Exam.Qs.HomWork.ReciteWord
{
    public class TaskReciteWordVM : QsBaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Token under which FirstPlayAudioMessage is registered in the constructor; a message sent
        /// with this token disposes the instance.
        /// </summary>
        public const string ViewName = "TaskReciteWordVM";

        /// <summary>
        /// Only items[0] of this entry is read anywhere in the class, for the word, audio, keyword
        /// JSON, image, answer and item ids.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        /// Saved attempt for this word. Null means the word has not been answered yet: the Next
        /// button then starts collapsed in LoadData, and OnScoreCallback starts FinishedTask on the
        /// last item. After a passing score it is looked up from GlobalUser.SelectExamAttendResult
        /// if it was still null.
        /// </summary>
        private Exam_Attend_Result_Item HistoryItem;

        /// <summary>
        /// View whose panels this class fills with controls directly (QuestionEnglishTextHub,
        /// QsPhonetic, ScorePanel) and whose Dispatcher runs keyboard and auto-recording work;
        /// Dispose sets it to null.
        /// </summary>
        private TaskReciteWordView ReciteWordView;

        /// <summary>
        /// Supplies QsIndex for the base, InfoIndex for the "(n/m)" title and IsHead for the
        /// Previous button.
        /// </summary>
        private ExamQuestionNavigate m_examQuestionNavigate;

        /// <summary>
        /// Holds whichever dialog is open, HelpDialog or RestartDialog; the dialog actions hide
        /// DialogVm, so they act on the dialog the commands assigned last.
        /// </summary>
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

        private string _QuestionChinese;
        public string QuestionChinese
        {
            get { return _QuestionChinese; }
            set
            {
                _QuestionChinese = value;
                RaisePropertyChanged("QuestionChinese");
            }
        }

        /// <summary>
        /// Source audio of the word taken from items[0].source_content. While it is empty,
        /// Recording() will not start a recording and PlayAudio() plays nothing.
        /// </summary>
        private string m_QuestionEnglishAudio = "";

        private string _QuestionEnglish;
        public string QuestionEnglish
        {
            get { return _QuestionEnglish; }
            set
            {
                _QuestionEnglish = value;
                RaisePropertyChanged("QuestionEnglish");
            }
        }

        private string _EnglishSoundmark;
        public string EnglishSoundmark
        {
            get { return _EnglishSoundmark; }
            set
            {
                _EnglishSoundmark = value;
                RaisePropertyChanged("EnglishSoundmark");
            }
        }

        /// <summary>
        /// The getter goes through GetVisible, so it reads Hidden while
        /// QuestionEnglishSingleVisible is Visible, whatever value is stored.
        /// </summary>
        private Visibility _EnglishVisible = Visibility.Hidden;
        public Visibility EnglishVisible
        {
            get { return GetVisible(_EnglishVisible); }
            set
            {
                _EnglishVisible = value;
                RaisePropertyChanged("EnglishVisible");
            }
        }

        /// <summary>
        /// Read through GetVisible like EnglishVisible, so the reminder flash hides the tips
        /// without losing their stored state.
        /// </summary>
        public Visibility _AnwserTipsVisibility;
        public Visibility AnwserTipsVisibility
        {
            get { return GetVisible(_AnwserTipsVisibility); }
            set
            {
                _AnwserTipsVisibility = value;
                RaisePropertyChanged("AnwserTipsVisibility");
            }
        }

        private string _AnwserTipsForeground;
        public string AnwserTipsForeground
        {
            get { return _AnwserTipsForeground; }
            set
            {
                _AnwserTipsForeground = value;
                RaisePropertyChanged("AnwserTipsForeground");
            }
        }

        private string _AnwserTipsHead;
        public string AnwserTipsHead
        {
            get { return _AnwserTipsHead; }
            set
            {
                _AnwserTipsHead = value;
                RaisePropertyChanged("AnwserTipsHead");
            }
        }

        private string _AnwserTipsMiddle;
        public string AnwserTipsMiddle
        {
            get { return _AnwserTipsMiddle; }
            set
            {
                _AnwserTipsMiddle = value;
                RaisePropertyChanged("AnwserTipsMiddle");
            }
        }

        private string _AnwserTipsTail;
        public string AnwserTipsTail
        {
            get { return _AnwserTipsTail; }
            set
            {
                _AnwserTipsTail = value;
                RaisePropertyChanged("AnwserTipsTail");
            }
        }

        /// <summary>
        /// Also read through GetVisible; ScanAnswer turns it on from the third failure onward and
        /// on a pass.
        /// </summary>
        private Visibility _PlayAnwserTipsVisibility;
        public Visibility PlayAnwserTipsVisibility
        {
            get { return GetVisible(_PlayAnwserTipsVisibility); }
            set
            {
                _PlayAnwserTipsVisibility = value;
                RaisePropertyChanged("PlayAnwserTipsVisibility");
            }
        }

        private Visibility _ScoreVisibility;
        public Visibility ScoreVisibility
        {
            get { return _ScoreVisibility; }
            set
            {
                _ScoreVisibility = value;
                RaisePropertyChanged("ScoreVisibility");
            }
        }

        private Visibility _AnswerReminderVisibility;

        public Visibility AnswerReminderVisibility
        {
            get { return _AnswerReminderVisibility; }
            set
            {
                _AnswerReminderVisibility = value;
                RaisePropertyChanged("AnswerReminderVisibility");
            }
        }

        /// <summary>
        /// Its setter also raises change notices for the three properties whose getters depend on
        /// it through GetVisible, so the bindings re-read them when the reminder starts and ends.
        /// </summary>
        private Visibility _QuestionEnglishSingleVisible;

        public Visibility QuestionEnglishSingleVisible
        {
            get { return _QuestionEnglishSingleVisible; }
            set
            {
                _QuestionEnglishSingleVisible = value;
                RaisePropertyChanged("QuestionEnglishSingleVisible");
                RaisePropertyChanged("EnglishVisible");
                RaisePropertyChanged("AnwserTipsVisibility");
                RaisePropertyChanged("PlayAnwserTipsVisibility");
            }
        }

        /// <summary>
        /// Counted in 100 ms ticks of _dTimer, like PlayTime and TotalTime; an item_answer_second
        /// of 3 gives a total of 30 ticks.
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

        private object _SyncQsInfoImage;
        public object SyncQsInfoImage
        {
            get { return _SyncQsInfoImage; }
            set
            {
                _SyncQsInfoImage = value;
                RaisePropertyChanged("SyncQsInfoImage");
            }
        }

        private object _ReminderImg;
        public object ReminderImg
        {
            get { return _ReminderImg; }
            set
            {
                _ReminderImg = value;
                RaisePropertyChanged("ReminderImg");
            }
        }

        /// <summary>
        /// When true, mouse enter and leave over the Chinese text leave ReminderImg unchanged.
        /// </summary>
        private bool _ChineseBgLock = false;
        public bool ChineseBgLock
        {
            get { return _ChineseBgLock; }
            set
            {
                _ChineseBgLock = value;
                RaisePropertyChanged("ChineseBgLock");
            }
        }

        private string _BestScore;
        public string BestScore
        {
            get { return _BestScore; }
            set
            {
                _BestScore = value;
                RaisePropertyChanged("BestScore");
            }
        }

        private string _BestAudioUrl;
        public string BestAudioUrl
        {
            get { return _BestAudioUrl; }
            set
            {
                _BestAudioUrl = value;
                RaisePropertyChanged("BestAudioUrl");
            }
        }

        /// <summary>
        /// Driven by PlaySucceedAnimation: it rises from 0.01 to 1 and then falls from 1 to 0, so
        /// the flash ends fully transparent.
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
        /// Set false while a dialog is open; each dialog action sets it back to true.
        /// </summary>
        private bool _IsPageEnabled = true;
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
        /// 按住“Alt”后 需要将句子翻译成中文显示的控制，需要根据和英文相同的逻辑操作。
        /// </summary>
        /// <param name="visibility"></param>
        /// <returns></returns>
        private Visibility GetVisible(Visibility visibility)
        {
            // For example, with a stored Visible this returns Hidden while the single English
            // reminder is Visible, and returns the stored Visible once the reminder is Hidden or
            // Collapsed.
            return QuestionEnglishSingleVisible == Visibility.Visible ? Visibility.Hidden : visibility;
        }

        /// <summary>
        /// Also gates keyboard key "3", so the Previous shortcut works only when the button is
        /// shown.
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

        /// <summary>
        /// Also gates keyboard key "2". LoadData makes it Visible when a history item exists, and
        /// every recording stop makes it Visible.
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

        public TaskReciteWordVM()
        {
            // The GUID makes the tag unique per instance, so score callbacks for this instance's
            // submissions reach only this instance. The field initializer of tagUrl runs before
            // this body, so the empty default is replaced here.
            tagUrl = string.Format("TaskReciteWordVM_{0}", Guid.NewGuid());
            // Removing any earlier registrations first means a re-created registration does not
            // deliver each callback twice.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));
            // A FirstPlayAudioMessage sent under ViewName tears this instance down.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, ViewName, message => Dispose());
        }

        public TaskReciteWordVM(int qsIndex, int qsCount)
            : this()
        {
            this.QsIndex = qsIndex;
            this.QsCount = qsCount;
            // A 100 ms interval makes each tick one unit of PlayTime, matching the ×10 applied to
            // item_answer_second in BindQsItemInfo.
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100d);
            _dTimer.Tick += DTimerOnTick;
        }

        public TaskReciteWordVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item historyItem, TaskReciteWordView wordView, ExamQuestionNavigate examQuestionNavigate, int qsCount)
            : this(examQuestionNavigate.QsIndex, qsCount)
        {
            m_examQuestionNavigate = examQuestionNavigate;
            PaperInfoItem = syncQsItem;
            HistoryItem = historyItem;
            // InfoIndex is zero-based, so InfoIndex 2 of 5 items shows "(3/5)".
            SyncTitleIndexStyle = string.Format("({0}/{1})", examQuestionNavigate.InfoIndex + 1, qsCount);
            // The view must be assigned before BindQsItemInfo, which clears and fills its panels.
            ReciteWordView = wordView;
            ReciteWordView.ScorePanel.Visibility = Visibility.Hidden;
            ReminderImg = "/Plugin.Exam.Qs;component/Image/ReciteWordTask/Logo.png";
            // Default visibilities are set before BindQsItemInfo, so a passed history item can
            // override them through BindUserHistoryScore.
            GenerateContentVisibile();
            BindQsItemInfo();
            // Runs last and replaces the HelpDialog and RestartDialog instances created by the
            // field initializers.
            GenerateDialogVM();
        }

        /// <summary>
        /// Called separately after construction: it hides Previous on the first question, labels
        /// the forward button Complete on the last item, and shows Next only when a history item
        /// exists.
        /// </summary>
        public void LoadData()
        {
            LastButtonVisible = m_examQuestionNavigate.IsHead ? Visibility.Hidden : Visibility.Visible;
            NextOrCompleteText = IsLatestItem ? QsCommon.BtnCompleteText : QsCommon.BtnNextText;
            NextButtonVisible = null == HistoryItem ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Start state for an unanswered word: the encouragement tip is shown, the English word,
        /// play tip and score are hidden, and the single-word reminder is collapsed so GetVisible
        /// passes the stored values through.
        /// </summary>
        private void GenerateContentVisibile()
        {
            AnwserTipsHead = "错误最多3次后，系统会帮你完成答题哦~加油！";
            AnwserTipsVisibility = Visibility.Visible;
            EnglishVisible = Visibility.Hidden;
            PlayAnwserTipsVisibility = Visibility.Hidden;
            QuestionEnglishSingleVisible = Visibility.Collapsed;
            ScoreVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the two dialogs; each ContentList line is prefixed with a space, and the help
        /// dialog has no cancel button.
        /// </summary>
        private void GenerateDialogVM()
        {
            HelpDialog = new SimpleDialogVM
            {
                TitleText = "答题小技巧",
                DialogConfirmContent = "我知道了",
                ContentList = new List<string>
                {
                   " " + QsCommon.ReciteWordHelp1,
                   " " + QsCommon.ReciteWordHelp2
                },
                CancelButtonVisible = Visibility.Collapsed,
                ConfirmAction = HelpDialogConfirmAction
            };
            // Confirm disposes this instance and asks for a page restart; Cancel only closes the
            // dialog.
            RestartDialog = new SimpleDialogVM
            {
                TitleText = "重新开始",
                DialogConfirmContent = "继续答题",
                DialogCancleContent = "确认退出",
                ContentList = new List<string>
                {
                    " 退出后，之前所答的题目将会失效哦",
                },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = RestartDialogCancelAction,
                ConfirmAction = RestartDialogConfirmAction
            };
        }

        #endregion Constructor

        #region Prop

        /// <summary>
        /// Counts consecutive failing scores; ScanAnswer raises it on each failure, picks the hint
        /// from it, and resets it to 0 on a pass.
        /// </summary>
        private int m_WrongNumber = 0;
        private string tagUrl = "";
        private SimpleDialogVM HelpDialog = new SimpleDialogVM();
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();
        /// <summary>
        /// Time of the last accepted key press, used by the 500 ms debounce in
        /// OnInputEventReceived.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;
        #endregion Prop

        #region 按键输入
        /// <summary>
        /// 监听键盘输入
        ///
        /// 1 = 开始录音 / 停止录音
        /// 2 = 下一题
        /// 3 = 上一题
        /// </summary>
        /// <param name="message"></param>
        private void OnInputEventReceived(string message)
        {
            // Presses within 500 ms of the last accepted one are dropped, and only accepted
            // presses move the timestamp. For presses at 0, 300 and 600 ms, the first and third
            // are handled and the second is dropped.
            if (m_lastPressKeyTime.AddMilliseconds(500d) > DateTime.Now) return;
            m_lastPressKeyTime = DateTime.Now;

            // Invoke runs the command synchronously on the view's UI thread, because the commands
            // change bound state and build controls.
            ReciteWordView.Dispatcher.Invoke(new Action(() => ExcuteKeyboardInputCommend(message)));
        }

        /// <summary>
        /// 处理键盘输入的命令
        /// </summary>
        /// <param name="message"></param>
        private void ExcuteKeyboardInputCommend(string message)
        {
            // Keys that are not "1", "2" or "3" are ignored.
            switch (message)
            {
                case "1":
                    RecordingCommand.Execute(string.Empty);
                    break;
                case "2":
                    // Navigation keys act only when the matching button is shown, so the keyboard
                    // follows the same rules as the mouse.
                    if (NextButtonVisible == Visibility.Visible)
                        NextOneCommand.Execute(string.Empty);
                    break;
                case "3":
                    if (LastButtonVisible == Visibility.Visible)
                        LastOneCommand.Execute(string.Empty);
                    break;
                default:
                    break;
            }
        }

        private RelayCommand<string> _OperationInputCommand;
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(
                           key => { OnInputEventReceived(key); }));
            }
        }
        #endregion

        #region 播放录音
        private RelayCommand<string> _PlayAnwserCommand;
        public RelayCommand<string> PlayAnwserCommand
        {
            get
            {
                // Switches the answer bugle to its playing icon and resets the best-audio bugle;
                // OnPlaybackStopped1 switches both back when playback ends.
                return _PlayAnwserCommand ?? (_PlayAnwserCommand = new RelayCommand<string>(
                           s =>
                           {
                               PlayAnswerBugle = Visibility.Collapsed;
                               PlayingAnswerBugle = Visibility.Visible;
                               PlayBestBugle = Visibility.Visible;
                               PlayingBestBugle = Visibility.Collapsed;
                               PlayAudio();
                           }));
            }
        }
        #endregion

        #region 重新答题
        private RelayCommand<string> _RestartCommand;
        public RelayCommand<string> RestartCommand
        {
            get
            {
                // Pauses auto-answering and opens the restart dialog with the page disabled until
                // one of the dialog actions runs.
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

        #region 打开Help对话框
        private RelayCommand<string> _OpenHelpDialogCommand;
        public RelayCommand<string> OpenHelpDialogCommand
        {
            get
            {
                // Same pattern as RestartCommand, with the help dialog, whose only action
                // re-enables the page.
                return _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               DialogVm = HelpDialog;
                               IsPageEnabled = false;
                               DialogVm.DialogVisible = Visibility.Visible;
                           }));
            }
        }
        #endregion

        #region 开始录音
        private RelayCommand<string> _RecordingCommand;
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                // A manual start or stop clears AutoGoOn, which ends the automatic recording loop.
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               Recording();
                           }));
            }
        }

        /// <summary>
        /// Toggles the recording. A running recorder is stopped and released, and the progress is
        /// set to full. Otherwise a new attempt starts, but only when the word has source audio.
        /// </summary>
        private void Recording()
        {
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                // The progress jumps to TotalTime, so the bar reads full when the learner stops
                // early.
                TxtPlayingTime = PlayTime = TotalTime;
            }
            else
            {
                if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
                {
                    TotalTime = TxtTotalTime;
                    TxtPlayingTime = PlayTime = 0;
                    // The score request goes out before recording starts, with OnRealTime set and
                    // the recorder's wave file name, and the record panel is reset inside
                    // UpdateAnswer.
                    UpdateAnswer();
                    RecordPanle = Visibility.Collapsed;
                    StopRecordPanle = Visibility.Visible;
                    // Both are shown while recording so the word and score area stay visible
                    // during the attempt.
                    ScoreVisibility = EnglishVisible = Visibility.Visible;
                    PlayRecorder1();
                    RecordingEnable = true;
                }
            }
        }

        /// <summary>
        /// After any stop, pass or fail, the Next button appears, so the learner can move on
        /// without passing.
        /// </summary>
        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
            NextButtonVisible = Visibility.Visible;
        }

        /// <summary>
        /// Each base auto-continue start also schedules a recording through AutoGoonRecording.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            AutoGoonRecording();
        }
        #endregion

        #region 切换题目
        private RelayCommand<string> _LastOneCommand;
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(
                           s =>
                           {
                               // On the first question (CurIndex 0) the command does nothing.
                               if (CurIndex == 0)
                               {
                               }
                               else
                               {
                                   AutoGoOn = false;
                                   // Disposing before sending unregisters this instance before the
                                   // navigation creates the next view model.
                                   Dispose();
                                   Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(0, 0, 0, false), QsCommon.MsgRequestUpOne);
                               }
                           }));
            }
        }

        private RelayCommand<string> _NextOneCommand;
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(
                           s =>
                           {
                               if (IsLatestItem)
                               {
                                   // Leaving the last item marks GlobalUser.DoneScore as Task
                                   // before advancing.
                                   GlobalUser.DoneScore = ScoreType.Task;
                               }
                               AutoGoOn = false;
                               PlayNextOne();
                           }));
            }
        }

        /// <summary>
        /// Shared by NextOneCommand and the auto-advance after a pass. It disposes first, then
        /// sends a navigate object with zeros and AutoNext set under MsgRequestDownOne; the token
        /// selects the action.
        /// </summary>
        private void PlayNextOne()
        {
            Dispose();
            var nav = new ExamQuestionNavigate(0, 0, 0, false)
            {
                AutoNext = true
            };
            Messenger.Default.Send<ExamQuestionNavigate>(nav, QsCommon.MsgRequestDownOne);
        }
        #endregion

        #region Open List
        private RelayCommand<string> _OpenList;
        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ?? (_OpenList = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               // Unlike Previous and Next, opening the menu does not dispose this
                               // instance.
                               Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(0, 0, 0, false), QsCommon.MsgOpenMenu);
                           }));
            }
        }
        #endregion

        #region AnswerReminder
        private RelayCommand<string> _AnswerReminderCommand;
        public RelayCommand<string> AnswerReminderCommand
        {
            get
            {
                // Plays the model audio and, on a worker thread, sets QuestionEnglishSingleVisible
                // to Visible for ReminderSleepMillisecond and then to Hidden. Through GetVisible
                // this hides the English word and the tips meanwhile, and brings back their stored
                // values afterwards.
                return _AnswerReminderCommand ?? (_AnswerReminderCommand = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               PlayAudio();
                               Task.Factory.StartNew(() =>
                               {
                                   QuestionEnglishSingleVisible = Visibility.Visible;
                                   Thread.Sleep(ReminderSleepMillisecond);
                                   QuestionEnglishSingleVisible = Visibility.Hidden;
                               });
                           }));
            }
        }
        #endregion

        #region PlayLast
        private RelayCommand<string> _PlayLastAudioCommand;
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                // Stops any recording, resetting the progress to 0 and showing the record panel
                // (unlike Recording(), which sets it to full). It then stops local playback and
                // plays BestAudioUrl through PlayBestOrLastAudio under this instance's tag.
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
                               {
                                   GlobalUser.Recorder?.Stop();
                                   GlobalUser.Recorder = null;
                                   TxtPlayingTime = PlayTime = 0;
                                   _dTimer?.Stop();
                                   RecordingEnable = false;
                                   RecordPanle = Visibility.Visible;
                                   StopRecordPanle = Visibility.Collapsed;
                               }

                               if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
                               {
                                   GlobalUser.WavePlayer?.Stop();
                                   GlobalUser.WavePlayer = null;
                               }

                               PlayLastBugle = Visibility.Collapsed;
                               PlayingLastBugle = Visibility.Visible;
                               PlayBestOrLastAudio(BestAudioUrl, tagUrl);
                           }));
            }
        }
        #endregion

        #region Play Best Audio
        private RelayCommand<string> _PlayBestAudioCommand;
        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                // Stops recording and local playback like PlayLastAudioCommand. The network part
                // is a toggle: if the shared PlayNetAudio player is still playing, this click only
                // stops it; otherwise it starts BestAudioUrl and shows the playing bugle.
                return _PlayBestAudioCommand ?? (_PlayBestAudioCommand = new RelayCommand<string>(
                           s =>
                           {
                               AutoGoOn = false;
                               if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
                               {
                                   GlobalUser.Recorder?.Stop();
                                   GlobalUser.Recorder = null;
                                   TxtPlayingTime = PlayTime = 0;
                                   _dTimer?.Stop();
                                   RecordingEnable = false;
                                   RecordPanle = Visibility.Visible;
                                   StopRecordPanle = Visibility.Collapsed;
                               }

                               if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
                               {
                                   GlobalUser.WavePlayer?.Stop();
                                   GlobalUser.WavePlayer = null;
                               }

                               if (!PlayNetAudio.Instance.Stoped)
                                   PlayNetAudio.Instance.StopPlayback();
                               else
                               {
                                   PlayBestBugle = Visibility.Collapsed;
                                   PlayingBestBugle = Visibility.Visible;
                                   PlayBestOrLastAudio(BestAudioUrl, tagUrl);
                               }
                           }));
            }
        }
        #endregion

        #region Chinese MouseEnter/MouseLeave
        private RelayCommand<string> _ChineseMouseEnterCommon;
        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                return _ChineseMouseEnterCommon ?? (_ChineseMouseEnterCommon = new RelayCommand<string>(
                           s =>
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
                return _ChineseMouseLeaveCommon ?? (_ChineseMouseLeaveCommon = new RelayCommand<string>(
                           s =>
                           {
                               ChineseMouseLeave();
                           }));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the page from items[0]. Progress is reset, the total is item_answer_second × 10
        /// ticks, and the word is drawn as one plain TextBlock. BindUserAnswerContent later
        /// replaces it with coloured letters.
        /// </summary>
        private void BindQsItemInfo()
        {
            TxtPlayingTime = PlayTime = 0;
            TxtTotalTime = TotalTime = PaperInfoItem.items[0].item_answer_second * 10;
            _Recording = RecordState.UnRecord;
            QuestionEnglish = PaperInfoItem.items[0].item_content;

            m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;
            ReciteWordView.QuestionEnglishTextHub.Children.Clear();
            var textBlock = new TextBlock
            {
                Text = QuestionEnglish,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallWordSize,
                Margin = new Thickness(0, 0, 6, 0),
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#373d4a"))
            };
            ReciteWordView.QuestionEnglishTextHub.Children.Add(textBlock);

            //单词中性音标显示
            try
            {
                // item_keyword is JSON whose yb becomes the bracketed phonetic and desc the
                // Chinese meaning. A parse failure is logged, and both properties keep their
                // earlier values.
                var keyword = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                EnglishSoundmark = "[" + keyword.yb + "]";
                QuestionChinese = keyword.desc;
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("item_keyword : " + PaperInfoItem.items[0].item_keyword, ex);
            }

            // 绑定QS题的图片
            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content) && ".JPG|.JPEG|.PNG|.BMP".Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                // The picture URL is built from the image id and resolved through
                // WebApiProxy.GetRedirectUrl before the BitmapImage is created.
                string url = WebApiProxy.GetRedirectUrl($@"http://images.example/SearchImage/Search?id={PaperInfoItem.items[0].img_source_content}");
                SyncQsInfoImage = new BitmapImage(new Uri(url));
            }
            //单词音标显示
            ReciteWordView.QsPhonetic.Children.Clear();
            // Uses EnglishSoundmark as set above, so a failed keyword parse leaves this block with
            // the earlier value.
            var textBlockPhonetic = new TextBlock
            {
                Text = EnglishSoundmark,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallSoundMarSize,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e95d3e"))
            };
            ReciteWordView.QsPhonetic.Children.Add(textBlockPhonetic);

            // With no score message this shows the saved history, if any; AutoGoonRecording may
            // then begin an automatic attempt after its delay.
            BindUserScoreBox();
            AutoGoonRecording();
        }

        /// <summary>
        /// 绑定用户分数
        /// </summary>
        /// <param name="curScoreDetail"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            try
            {
                if (curScoreDetail != null)
                {
                    var bestScore = curScoreDetail.ScoreResult.result.overall;

                    if (HistoryItem != null)
                    {
                        // Dividing by 100 gives the scale that BindUserHistoryScore reads back,
                        // comparing with 0.60 and multiplying by 100.
                        HistoryItem.exam_score = bestScore / 100;
                        HistoryItem.user_answer = curScoreDetail.ScoreResult.audioUrl;
                        HistoryItem.score_result = JsonHelper.ToJson(curScoreDetail.ScoreResult);
                    }
                    BindUserCurScore(curScoreDetail);
                }
                else
                {
                    if (HistoryItem != null)
                    {
                        BindUserHistoryScore();
                    }
                }
            }
            catch (Exception e)
            {
                Log4NetHelper.Error("BindUserScoreBox", e);
            }
        }

        /// <summary>
        /// Plays a score-band sound, colours the scored letters and phonemes, then checks the pass
        /// line. A failure schedules another automatic attempt. A pass records the result locally
        /// with a score of 100, finds or adopts the history entry, and plays the success flash,
        /// which may advance to the next word.
        /// </summary>
        private void BindUserCurScore(SyncScoreCallbckMessage curScoreDetail)
        {
            //1.用最新的音频评测分数播报评分提示音频
            PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);

            //2.显示最新的音频评测内容
            BindUserAnswerContent(curScoreDetail.ScoreResult.result.words.ToString());

            //3.检查是否合格
            bool isExcellet = ScanAnswer(curScoreDetail);

            if (!isExcellet)
            {
                AutoGoonRecording();
                return;
            }
            else
            {
                // The question id is the qs_id of the paper detail whose info list contains this
                // item's info_id; it is null when no detail matches or when paper_detail is null.
                string questionID = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d => d.info.Exists(i => i.info_id == PaperInfoItem.info_id))?.qs_id;
                //添加记录到传入的历史记录中
                SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(
                       curScoreDetail,
                      PaperInfoItem.items[0].item_id,
                      questionID,
                      100
                       );
                if (HistoryItem == null)
                {
                    // Adopts the entry just added, matched by question id and item id; it stays
                    // null if nothing matches.
                    HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault(e => e.qs_id == questionID &&
                    e.item_id == PaperInfoItem.items[0].item_id); //新创建一个HistoryItem
                }

                //5.播放成功动画
                PlaySucceedAnimation();
            }
        }

        /// <summary>
        /// 自动答题时，等待一段时间后重新开始录音
        /// </summary>
        private void AutoGoonRecording()
        {
            // Does nothing unless AutoGoOn is set. The flag is checked again after sleeping
            // FailedSleepMillisecond, so a manual command during the wait cancels the restart. The
            // work then runs on the view's dispatcher, stopping any playback before calling
            // Recording(), which stops a recording if one is still running.
            if (!AutoGoOn)
                return;
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(FailedSleepMillisecond);
                if (!AutoGoOn)
                    return;
                ReciteWordView.Dispatcher.Invoke(new Action(() =>
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    Recording();
                }));
            });
        }

        /// <summary>
        /// 检查合格
        /// </summary>
        /// <param name="curScoreDetail"></param>
        /// <returns></returns>
        private bool ScanAnswer(SyncScoreCallbckMessage curScoreDetail)
        {
            // An overall score below 60 is a failure. The score area is hidden, the tips and the
            // reminder button are shown, and the hint grows with the failure count.
            if (curScoreDetail.ScoreResult.result.overall < 60)
            {
                ScoreVisibility = EnglishVisible = PlayAnwserTipsVisibility = Visibility.Hidden;
                AnwserTipsVisibility = Visibility.Visible;
                AnswerReminderVisibility = Visibility.Visible;
                AnwserTipsForeground = "#ec9c3b";
                m_WrongNumber++;
                AnwserTipsMiddle = AnwserTipsTail = AnwserTipsHead = string.Empty;
                // m_WrongNumber is at least 1 here. For the word "apple": the first failure gives
                // a general tip, the second shows "a", and from the third on the whole word is
                // shown with the play tip.
                switch (m_WrongNumber)
                {
                    case 0:
                    case 1:
                        AnwserTipsHead = "听清音频念，单词记得长一点~";
                        break;
                    case 2:
                        AnwserTipsHead = "试听音频第一个字母，";
                        AnwserTipsMiddle = QuestionEnglish?.Length > 0 ? QuestionEnglish.Substring(0, 1) : string.Empty;
                        AnwserTipsTail = "开始念哦~";
                        break;
                    default:
                        PlayAnwserTipsVisibility = Visibility.Visible;
                        AnwserTipsHead = "如果还是很难发音，";
                        AnwserTipsMiddle = QuestionEnglish;
                        AnwserTipsTail = "~";
                        break;
                }
                return false;
            }
            // A pass resets the failure count, shows the score and the play tip, and hides the
            // reminder button.
            m_WrongNumber = 0;
            AnwserTipsVisibility = PlayAnwserTipsVisibility = Visibility.Visible;
            AnswerReminderVisibility = Visibility.Collapsed;
            ScoreVisibility = Visibility.Visible;
            EnglishVisible = Visibility.Visible;
            // Convert.ToInt32 rounds a fractional overall score to the nearest whole number before
            // the "分" suffix is added.
            BestScore = string.Format("{0}分", Convert.ToInt32(curScoreDetail.ScoreResult.result.overall));
            BestAudioUrl = curScoreDetail.ScoreResult.audioUrl;
            return true;
        }

        /// <summary>
        /// 播放成功时闪光背景提示
        /// </summary>
        private void PlaySucceedAnimation()
        {
            // Fades FlickerOpacity in from 0.01 to 1 with a duration argument of 800, then fades
            // out from 1 to 0 with 200, chained through the Completed handlers.
            var fadeIn = new DoubleAnimation(0.01, 1, 800, v =>
            {
                FlickerOpacity = v;
            });
            fadeIn.BeginAnimation();
            fadeIn.Completed += () =>
            {
                var fadeOut = new DoubleAnimation(1, 0, 200, v =>
                {
                    FlickerOpacity = v;
                });
                fadeOut.BeginAnimation();
                fadeOut.Completed += () =>
                {
                    // Auto-advance happens only while AutoGoOn is set. On the last item the flag
                    // is cleared first, so no further automatic steps follow, but PlayNextOne
                    // still runs after SucceedSleepMillisecond.
                    if (AutoGoOn)
                    {
                        if (IsLatestItem)
                        {
                            AutoGoOn = false;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(SucceedSleepMillisecond);
                            // The view's dispatcher is captured when this runs after the sleep, so
                            // the wait does not block the UI thread.
                            ReciteWordView.Dispatcher.Invoke(new Action(() => PlayNextOne()));
                        });
                    }
                };
            };
        }

        /// <summary>
        /// Restores a saved attempt. A score of 0.60 or more, on the same scale as the 60 pass
        /// line, brings back the passed layout. For example, 0.856 shows "86分" with the saved audio
        /// as BestAudioUrl. The saved result JSON, if present, is re-rendered as coloured letters.
        /// </summary>
        private void BindUserHistoryScore()
        {
            var bestScore = HistoryItem.exam_score;

            if (bestScore >= 0.60f)
            {
                AnwserTipsVisibility = PlayAnwserTipsVisibility = Visibility.Visible;
                AnswerReminderVisibility = Visibility.Collapsed;
                ScoreVisibility = Visibility.Visible;
                EnglishVisible = Visibility.Visible;
                BestScore = string.Format("{0}分", Convert.ToInt32(HistoryItem.exam_score * 100));
                BestAudioUrl = HistoryItem.user_answer;
            }

            if (!string.IsNullOrEmpty(HistoryItem.score_result))
            {
                BindUserAnswerContent(JsonHelper.FromJson<ScoreRoot>(HistoryItem.score_result).result.words.ToString());
            }
        }

        /// <summary>
        /// Rewrites one host name in the result text to another before parsing it, then shows only
        /// the coloured letters and phonemes, with no score or pass check.
        /// </summary>
        public override void ShowPlayingResult(string result)
        {
            ScoreRoot rootObject = JsonHelper.FromJson<ScoreRoot>(result.Replace("www.scoring.example", "scoring-mirror.example"));

            //在界面展示
            BindUserAnswerContent(rootObject.result.words.ToString());
        }

        #endregion

        #region 按好的间隔调用
        /// <summary>
        /// Each tick adds 1 to PlayTime until it reaches TotalTime and then calls CleanUp; a total
        /// of 30 ends after about 3 s. When answering is no longer active, the timer is stopped
        /// instead.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            // When answering ends, the timer stops and is released, so the later uses of
            // _dTimer allow for null.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
            }
            else if (PlayTime < TotalTime)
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

        #region 播放音频
        /// <summary>
        /// Plays the word's model audio. A running recording is first stopped with its progress
        /// reset, and any playing WavePlayer is stopped, so only one audio source runs at a time.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }

            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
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
        /// After the base handles the stop, both bugles go back to their idle icons, undoing the
        /// changes made by PlayAnwserCommand and PlayBestAudioCommand.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);

            //获取原应答录音 播放按钮 & 动画显示
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;

            PlayAnswerBugle = Visibility.Visible;
            PlayingAnswerBugle = Visibility.Collapsed;
        }
        #endregion

        #region ReminderHelpEvent
        /// <summary>
        /// Hovering over the Chinese meaning swaps the logo for the reminder background, and
        /// leaving swaps it back, unless ChineseBgLock is set.
        /// </summary>
        private void ChineseMouseEnter()
        {
            if (!ChineseBgLock) ReminderImg = "/Plugin.Exam.Qs;component/Image/ReciteWordTask/ReminderBg.png";
        }

        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock) ReminderImg = "/Plugin.Exam.Qs;component/Image/ReciteWordTask/Logo.png";
        }
        #endregion

        #region 背景音频播报
        /// <summary>
        /// Picks a feedback sound by band: below 60, 60 to below 80, 80 to below 90, and 90 or
        /// more; a score of 85 plays UpperScore.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string audioUrl = string.Empty;
            if (Score < 60)
            {
                audioUrl = "/Resources/Mp3/LowerScore.mp3";
            }
            else if (Score < 80)
            {
                audioUrl = "/Resources/Mp3/MiddleScore.mp3";
            }
            else if (Score < 90)
            {
                audioUrl = "/Resources/Mp3/UpperScore.mp3";
            }
            else
            {
                audioUrl = "/Resources/Mp3/NiceScore.mp3";
            }
            // The leading '/' is trimmed because Path.Combine returns the second path alone when
            // it is rooted, which would drop the application base directory.
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, audioUrl.TrimStart('/')));
        }
        #endregion

        #region 其他对话框
        private void HelpDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the dialog and re-enables the page, then disposes this instance before asking the
        /// page to restart.
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send<bool>(true, QsCommon.MsgRestartPage);
        }

        private void RestartDialogCancelAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }
        #endregion 其他对话框

        #region BeginExam methods
        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="nextFlowType"></param>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }

        /// <summary>
        /// On the last item with no saved attempt, FinishedTask starts on a worker task before the
        /// score is shown, whether the attempt passes or not. The binding then runs through the
        /// application dispatcher because it builds WPF controls.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            if (IsLatestItem && HistoryItem == null)
            {
                Task.Factory.StartNew(() => FinishedTask());
            }
            //5.展示最新的评分
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindUserScoreBox(msg);
            }));
        }
        #endregion END BeginExa methods

        #region Bind User Answer
        /// <summary>
        /// 显示录音评测的内容
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                var wordsResult = JsonHelper.FromJson<List<WordsItem>>(answerText);
                if (wordsResult == null) return;
                ReciteWordView.QuestionEnglishTextHub.Children.Clear();
                WrapPanel wrapPanel = new WrapPanel();
                TextBlock textBlock = new TextBlock();
                for (int i = 0; i < wordsResult.Count; i++)
                {
                    for (int j = 0; j < wordsResult[i].phonics.Count; j++)
                    {
                        textBlock = new TextBlock
                        {
                            Text = Regex.Replace(
                                     wordsResult[i].phonics[j].spell,
                                     @"[\(].*?[\)]",
                                     "",
                                     RegexOptions.IgnoreCase)
                        };
                        if (wordsResult[i].phonics[j].overall > 75)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                        }
                        else if (wordsResult[i].phonics[j].overall > 60 && wordsResult[i].phonics[j].overall <= 75)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fbc575"));
                        }
                        else if (wordsResult[i].phonics[j].overall > 30 && wordsResult[i].phonics[j].overall <= 60)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f44337"));
                        }
                        else
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9C27B0"));
                        }
                        textBlock.FontSize = FontSizeStrings.SmallWordSize;
                        wrapPanel.Children.Add(textBlock);
                    }
                }
                ReciteWordView.QuestionEnglishTextHub.Children.Add(wrapPanel);
                // The same parsed list is passed on, and BindUserAnswerPhonetic inserts stress
                // marks into it in place.
                BindUserAnswerPhonetic(wordsResult);
            }
            catch (Exception e)
            {
                Log4NetHelper.Error(e);
            }
        }

        /// <summary>
        /// 显示录音评测的音标
        /// </summary>
        /// <param name="wordsList"></param>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                ReciteWordView.QsPhonetic.Children.Clear();
                WrapPanel wrapPanel = new WrapPanel();
                TextBlock openBracket = new TextBlock
                {
                    Text = "[",
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e95d3e")),
                    FontSize = FontSizeStrings.SmallSoundMarSize
                };
                wrapPanel.Children.Add(openBracket);
                for (int i = 0; i < wordsList.Count; i++)
                {
                    //此处是添加 重音
                    if (wordsList[i].scores != null)
                    {
                        // Stress marks are inserted at higher offsets first, so earlier offsets
                        // still point at the right phoneme. For marks at offsets 1 and 4,
                        // inserting at 4 first keeps index 1 valid; inserting at 1 first would
                        // move the original phoneme 4 to index 5.
                        foreach (var item in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes stressMark = new Phonemes();
                            // A ref_stress of 1 takes CommonPublicConfig.Accent and any other
                            // non-zero value takes Accent2. The mark copies the pronunciation of
                            // the phoneme it precedes, so it gets that phoneme's colour.
                            stressMark.phoneme = item.ref_stress == 1 ? CommonPublicConfig.Accent : CommonPublicConfig.Accent2;
                            stressMark.pronunciation = wordsList[i].phonemes[item.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(item.phoneme_offset, stressMark);
                        }
                    }
                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        TextBlock textBlock = new TextBlock
                        {
                            Text = Regex.Replace(
                                     wordsList[i].phonemes[j].phoneme,
                                     @"[\(].*?[\)]",
                                     "",
                                     RegexOptions.IgnoreCase),
                            FontSize = FontSizeStrings.SmallSoundMarSize
                        };
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fbc575"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f44337"));
                        }
                        else
                        {
                            textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9C27B0"));
                        }
                        wrapPanel.Children.Add(textBlock);
                    }
                }
                TextBlock closeBracket = new TextBlock
                {
                    Text = "]",
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e95d3e")),
                    FontSize = FontSizeStrings.SmallSoundMarSize
                };

                wrapPanel.Children.Add(closeBracket);
                ReciteWordView.QsPhonetic.Children.Add(wrapPanel);
            }
            catch (Exception e)
            {
                Log4NetHelper.Error(e);
            }
        }
        #endregion Bind User Answer

        #region Image Level
        /// <summary>
        /// 根据得分选择相应的数字图片
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        private Image GetScoreImage(int score)
        {
            Image image = new Image
            {
                Height = 58
            };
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
        #endregion Image Level

        #region 处理绑定录音答案
        /// <summary>
        /// 提交当前录音进行评分
        /// </summary>
        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;

            var item = PaperInfoItem.items[0];

            var itemScore = 100.0f;
            var examScore = 0f;  //当前的写死做0 等服务器返回数据 再计算
            var userAnswer = "";   //当前的写死做"" 等服务器返回数据 再计算

            var model = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = item.item_id,
                item_score = itemScore,
                exam_score = examScore,
                user_answer = userAnswer,
                item_answer = item.answers[0].answer_content.ToDBC().Zh2En(),
                item_answer_type = AnswerType.ReadContent,
                precision = 1.0f,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = item.item_no,
                score_type = ScoreType.Homework
            };

            var msg = new ExamScoreNavigateMessage(tagUrl, model, _waveFileName, EngineQsType.ReciteWord, "", null);
            // Conversion 100 and OnRealTime true are set on the message after construction, before
            // it is sent under MsgBeginScore.
            msg.Conversion = 100;
            msg.OnRealTime = true;
            Messenger.Default.Send<ExamScoreNavigateMessage>(msg, QsCommon.MsgBeginScore);
        }
        #endregion

        #region IDisposble
        /// <summary>
        /// Hides the base Dispose with new instead of overriding it, so only calls made through a
        /// TaskReciteWordVM reference run these steps. It removes both tagged and untagged
        /// registrations of the two message types and drops the view before the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            ReciteWordView = null;
            base.Dispose();
        }
        #endregion
    }
}
