/*
 * Runs one read-aloud practice item for a single word. It shows the word, its phonetic and its
 * Chinese gloss, records the learner, sends the recording off to be scored, and redraws the word
 * and phonetic with each sound coloured by its score. The constructors chain so that the
 * per-instance score tag is registered first, then the 100 ms progress timer is created, and then
 * the first entry of PaperInfoItem.items is bound. Recording calls UpdateAnswer, which sends the
 * recording out tagged with tagUrl; the matching callback arrives at OnScoreCallback, which binds
 * the score on the UI thread and then reloads the history. While AutoGoOn holds, a failed attempt
 * records again after a pause and a passing one moves on to the next item. Navigation and restart
 * go out as messenger messages, each sent after Dispose has unregistered this instance.
 */
using MELRERO.Common;
using Framework.Logging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.View;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VoiceRecorder.Audio;
namespace Plugin.Exam.Qs.ViewModel
{
    /// <summary>
    /// 跟读朗读单词题
    /// </summary>
    public class SyncReciteWordViewModel : QsBaseViewModel
    {
        /// <summary>
        /// 题目名称
        /// </summary>
        public const string ViewName = "SyncReciteWordViewModel";
        /// <summary>
        /// Only items[0] is ever read, here and in UpdateAnswer and RefreshHistory, so the item
        /// must carry at least one entry. With none, BindQsItemInfo throws while the constructor is
        /// still running.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Holds the learner's best and last stored results for this item. It may be null, in which
        /// case BindUserScoreBox shows no history. RefreshHistory replaces it from a worker thread
        /// after each scored attempt.
        /// </summary>
        private SyncScoreHistoryItem HistoryItem;
        /// <summary>
        /// The view whose panels QuestionEnglishTextHub, QsPhonetic and ScorePanel this class fills
        /// in code. Its Dispatcher is also used to bring worker-thread work back onto the UI
        /// thread.
        /// </summary>
        SyncReciteWordView ReciteWordView;
        
        /// <summary>
        /// 当空格键点击后，当前值更新为当前时间，为了防止空格键消抖。
        /// </summary>
        DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// 连续答错次数
        /// </summary>
        private int m_WrongNumber = 0;
        /// <summary>
        /// 释义常规前景色
        /// </summary>
        private string m_normalTipsForeground = "#FFFFFF";
        /// <summary>
        /// 释义选中前景色
        /// </summary>
        private string m_selectedTipsForeground = "#3BAEF7";
        /// <summary>
        /// 评分回调消息标识
        /// </summary>
        private string tagUrl = "";
        /// <summary>
        /// 帮助弹窗
        /// </summary>
        private SimpleDialogVM HelpDialog = new SimpleDialogVM();
        /// <summary>
        /// 重新开始弹窗
        /// </summary>
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// 弹窗属性
        /// </summary>
        private SimpleDialogVM _DialogVm;
        /// <summary>
        /// Points at either HelpDialog or RestartDialog, whichever command opened last. The confirm
        /// and cancel actions hide DialogVm, so they close whichever dialog it currently refers to.
        /// </summary>
        public SimpleDialogVM DialogVm
        {
            get { return this._DialogVm; }
            set { this._DialogVm = value; RaisePropertyChanged("DialogVm"); }
        }

        /// <summary>
        /// 题目中文解释
        /// </summary>
        private string _QuestionChinese;
        public string QuestionChinese
        {
            get { return this._QuestionChinese; }
            set { this._QuestionChinese = value; RaisePropertyChanged("QuestionChinese"); }
        }

        /// <summary>
        /// 英文提示内容
        /// </summary>
        private Visibility _EnglishVisible = Visibility.Hidden;
        /// <summary>
        /// 英文提示内容显示状态
        /// </summary>
        public Visibility EnglishVisible
        {
            get
            {
                // The getter passes the stored value through GetVisible, so the prompt reads as
                // Hidden whenever the single-word option is Visible. The setter keeps the raw
                // value, so the prompt comes back once that option is no longer Visible.
                return GetVisible(_EnglishVisible);
            }
            set
            {
                this._EnglishVisible = value;
                RaisePropertyChanged("EnglishVisible");
            }
        }

        /// <summary>
        /// Set from the item's source_content. While it is empty, PlayAudio plays nothing and
        /// Recording never reaches the branch that starts a recording.
        /// </summary>
        private string m_QuestionEnglishAudio = "";
        /// <summary>
        /// 题目英文
        /// </summary>
        private string _QuestionEnglish;
        public string QuestionEnglish
        {
            get { return this._QuestionEnglish; }
            set { this._QuestionEnglish = value; RaisePropertyChanged("QuestionEnglish"); }
        }

        /// <summary>
        /// 英文音标值
        /// </summary>
        private string _EnglishSoundmark;
        public string EnglishSoundmark
        {
            get { return this._EnglishSoundmark; }
            set { this._EnglishSoundmark = value; RaisePropertyChanged("EnglishSoundmark"); }
        }

        /// <summary>
        /// 分数小于60分提示答错
        /// </summary>
        public Visibility _AnwserTipsVisibility;
        /// <summary>
        /// Masked by GetVisible in the same way as EnglishVisible. ScanAnswer and
        /// BindUserHistoryScore toggle the stored value depending on whether the score reaches 60.
        /// </summary>
        public Visibility AnwserTipsVisibility
        {
            get
            {
                return GetVisible(_AnwserTipsVisibility);
            }
            set
            {
                this._AnwserTipsVisibility = value;
                RaisePropertyChanged("AnwserTipsVisibility");
            }
        }
        /// <summary>
        /// 得分颜色
        /// </summary>
        private string _AnwserTipsForeground;
        public string AnwserTipsForeground
        {
            get { return this._AnwserTipsForeground; }
            set { this._AnwserTipsForeground = value; RaisePropertyChanged("AnwserTipsForeground"); }
        }
        /// <summary>
        /// 答错提示头
        /// </summary>
        private string _AnwserTipsHead;
        public string AnwserTipsHead
        {
            get { return this._AnwserTipsHead; }
            set { this._AnwserTipsHead = value; RaisePropertyChanged("AnwserTipsHead"); }
        }

        /// <summary>
        /// 答错提示中间
        /// </summary>
        private string _AnwserTipsMiddle;
        public string AnwserTipsMiddle
        {
            get { return this._AnwserTipsMiddle; }
            set { this._AnwserTipsMiddle = value; RaisePropertyChanged("AnwserTipsMiddle"); }
        }

        /// <summary>
        /// 答错提示头尾
        /// </summary>
        private string _AnwserTipsTail;
        public string AnwserTipsTail
        {
            get { return this._AnwserTipsTail; }
            set { this._AnwserTipsTail = value; RaisePropertyChanged("AnwserTipsTail"); }
        }
        /// <summary>
        /// 回放重录按钮显示
        /// </summary>
        private Visibility _PlayAnwserTipsVisibility;
        /// <summary>
        /// Shows the replay button only from the fourth failure in a row onward (see ScanAnswer).
        /// Like the other masked properties, it reads as Hidden while the single-word option is
        /// shown.
        /// </summary>
        public Visibility PlayAnwserTipsVisibility
        {
            get
            {
                return GetVisible(_PlayAnwserTipsVisibility);
            }
            set
            {
                this._PlayAnwserTipsVisibility = value;
                RaisePropertyChanged("PlayAnwserTipsVisibility");
            }
        }

        /// <summary>
        /// 分数面板显示
        /// </summary>
        private Visibility _ScoreVisibility;
        /// <summary>
        /// This one is not masked by GetVisible, so it keeps its own value while the single-word
        /// option is shown.
        /// </summary>
        public Visibility ScoreVisibility
        {
            get { return this._ScoreVisibility; }
            set { this._ScoreVisibility = value; RaisePropertyChanged("ScoreVisibility"); }
        }
        /// <summary>
        /// 提示面板是否显示
        /// </summary>
        private Visibility _AnswerReminderVisibility;
        public Visibility AnswerReminderVisibility
        {
            get { return this._AnswerReminderVisibility; }
            set { this._AnswerReminderVisibility = value; RaisePropertyChanged("AnswerReminderVisibility"); }
        }

        /// <summary>
        /// The value of this field decides what the three masked getters return.
        /// </summary>
        private Visibility _QuestionEnglishSingleVisible = Visibility.Collapsed;
        /// <summary>
        /// 显示单个单词备选项
        /// </summary>
        public Visibility QuestionEnglishSingleVisible
        {
            get { return this._QuestionEnglishSingleVisible; }
            set
            {
                this._QuestionEnglishSingleVisible = value;
                // Raising change notices for the three masked properties makes bindings read their
                // getters again, which now apply GetVisible to the new value.
                RaisePropertyChanged("QuestionEnglishSingleVisible");//题库备选项
                RaisePropertyChanged("EnglishVisible");//英文提示文本
                RaisePropertyChanged("AnwserTipsVisibility");//得分提示文本
                RaisePropertyChanged("PlayAnwserTipsVisibility");//回放操作按钮
            }
        }
        /// <summary>
        /// 文本播放时间
        /// </summary>
        private int _TxtPlayingTime;
        /// <summary>
        /// Mirrors PlayTime, which counts 100 ms timer ticks. With TxtTotalTime at 40, the bar
        /// fills after 40 ticks, about four seconds.
        /// </summary>
        public int TxtPlayingTime
        {
            get { return this._TxtPlayingTime; }
            set { this._TxtPlayingTime = value; RaisePropertyChanged("TxtPlayingTime"); }
        }
        /// <summary>
        /// 文本朗读总时间
        /// </summary>
        private int _TxtTotalTime;
        /// <summary>
        /// Set once from item_answer_second × 10 in BindQsItemInfo. Recording copies it back into
        /// TotalTime before each new recording.
        /// </summary>
        public int TxtTotalTime
        {
            get { return this._TxtTotalTime; }
            set { this._TxtTotalTime = value; RaisePropertyChanged("TxtTotalTime"); }
        }
        /// <summary>
        /// 进度格式
        /// </summary>
        private string _SyncTitleIndexStyle;
        /// <summary>
        /// Progress text built in the constructor as "index/count"; for example qsIndex 3 and
        /// qsCount 10 give "3/10".
        /// </summary>
        public string SyncTitleIndexStyle
        {
            get { return this._SyncTitleIndexStyle; }
            set { this._SyncTitleIndexStyle = value; RaisePropertyChanged("SyncTitleIndexStyle"); }
        }
        /// <summary>
        /// 配图
        /// </summary>
        private object _SyncQsInfoImage;
        public object SyncQsInfoImage
        {
            get { return this._SyncQsInfoImage; }
            set { this._SyncQsInfoImage = value; RaisePropertyChanged("SyncQsInfoImage"); }
        }
        /// <summary>
        /// 提示图标
        /// </summary>
        private object _ReminderImg;
        public object ReminderImg
        {
            get { return this._ReminderImg; }
            set { this._ReminderImg = value; RaisePropertyChanged("ReminderImg"); }
        }

        /// <summary>
        /// 中文释义Enabled
        /// </summary>
        private bool _ChineseBgLock = false;
        /// <summary>
        /// While true, ChineseMouseEnter and ChineseMouseLeave leave the gloss colour and the hint
        /// icon as they are.
        /// </summary>
        public bool ChineseBgLock
        {
            get { return this._ChineseBgLock; }
            set { this._ChineseBgLock = value; RaisePropertyChanged("ChineseBgLock"); }
        }
        /// <summary>
        /// 释义前景色
        /// </summary>
        private string _TipsForeGround ;
        public string TipsForeGround
        {
            get { return this._TipsForeGround; }
            set { this._TipsForeGround = value; RaisePropertyChanged("TipsForeGround"); }
        }
        /// <summary>
        /// 最高分
        /// </summary>
        private string _BestScore;
        /// <summary>
        /// Text such as "85分", written only for a result of 60 or more, whether it came from a new
        /// attempt or from history.
        /// </summary>
        public string BestScore
        {
            get { return this._BestScore; }
            set { this._BestScore = value; RaisePropertyChanged("BestScore"); }
        }
        /// <summary>
        /// 最高回放路径
        /// </summary>
        private string _BestAudioUrl;
        public string BestAudioUrl
        {
            get { return this._BestAudioUrl; }
            set { this._BestAudioUrl = value; RaisePropertyChanged("BestAudioUrl"); }
        }
        /// <summary>
        /// 操作树频闪值
        /// </summary>
        private double _FlickerOpacity;
        /// <summary>
        /// Bound opacity driven by PlaySucceedAnimation. It rises from 0.01 to 1 over 800, then
        /// falls from 1 to 0 over 200, in the units of the DoubleAnimation used there.
        /// </summary>
        public double FlickerOpacity
        {
            get { return this._FlickerOpacity; }
            set { this._FlickerOpacity = value; RaisePropertyChanged("FlickerOpacity"); }
        }

        /// <summary>
        /// 允许页面控制
        /// </summary>
        private bool _IsPageEnabled = true;
        /// <summary>
        /// Set false while a dialog is open. Each of the three dialog actions sets it back to true.
        /// </summary>
        public bool IsPageEnabled
        {
            get { return this._IsPageEnabled; }
            set { this._IsPageEnabled = value; RaisePropertyChanged("IsPageEnabled"); }
        }

        /// <summary>
        /// 单个单词备选项显示时隐藏其他提示
        /// </summary>
        private Visibility GetVisible(Visibility visibility)
        {
            // Only the exact value Visible masks the others. The reminder command later sets the
            // option to Hidden, and the initial state is Collapsed; both unmask.
            if (QuestionEnglishSingleVisible == Visibility.Visible)
            {
                return Visibility.Hidden;
            }
            return visibility;
        }

        /// <summary>
        /// 左侧选项录音按键
        /// </summary>
        private RelayCommand<string> _OperationInputCommand;
        /// <summary>
        /// 播放按钮命令
        /// </summary>
        private RelayCommand<string> _PlayAnwserCommand;
        /// <summary>
        /// 重新开始命令
        /// </summary>
        private RelayCommand<string> _RestartCommand;
        /// <summary>
        /// 帮助命令
        /// </summary>
        private RelayCommand<string> _OpenHelpDialogCommand;
        /// <summary>
        /// 录音按键
        /// </summary>
        private RelayCommand<string> _RecordingCommand;
        /// <summary>
        /// 上一个
        /// </summary>
        private RelayCommand<string> _LastOneCommand;
        /// <summary>
        /// 下一个
        /// </summary>
        private RelayCommand<string> _NextOneCommand;
        /// <summary>
        /// 打开题目列表命令
        /// </summary>
        private RelayCommand<string> _OpenList;
        /// <summary>
        /// 播放英文提示文本
        /// </summary>
        private RelayCommand<string> _AnswerReminderCommand;
        /// <summary>
        /// 播放上一次的录音
        /// </summary>
        private RelayCommand<string> _PlayLastAudioCommand;
        /// <summary>
        /// 播放最高分录音
        /// </summary>
        private RelayCommand<string> _PlayBestAudioCommand;
        /// <summary>
        /// 鼠标移动到中文问题释义命令
        /// </summary>
        private RelayCommand<string> _ChineseMouseEnterCommon;
        /// <summary>
        /// 鼠标移动到中文问题释义命令
        /// </summary>
        private RelayCommand<string> _ChineseMouseLeaveCommon;

        #region 构造函数
        /// <summary>
        /// The new GUID gives each instance its own messenger token, so a score callback sent under
        /// another instance's tag never reaches this handler.
        /// </summary>
        public SyncReciteWordViewModel()
        {
            tagUrl = string.Format("SyncReciteWord_{0}", Guid.NewGuid());
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageTokens.ReleasePageToken);
            // Score callbacks are accepted only under tagUrl, the same token UpdateAnswer puts in
            // its outgoing message.
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));
            // A ReleasePageToken message unregisters this instance from the messenger.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, MessageTokens.ReleasePageToken, message => Dispose());
        }

        /// <summary>
        /// Creates the 100 ms timer that drives DTimerOnTick. It is created here but not started
        /// here.
        /// </summary>
        public SyncReciteWordViewModel(int qsIndex, int qsCount) : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        /// The order matters. The item, history and view must be assigned before BindQsItemInfo,
        /// because it reads all three and may start automatic recording through ReciteWordView.
        /// GenerateDialogVM runs last and replaces the dialogs built by the field initialisers.
        /// </summary>
        public SyncReciteWordViewModel(Paper_InfoItem syncQsItem, SyncScoreHistoryItem historyItem, SyncReciteWordView wordView, int qsIndex, int qsCount) : this(qsIndex, qsCount)
        {
            this.PaperInfoItem = syncQsItem;
            this.HistoryItem = historyItem;
            this.SyncTitleIndexStyle = string.Format("{0}/{1}", qsIndex, qsCount);
            this.ReciteWordView = wordView;
            // Hides the score panel directly on the view. This is separate from the bound
            // ScoreVisibility property.
            this.ReciteWordView.ScorePanel.Visibility = Visibility.Hidden;
            // Default hint icon. ChineseMouseEnter and ChineseMouseLeave switch between this path
            // and the highlighted one.
            this.ReminderImg = "/Styles/Default/YiDuXuanZe/提示.png";
            this.TipsForeGround = m_normalTipsForeground;
            GenerateContentVisibile();
            BindQsItemInfo();
            GenerateDialogVM();
        }

        /// <summary>
        /// 初始化内容显示状态
        /// </summary>
        private void GenerateContentVisibile()
        {
            // Starting state: the read-aloud prompt shows, while the English text, the replay
            // button and the score stay hidden.
            this.AnwserTipsHead = "请朗读单词";
            this.AnwserTipsVisibility = Visibility.Visible;
            this.EnglishVisible = Visibility.Hidden;
            this.PlayAnwserTipsVisibility = Visibility.Hidden;
            // Set last so its setter raises change notices for the masked properties after their
            // stored values have been written.
            this.QuestionEnglishSingleVisible = Visibility.Collapsed;
            this.ScoreVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// 初始化弹窗
        /// </summary>
        private void GenerateDialogVM()
        {
            // The help dialog has no cancel button and only a confirm action.
            HelpDialog = new SimpleDialogVM()
            {
                TitleText = "帮助",
                DialogConfirmContent = "我知道了",
                ContentList = new List<string>() { "点击录音按钮开始朗读单词", "得分达到60分即为读对" },
                CancelButtonVisible = Visibility.Collapsed,
                ConfirmAction = HelpDialogConfirmAction
            };
            // The restart dialog offers confirm and cancel. Only confirm disposes this instance
            // and asks for a restart.
            RestartDialog = new SimpleDialogVM()
            {
                TitleText = "提示",
                DialogConfirmContent = "确定",
                DialogCancleContent = "取消",
                ContentList = new List<string>() { "确定要重新开始练习吗？" },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = RestartDialogCancelAction,
                ConfirmAction = RestartDialogConfirmAction
            };
        }
        #endregion

        #region Command
        /// <summary>
        /// 键盘输入命令
        /// </summary>
        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                // Key input goes through OnInputEventReceived, which drops presses that come less
                // than 500 ms after the last accepted one.
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived));
            }
        }
        /// <summary>
        /// 播放按钮命令
        /// </summary>
        public RelayCommand<string> PlayAnwserCommand
        {
            get
            {
                // Swaps the answer horn icon to its playing state. OnPlaybackStopped1 swaps it
                // back when playback stops.
                return _PlayAnwserCommand ?? (_PlayAnwserCommand = new RelayCommand<string>(s =>
                {
                    PlayAnswerBugle = Visibility.Collapsed;
                    PlayingAnswerBugle = Visibility.Visible;
                    PlayAudio();
                }));
            }
        }
        /// <summary>
        /// 重新进入练习命令
        /// </summary>
        public RelayCommand<string> RestartCommand
        {
            // Stops automatic mode and disables the page before showing the dialog. The page stays
            // disabled until the dialog's confirm or cancel action runs.
            get { return _RestartCommand ?? (_RestartCommand = new RelayCommand<string>(s => 
                {
                    AutoGoOn = false;

                    DialogVm = this.RestartDialog;
                    IsPageEnabled = false;
                    DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }
        /// <summary>
        /// 打开帮助弹框命令
        /// </summary>
        public RelayCommand<string> OpenHelpDialogCommand
        {
            get{return _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;

                    DialogVm = this.HelpDialog;
                    IsPageEnabled = false;
                    DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }
        /// <summary>
        /// 录音按键
        /// </summary>
        public RelayCommand<string> RecordingCommand
        {
            get
            {
                // Any manual press of record ends automatic mode first, so the automatic loop does
                // not pick up again after this attempt.
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;
                        this.Recording();
                    }));
            }
        }
        /// <summary>
        /// 上一道题命令
        /// </summary>
        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s =>
                    {
                        // At the first item the command does nothing, and automatic mode is left
                        // unchanged.
                        if (this.CurIndex == 0)
                        {
                            return;
                        }
                        AutoGoOn = false;
                        // Dispose runs before the navigation message, so this instance has stopped
                        // receiving score callbacks before the next page is built.
                        Dispose();
                        Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), MessageTokens.LastQsToken);
                    }));
            }
        }
        /// <summary>
        /// 下一道题命令
        /// </summary>
        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(s =>
                    {
                        // Automatic mode is turned off even when the IsLatestItem check then
                        // returns without navigating.
                        AutoGoOn = false;
                        if (this.IsLatestItem)
                        {
                            return;
                        }
                        PlayNextOne();
                    }));
            }
        }
        /// <summary>
        /// 打开题目列表命令
        /// </summary>
        public RelayCommand<string> OpenList
        {
            get
            {
                // Sends the open-list request and turns off automatic mode; this instance is not
                // disposed.
                return _OpenList ?? (_OpenList = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;
                        Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), MessageTokens.OpenListToken);
                    }));
            }
        }
        /// <summary>
        /// 播放英文提示
        /// </summary>
        public RelayCommand<string> AnswerReminderCommand
        {
            get
            {
                // Plays the item's audio, then on a worker thread shows the single-word option for
                // ReminderSleepMillisecond before setting it to Hidden. These properties are set
                // from that worker thread, not the UI thread.
                return _AnswerReminderCommand ?? (_AnswerReminderCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;
                        PlayAudio();
                        Task.Factory.StartNew(() =>
                            {
                                this.QuestionEnglishSingleVisible = Visibility.Visible;
                                System.Threading.Thread.Sleep(ReminderSleepMillisecond);
                                this.QuestionEnglishSingleVisible = Visibility.Hidden;
                            });
                    }));
            }
        }
        /// <summary>
        /// 播放上一次录音
        /// </summary>
        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                // Before playback, any recording in progress is stopped and dropped: progress goes
                // to 0, the timer stops and the record button comes back. Local audio that is
                // playing is also stopped.
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;

                        if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
                        {
                            GlobalUser.Recorder?.Stop();
                            GlobalUser.Recorder = null;
                            this.TxtPlayingTime = this.PlayTime = 0;
                            _dTimer?.Stop();
                            RecordingEnable = false;
                            this.RecordPanle = Visibility.Visible;
                            this.StopRecordPanle = Visibility.Collapsed;
                        }
                        if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == NAudio.Wave.PlaybackState.Playing)
                        {
                            GlobalUser.WavePlayer?.Stop();
                            GlobalUser.WavePlayer = null;
                        }
                        this.PlayLastBugle = Visibility.Collapsed;
                        this.PlayingLastBugle = Visibility.Visible;
                        PlayBestOrLastAudio(BestAudioUrl, "PlayLastBugle");
                    }));
            }
        }
        /// <summary>
        /// 播放最高分语音命令
        /// </summary>
        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                // Clears any recording or local playback in the same way as PlayLastAudioCommand.
                // It then acts as a toggle for network playback.
                return _PlayBestAudioCommand ?? (_PlayBestAudioCommand = new RelayCommand<string>(s =>
                    {
                        AutoGoOn = false;

                        if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
                        {
                            GlobalUser.Recorder?.Stop();
                            GlobalUser.Recorder = null;
                            this.TxtPlayingTime = this.PlayTime = 0;
                            _dTimer?.Stop();
                            RecordingEnable = false;
                            this.RecordPanle = Visibility.Visible;
                            this.StopRecordPanle = Visibility.Collapsed;
                        }
                        if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == NAudio.Wave.PlaybackState.Playing)
                        {
                            GlobalUser.WavePlayer?.Stop();
                            GlobalUser.WavePlayer = null;
                        }
                        // If network playback is running, this press only stops it. A later press,
                        // once playback has stopped, starts the best recording.
                        if (PlayNetAudio.Instance.Stoped == false)
                        {
                            PlayNetAudio.Instance.StopPlayback();
                        }
                        else
                        {
                            this.PlayBestBugle = Visibility.Collapsed;
                            this.PlayingBestBugle = Visibility.Visible;
                            PlayBestOrLastAudio(BestAudioUrl, "PlayBestBugle");
                        }
                    }));
            }
        }
        /// <summary>
        /// 鼠标在中文释义区上进入
        /// </summary>
        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                // Forwarded to ChineseMouseEnter, which changes nothing while ChineseBgLock is
                // set.
                return _ChineseMouseEnterCommon ?? (_ChineseMouseEnterCommon = new RelayCommand<string>(s =>
                {
                    ChineseMouseEnter();
                }));
            }
        }
        /// <summary>
        /// 鼠标在中文释义区上离开
        /// </summary>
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
        #endregion
        #region private Method

        /// <summary>
        /// 开始或停止录音
        /// </summary>
        private void Recording()
        {
            // A three-way toggle. If recording, it stops and fills progress to TotalTime.
            // Otherwise, if progress has reached TotalTime, it only resets progress to 0.
            // Otherwise it starts a new recording. With a total of 40, a stop leaves PlayTime at
            // 40, so the next press only resets to 0 and the press after that records.
            // BindUserScoreBox resets progress to 0 when a score arrives, so the next call records
            // straight away.
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                this.TxtPlayingTime = this.PlayTime = this.TotalTime;
            }
            else if (this.PlayTime >= this.TotalTime)
            {
                this.TxtPlayingTime = this.PlayTime = 0;
            }
            else if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                // Restores TotalTime from the item's limit, which the timer's end check compares
                // against.
                this.TotalTime = this.TxtTotalTime;
                this.TxtPlayingTime = this.PlayTime = 0;
                // UpdateAnswer sends the scoring message before PlayRecorder1 starts the recorder.
                // UpdateAnswer also sets the record panels, and the two lines after it overwrite
                // them.
                UpdateAnswer();
                this.RecordPanle = Visibility.Collapsed;
                this.StopRecordPanle = Visibility.Visible;
                // Both are hidden for the length of the recording. ScanAnswer shows them again on
                // a passing score.
                this.ScoreVisibility = this.EnglishVisible = Visibility.Hidden;
                PlayRecorder1();
                RecordingEnable = true;
            }
        }

        /// <summary>
        /// Runs the base start and then tries the recording loop. AutoGoOnRecording does nothing
        /// unless AutoGoOn is set.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            this.AutoGoOnRecording();
        }

        /// <summary>
        /// 进入下一道题
        /// </summary>
        private void PlayNextOne()
        {
            // Unregisters from the messenger before asking for the next item, so late callbacks
            // for this item are not handled.
            Dispose();
            Messenger.Default.Send<ExamQuestionNavigate>(new ExamQuestionNavigate(), MessageTokens.NextQsToken);
        }

        #region  绑定题目
        /// <summary>
        /// 绑定Q.单词(带情景)朗读题题目
        /// </summary>
        private void BindQsItemInfo()
        {
            // Total time is counted in 100 ms ticks. An item_answer_second of 4 gives a TotalTime
            // of 40, which the timer reaches after about four seconds.
            this.TxtPlayingTime = this.PlayTime = 0;
            this.TxtTotalTime = this.TotalTime = this.PaperInfoItem.items[0].item_answer_second * 10;
            _Recording = RecordState.UnRecord;
            this.QuestionEnglish = this.PaperInfoItem.items[0].item_content;
            this.m_QuestionEnglishAudio = this.PaperInfoItem.items[0].source_content;

            // The panel is cleared first so that binding again does not stack old text blocks
            // beside the new ones.
            ReciteWordView.QuestionEnglishTextHub.Children.Clear();
            TextBlock txtb = new TextBlock()
            {
                Text = this.QuestionEnglish,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallWordSize,
                Margin = new Thickness(0, 0, 6, 0),
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2FF")),
            };
            ReciteWordView.QuestionEnglishTextHub.Children.Add(txtb);

            try
            {
                // item_keyword is JSON with yb (phonetic) and desc (gloss); the phonetic is
                // wrapped in slashes. If parsing fails or returns null, the error is logged and
                // EnglishSoundmark keeps its earlier value, yet the phonetic TextBlock below is
                // still built from it.
                KeyWordEx kw = JsonHelper.FromJson<KeyWordEx>(this.PaperInfoItem.items[0].item_keyword);
                this.EnglishSoundmark = @"/" + kw.yb + @"/";
                this.QuestionChinese = kw.desc;

            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("获取题目音标失败：" + this.PaperInfoItem.items[0].item_keyword, ex);
            }
            
            // The extension is the text after the last dot, upper-cased and looked up in a fixed
            // list. "img/word.png" gives ".PNG" and loads the picture. A name with no dot, such as
            // "word", gives ".WORD" and no image.
            if ((!string.IsNullOrEmpty(this.PaperInfoItem.items[0].img_source_content))
                && ".JPG|.JPEG|.BMP|.GIF|.PNG".Contains("." + this.PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                // The relative image path is appended to a fixed host, passed through
                // WebApiProxy.GetRedirectUrl, and the resulting URI is loaded into a BitmapImage.
                string url = WebApiProxy.GetRedirectUrl("http://image.example/" + this.PaperInfoItem.items[0].img_source_content);
                this.SyncQsInfoImage = new BitmapImage(new Uri(url));
            }
            ReciteWordView.QsPhonetic.Children.Clear();
            TextBlock tb = new TextBlock()
            {
                Text = this.EnglishSoundmark,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallSoundMarSize,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#929293"))
            };
            ReciteWordView.QsPhonetic.Children.Add(tb);

            // Shows the best stored result when the item is first bound. Later binds from the
            // callback and the history refresh pass false and show the last result.
            this.BindUserScoreBox(true);
            if (AutoGoOn)
            {
                this.AutoGoOnRecording();
            }
        }
        /// <summary>
        /// 用户得分框
        /// </summary>
        /// <param name="isBest">是否是最高分</param>
        /// <param name="curScoreDetail">当前回调成绩</param>
        private void BindUserScoreBox(bool isBest, SyncScoreCallbckMessage curScoreDetail = null)
        {
            // With a callback message, it binds the fresh score and returns. Otherwise it binds
            // history, best or last depending on isBest. Exceptions from either path, including
            // those from history JSON parsing, are logged and not rethrown.
            try
            {
                if (curScoreDetail != null)
                {
                    // Progress goes back to 0 so the next Recording call starts a fresh recording
                    // instead of landing in the reset-only branch.
                    this.TxtPlayingTime = PlayTime = 0;
                    this.BindUserCurScore(curScoreDetail);
                    return;
                }
                if (this.HistoryItem != null)
                {
                    this.BindUserHistoryScore(isBest);
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("[跟读朗读单词]绑定用户得分框:", ex);
            }

        }

        /// <summary>
        /// Plays the score sound, redraws the word and phonetic from the per-sound results, and
        /// then lets ScanAnswer decide. A failure restarts recording in automatic mode; a pass
        /// plays the animation, which in automatic mode then moves on.
        /// </summary>
        private void BindUserCurScore(SyncScoreCallbckMessage curScoreDetail)
        {
            #region 播放得分音频
            this.PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
            #endregion
            #region 绑定处理用户录音
            // words is turned back into JSON text here, and BindUserAnswerContent parses that text
            // again as a list of WordsItem.
            BindUserAnswerContent(curScoreDetail.ScoreResult.result.words.ToString());
            #endregion

            bool isSucceed = ScanAnswer(curScoreDetail);
            if (!isSucceed)
            {
                this.AutoGoOnRecording();
            }
            else
            {
                PlaySucceedAnimation();
            }
        }

        /// <summary>
        /// 自动模式下继续录音
        /// </summary>
        private void AutoGoOnRecording()
        {
            // AutoGoOn is checked before and after the FailedSleepMillisecond wait, so any manual
            // command during the wait cancels the retry. The recording itself is started back on
            // the UI thread.
            if (!this.AutoGoOn)
            {
                return;
            }
            Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(FailedSleepMillisecond);
                    if (!this.AutoGoOn)
                    {
                        return;
                    }
                    this.ReciteWordView.Dispatcher.Invoke(new Action(() =>
                        {
                            // Stops any local playback, whatever its state, before recording
                            // starts, and drops the player reference.
                            if (GlobalUser.WavePlayer != null)
                            {
                                GlobalUser.WavePlayer?.Stop();
                                GlobalUser.WavePlayer = null;
                            }
                            Recording();
                        }));
                });
        }

        /// <summary>
        /// Scores under 60 count as failures. m_WrongNumber lives as long as this instance and is
        /// reset to 0 only by a pass. The hint escalates with it: attempts 1 and 2 say a sound is
        /// missing, attempt 3 names the word's first letter, and attempt 4 onward shows the whole
        /// word with the replay button. For "apple", the third failure gives a middle text of "a".
        /// </summary>
        bool ScanAnswer(SyncScoreCallbckMessage curScoreDetail)
        {
            if (curScoreDetail.ScoreResult.result.overall < 60)
            {
                // The chained assignment sets all three properties to Hidden.
                this.ScoreVisibility = PlayAnwserTipsVisibility = EnglishVisible = Visibility.Hidden;
                this.AnwserTipsVisibility = Visibility.Visible;
                this.AnswerReminderVisibility = Visibility.Visible;

                this.AnwserTipsForeground = "#FF5151";//红色
                m_WrongNumber++;
                this.AnwserTipsTail = this.AnwserTipsMiddle = this.AnwserTipsHead = string.Empty;
                switch (m_WrongNumber)
                {
                    case 1:
                    case 2: this.AnwserTipsHead = "缺少一个音"; break;
                    case 3: this.AnwserTipsHead = "请把"; this.AnwserTipsMiddle = this.QuestionEnglish?.Length > 0 ? this.QuestionEnglish.Substring(0, 1) : string.Empty; this.AnwserTipsTail = "音标段读准"; break;
                    default:
                        this.PlayAnwserTipsVisibility = Visibility.Visible;
                        this.AnwserTipsHead = "正确发音如下"; this.AnwserTipsMiddle = QuestionEnglish; this.AnwserTipsTail = "";
                        break;
                }
                return false;
            }
            else
            {
                m_WrongNumber = 0;
                this.AnwserTipsVisibility = this.PlayAnwserTipsVisibility = Visibility.Hidden;
                this.AnswerReminderVisibility = Visibility.Collapsed;
                this.ScoreVisibility = Visibility.Visible;
                this.EnglishVisible = Visibility.Visible;
                // Convert.ToInt32 rounds the float to the nearest integer, with halves going to
                // the even one: 85.5 shows as "86分" and 84.5 as "84分".
                this.BestScore = string.Format("{0}分", Convert.ToInt32(curScoreDetail.ScoreResult.result.overall));
                // The audio URL of the passing attempt replaces the earlier one, and the play
                // commands use it.
                this.BestAudioUrl = curScoreDetail.ScoreResult.audioUrl;
                return true;
            }
        }

        /// <summary>
        /// 播放得分动画
        /// </summary>
        void PlaySucceedAnimation()
        {
            // Fades in and then out. Only after the fade-out finishes does automatic mode act: on
            // the last item it ends automatic mode, otherwise it waits SucceedSleepMillisecond,
            // checks AutoGoOn again and moves on from the UI thread.
            DoubleAnimation fadeIn = new DoubleAnimation(0.01, 1, 800,(value)=> 
            {
                FlickerOpacity = value;
            });
            fadeIn.BeginAnimation();
            fadeIn.Completed = () => 
            { 
                DoubleAnimation fadeOut = new DoubleAnimation(1, 0, 200,(value)=> { FlickerOpacity = value; });
                fadeOut.BeginAnimation();
                fadeOut.Completed = () =>
                {
                    if (AutoGoOn)
                    {
                        if (this.IsLatestItem)
                        {
                            AutoGoOn = false;
                            return;
                        }
                        Task.Factory.StartNew(() =>
                            {
                                System.Threading.Thread.Sleep(SucceedSleepMillisecond);
                                if (!AutoGoOn) return;
                                this.ReciteWordView.Dispatcher.Invoke(new Action(() =>
                                {
                                    PlayNextOne();
                                }));
                            });
                    }
                }; 
            };
        }
        /// <summary>
        /// 绑定用户历史得分
        /// </summary>
        void BindUserHistoryScore(bool isBest)
        {
            // isBest chooses the best or the last stored record. The score panel is shown only for
            // an exam_score of 60 or more, while the coloured word is redrawn from score_result
            // for any existing record.
            SyncScoreDetailItem scoreDetail = isBest ? this.HistoryItem.best : this.HistoryItem.last;
            //绑定历史记录
            if (scoreDetail != null)
            {
                if (scoreDetail.exam_score >= 60)
                {
                    this.AnwserTipsVisibility = this.PlayAnwserTipsVisibility = Visibility.Hidden;
                    this.AnswerReminderVisibility = Visibility.Collapsed;
                    this.ScoreVisibility = Visibility.Visible;
                    this.EnglishVisible = Visibility.Visible;
                    this.BestScore = string.Format("{0}分", Convert.ToInt32(scoreDetail.exam_score));
                    this.BestAudioUrl = scoreDetail.user_answer;
                }
            }
            //绑定最高分或者上次得分语音内容
            if (scoreDetail != null)
            {
                this.BindUserAnswerContent(JsonHelper.FromJson<ScoreRoot>(scoreDetail.score_result).result.words.ToString());
            }
        }
        /// <summary>
        /// 获取音频阅读 音频回调状态
        /// </summary>
        /// <param name="result"></param>
        public override void ShowPlayingResult(string result)
        {
            // All backslashes are removed before parsing, so escaped quotes in the incoming text
            // become plain JSON quotes.
            ScoreRoot sr = JsonHelper.FromJson<ScoreRoot>(result.Replace("\\", ""));
            this.BindUserAnswerContent(sr.result.words.ToString());

        }

        /// <summary>
        /// Each 100 ms tick adds 1 to PlayTime until it reaches TotalTime, at which point CleanUp
        /// runs instead. Once GlobalUser.DoAnswer is false, the timer stops and is released for
        /// good, because nothing in this class creates it again.
        /// </summary>
        void DTimerOnTick(object sender, EventArgs e)
        {
            // If answering has ended, the timer stops itself and is set to null. Later calls such
            // as _dTimer?.Stop() in PlayAudio allow for that.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }

            // At the limit, the tick calls CleanUp and does not count any further. With a
            // TotalTime of 40, the forty-first tick is the one that calls CleanUp.
            if (this.PlayTime >= this.TotalTime)
            {
                this.CleanUp();
                return;
            }
            ++this.PlayTime;
            this.TxtPlayingTime = this.PlayTime;
        }

        /// <summary>
        /// Clears the way before playing the item's audio. A recording in progress is stopped with
        /// progress reset to 0, unlike Recording's own stop, which sets progress to TotalTime.
        /// Local audio that is playing is stopped too.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                this.TxtPlayingTime = this.PlayTime = 0;
                _dTimer?.Stop();
                RecordingEnable = false;
                this.RecordPanle = Visibility.Visible;
                this.StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
            }
            if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                this.PlayAudio1(m_QuestionEnglishAudio, true);
            }

        }

        /// <summary>
        /// After the base handler runs, the best-recording and answer horn icons go back to their
        /// idle state.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;

            PlayAnswerBugle = Visibility.Visible;
            PlayingAnswerBugle = Visibility.Collapsed;
        }

        /// <summary>
        /// Highlights the gloss colour and switches to the highlighted hint icon. ChineseMouseLeave
        /// undoes both, and neither does anything while ChineseBgLock is set.
        /// </summary>
        void ChineseMouseEnter()
        {
            if (!this.ChineseBgLock)
            {
                this.TipsForeGround = m_selectedTipsForeground;
                this.ReminderImg = "/Styles/Default/YiDuXuanZe/提示文案.png";
            }
        }
        void ChineseMouseLeave()
        {
            if (!this.ChineseBgLock)
            {
                this.TipsForeGround = m_normalTipsForeground;
                this.ReminderImg = "/Styles/Default/YiDuXuanZe/提示.png";
            }
        }

        /// <summary>
        /// Picks one of four sound files by score band. Below 60 is bad, 60 to under 80 is fair, 80
        /// to under 90 is good, and 90 or more is excellent. So 79.9 plays fair and 80 plays good.
        /// Files are read from Extras\ReciteWord under the application base directory.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string filePath = string.Empty;
            if (Score < 60)
            {
                filePath = "bad.mp3";
            }
            else if (Score < 80)
            {
                filePath = "fair.mp3";
            }
            else if (Score < 90)
            {
                filePath = "good.mp3";
            }
            else
            {
                filePath = "excellent.mp3";
            }
            PlaySysAudio(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Extras\ReciteWord", filePath));
        }

        /// <summary>
        /// 帮助弹窗确认
        /// </summary>
        private void HelpDialogConfirmAction()
        {
            // Closes the help dialog and enables the page again. Automatic mode, turned off when
            // the dialog opened, stays off.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 重新开始弹窗确认
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            // Disposes before sending the restart request, so this instance no longer receives
            // score callbacks while the practice is rebuilt.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send<bool>(true, MessageTokens.RestartQsToken);
        }

        /// <summary>
        /// 重新开始弹窗取消
        /// </summary>
        private void RestartDialogCancelAction()
        {
            // Closes the dialog and enables the page again, without any other change.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        #endregion
        #region 绑定用户答题内容区域
        /// <summary>
        /// 绑定用户答题内容
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            // Builds one coloured TextBlock per phonics entry of each word, then builds the
            // phonetic. The colour bands are above 75 blue, 61 to 75 pink, 31 to 60 yellow, and 30
            // or below white. So 75 is pink and 60 is yellow. If parsing throws, the earlier panel
            // contents remain; errors after the Clear leave the panel empty.
            try
            {
                var model = JsonHelper.FromJson<List<WordsItem>>(answerText);
                ReciteWordView.QuestionEnglishTextHub.Children.Clear();
                WrapPanel wp = new WrapPanel();
                TextBlock txtb = new TextBlock();
                for (int i = 0; i < model.Count; i++)
                {
                    for (int j = 0; j < model[i].phonics.Count; j++)
                    {
                        txtb = new TextBlock();
                        // Runs of slashes are removed from the spelling, so each letter chunk
                        // shows without them.
                        txtb.Text = Regex.Replace(model[i].phonics[j].spell, @"/+", "", RegexOptions.IgnoreCase);
                        if (model[i].phonics[j].overall > 75)
                        {
                            //蓝色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3BAEF7"));

                        }
                        else if (model[i].phonics[j].overall > 60 && model[i].phonics[j].overall <= 75)
                        {
                            //粉色 
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FC00FF"));

                        }
                        else if (model[i].phonics[j].overall > 30 && model[i].phonics[j].overall <= 60)
                        {
                            //黄色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1E231"));
                        }
                        else
                        {
                            //白色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F5F5F5"));
                        }
                        txtb.FontSize = FontSizeStrings.SmallWordSize;
                        wp.Children.Add(txtb);
                    }
                }
                ReciteWordView.QuestionEnglishTextHub.Children.Add(wp);
                // Passes the same parsed list on. BindUserAnswerPhonetic inserts stress markers
                // into its phoneme lists in place.
                BindUserAnswerPhonetic(model);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }
        /// <summary>
        /// 绑定用户答题内容音标
        /// </summary>
        /// <param name="wordsList"></param>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            // The phonetic is drawn as "/", then each phoneme coloured by its pronunciation score
            // with the same bands as the letters, then a closing "/". Exceptions are logged, and
            // the panel is left cleared.
            try
            {
                ReciteWordView.QsPhonetic.Children.Clear();
                WrapPanel wp = new WrapPanel();
                TextBlock txtb = new TextBlock();
                txtb.Text = "/";
                txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#929293"));
                txtb.FontSize = FontSizeStrings.SmallSoundMarSize;
                wp.Children.Add(txtb);
                for (int i = 0; i < wordsList.Count; i++)
                {
                    // Words with no scores object get no stress markers, and their phonemes are
                    // drawn as they come.
                    if (wordsList[i].scores != null)
                    {
                        // Each stress entry with a non-zero ref_stress inserts a marker phoneme at
                        // its phoneme_offset, taking that phoneme's pronunciation score so the
                        // marker is coloured like the sound it precedes. A ref_stress of 1 becomes
                        // "'" and any other non-zero value becomes "%". The inserts run from the
                        // highest offset down, so no insert shifts an offset still to come. The list
                        // is changed in place, so calling this twice on the same list inserts the
                        // markers twice.
                        foreach (Stress stress in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes addItem = new Phonemes();
                            addItem.phoneme = stress.ref_stress == 1 ? "'" : "%";
                            // phoneme_offset must index an existing phoneme. An offset at or past
                            // the list's end throws, and the catch below leaves the phonetic panel
                            // cleared.
                            addItem.pronunciation = wordsList[i].phonemes[stress.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(stress.phoneme_offset, addItem);
                        }
                    }
                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        txtb = new TextBlock();
                        // Slashes are removed from each phoneme, since the panel already adds its
                        // own slash before and after.
                        txtb.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, @"/+", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            //蓝色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3BAEF7"));

                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            //粉色 
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FC00FF"));

                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            //黄色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1E231"));
                        }
                        else
                        {
                            //白色
                            txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F5F5F5"));
                        }
                        txtb.FontSize = FontSizeStrings.SmallSoundMarSize;
                        wp.Children.Add(txtb);
                    }
                }
                // Closing slash, in the same grey and size as the opening one.
                txtb = new TextBlock();
                txtb.Text = "/";
                txtb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#929293"));
                txtb.FontSize = FontSizeStrings.SmallSoundMarSize;
                wp.Children.Add(txtb);
                ReciteWordView.QsPhonetic.Children.Add(wp);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// 处理用户得分数值 得到得分图片
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        private Image GetScoreImage(int score)
        {
            // Returns a 58-high image for a single digit 0 to 9. Any other value, such as 10 or
            // -1, gets the image for 0.
            Image img = new Image();
            img.Height = 58;
            switch (score)
            {
                case 0: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._0); break;
                case 1: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._1); break;
                case 2: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._2); break;
                case 3: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._3); break;
                case 4: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._4); break;
                case 5: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._5); break;
                case 6: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._6); break;
                case 7: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._7); break;
                case 8: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._8); break;
                case 9: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._9); break;
                default: img.Source = ConvertHelper.ChangeBitmapToImageSource(Properties.Resources._0); break;


            }
            return img;
        }

        /// <summary>
        /// Builds and sends the scoring request for items[0]. exam_score starts at 0, user_answer
        /// starts empty and item_score is fixed at 100. The reference answer is the first answer's
        /// content passed through ConvertHelper.ToDBC and then ConvertHelper.Zh2En.
        /// </summary>
        private void UpdateAnswer()
        {
            this.RecordPanle = Visibility.Visible;
            this.StopRecordPanle = Visibility.Collapsed;
            Paper_ItemsItem pitem = PaperInfoItem.items[0];
            float examScore = 0;
            string userAnswer = "";

            SubmitRecordModel record = new SubmitRecordModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = pitem.item_id,
                item_score = 100,
                exam_score = examScore,
                user_answer = userAnswer,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(pitem.answers[0].answer_content)),
                item_answer_type = (int)Framework.Engine.IQsAnswerType.Words,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = pitem.item_no,
                score_type = 2
            };

            // The message carries tagUrl, and the constructor registers the score callback under
            // that same token. It also carries the recording's file name and is flagged for
            // real-time handling.
            ExamScoreNavigateMessage sentToMsg = new ExamScoreNavigateMessage(tagUrl, record, _waveFileName, Framework.Engine.EngineQsType.SyncReciteWords);
            sentToMsg.OnRealTime = true;
            Messenger.Default.Send<ExamScoreNavigateMessage>(sentToMsg, MessageTokens.NavigateToExamViewToken);
        }

        #endregion

        #endregion
        #region public Method
        /// <summary>
        /// Removes both message registrations, with and without their tokens, then calls the base
        /// Dispose. Because this method is declared with new, a call made through a base-typed
        /// reference runs only the base Dispose and skips these unregister calls.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, this.tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageTokens.ReleasePageToken);
            base.Dispose();
        }

        /// <summary>
        /// Does nothing for this item type; the practice runs from the commands and callbacks
        /// instead.
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }
        #endregion
        /// <summary>
        /// 键盘输入命令
        /// </summary>
        /// <param name="message"></param>
        private void OnInputEventReceived(string message)
        {
            // A press within 500 ms of the last accepted one is ignored and does not move the
            // timestamp. With presses at 0, 300 and 600 ms, the 300 ms press is dropped and the
            // 600 ms one runs. The timestamp starts at construction time, so presses in the first
            // 500 ms are dropped as well.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {

            }
            else
            {
                m_lastPressKeyTime = DateTime.Now;
                // Dispatcher.Invoke runs the command on the UI thread and blocks the caller until
                // it finishes.
                this.ReciteWordView.Dispatcher.Invoke(new Action(() => { ExcuteKeyboardInputCommend(message); }));
            }
        }
        /// <summary>
        /// 执行键盘输入命令
        /// </summary>
        /// <param name="message"></param>
        private void ExcuteKeyboardInputCommend(string message)
        {
            // The message strings "115", "116" and "117" run record, next and previous in that
            // order. Any other string is ignored.
            switch (message)
            {
                case "115":
                    RecordingCommand.Execute(string.Empty);
                    break;
                case "116":
                    NextOneCommand.Execute(string.Empty);
                    break;
                case "117":
                    LastOneCommand.Execute(string.Empty);
                    break;
            }
        }
        /// <summary>
        /// 匹配题目接收到访问的数据是否是指定的
        /// </summary>
        /// <param name="msg">回调获取到的数据</param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // The score is bound synchronously on the application dispatcher. Because Invoke
            // blocks, the history refresh below starts only after that binding is complete.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.BindUserScoreBox(false, msg);
            }));
            RefreshHistory();
        }

        private void RefreshHistory()
        {
            // Fetches this item's stored results on a worker thread and replaces HistoryItem only
            // when retCode is 0. A failed or non-zero response keeps the old history. The
            // continuation runs however the task ends, even if the request throws, and it always
            // rebinds.
            Task.Factory.StartNew(() =>
            {
                HistoryItemModel request = new HistoryItemModel()
                {
                    exam_attend_id = GlobalUser.AttendPaperItemId,
                    item_id = this.PaperInfoItem.items[0].item_id,
                    token = GlobalUser.USER.Token
                };

                RespCode resp = WebApiProxy.GetHtmlRespInfo<HistoryItemModel>(request, ApiType.PaperSynchronize_getItemResult, null, "提交作答记录");
                
                try
                {
                    if (resp?.retCode == 0)
                    {
                        this.HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(resp.retData.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log4NetHelper.Error("[跟读朗读单词]刷新历史记录失败", ex);
                }
            }).ContinueWith(task =>
            {
                // Binds the last stored result on the UI thread. This redraws the word panels from
                // history and replaces what the callback has just drawn.
                ReciteWordView.Dispatcher.Invoke(new Action(() =>
                {
                    this.BindUserScoreBox(false);
                }));
            });
        }
    }
}
