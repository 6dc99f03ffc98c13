/*
 * Runs one phonetic-learning homework item: it shows the item's text and transcription, plays the
 * item's audio, records the learner, sends the recording for scoring and colours each letter and
 * phoneme by the returned score. The five-argument constructor chains the shorter ones, registers
 * Messenger handlers under a per-instance token and builds the display from the first entry of
 * PaperInfoItem.items, then draws any earlier result held in HistoryItem. Starting a recording
 * sends an ExamScoreNavigateMessage carrying that token; OnScoreCallback takes the reply, redraws
 * the score box and may move on to the next item by itself. The recorder and players shared
 * through GlobalUser are stopped before new playback or recording starts. Dispose drops every
 * registration and the view reference, which the delayed auto-advance checks before acting.
 */
using MELRERO.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.HomWork.PhoneticLearn;
using Plugin.Exam.Qs.Properties;
using Plugin.Exam.Qs.ViewModel;
using Framework.Engine;
using Framework.Logging;
using VoiceRecorder.Audio;
using NAudio.Wave;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;

namespace Plugin.Exam.Qs.HomWork.PhoneticLearn
{
    public class TaskPhoneticLearnVM : QsBaseViewModel
    {
        /// <summary>
        /// Source audio of the first item, copied from source_content in BindQsItemInfo; when it is
        /// empty, PlayAudio, PlayFirstAudio and Recording only stop what is already running and
        /// start nothing new.
        /// </summary>
        private string m_QuestionEnglishAudio = "";
        /// <summary>
        /// Item being practised; only items[0] is ever read, so every path here assumes the list
        /// holds at least one entry.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Earlier result for this item, or null when it has not been answered before. It decides
        /// whether the next button starts visible and whether finishing the last item starts
        /// FinishedTask, and BindUserScoreBox updates or looks it up once a new score arrives.
        /// </summary>
        private Exam_Attend_Result_Item HistoryItem;
        /// <summary>
        /// View whose panels this model rebuilds directly; Dispose sets it to null, and the delayed
        /// auto-advance tests for that before touching the dispatcher.
        /// </summary>
        private TaskPhoneticLearnView SoundMarkView; //全局的WordView   
        public const string ViewName = "TaskPhoneticLearnVM";
        /// <summary>
        /// Navigation data from the full constructor; its IsHead decides font sizes, whether the
        /// previous button shows and whether pronunciation notes replace the phonetic line. Only
        /// the five-argument constructor sets it, so LoadData and the key handlers rely on that
        /// constructor.
        /// </summary>
        private ExamQuestionNavigate m_examQuestionNavigate;
        /// <summary>
        /// Set when the keyword's sp field is empty; only then does a fresh score redraw the
        /// per-letter colours, while a stored history result always redraws them.
        /// </summary>
        private bool _IsSpell = false;

        private string _QuestionEnglish;

        public string QuestionEnglish
        {
            get { return _QuestionEnglish; }
            set
            {
                _QuestionEnglish = value;
                RaisePropertyChanged(() => QuestionEnglish);
            }
        }

        private string _EnglishSoundmark;

        public string EnglishSoundmark
        {
            get { return _EnglishSoundmark; }
            set
            {
                _EnglishSoundmark = value;
                RaisePropertyChanged(() => EnglishSoundmark);
            }
        }

        private string _LastScore;

        public string LastScore
        {
            get { return _LastScore; }
            set
            {
                _LastScore = value;
                RaisePropertyChanged(() => LastScore);
            }
        }

        /// <summary>
        /// Elapsed recording time shown on screen, counted in 100 ms timer ticks and kept equal to
        /// PlayTime.
        /// </summary>
        private int _TxtPlayingTime;

        public int TxtPlayingTime
        {
            get { return _TxtPlayingTime; }
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged(() => TxtPlayingTime);
            }
        }

        /// <summary>
        /// Recording limit in the same 100 ms ticks: an item_answer_second of 3 gives 30.
        /// </summary>
        private int _TxtTotalTime;

        public int TxtTotalTime
        {
            get { return _TxtTotalTime; }
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged(() => TxtTotalTime);
            }
        }

        private string _SyncTitleIndexStyle;

        public string SyncTitleIndexStyle
        {
            get { return _SyncTitleIndexStyle; }
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged(() => SyncTitleIndexStyle);
            }
        }

        /// <summary>
        /// Hidden by default; BindQsItemInfo shows it, with item_remark as content, only for the
        /// head item.
        /// </summary>
        private Visibility _PronunciationEssentialsVisible = Visibility.Hidden;

        public Visibility PronunciationEssentialsVisible
        {
            get { return _PronunciationEssentialsVisible; }
            set
            {
                _PronunciationEssentialsVisible = value;
                RaisePropertyChanged(() => PronunciationEssentialsVisible);
            }
        }

        private string _PronunciationEssentialsContent;

        public string PronunciationEssentialsContent
        {
            get { return _PronunciationEssentialsContent; }
            set
            {
                _PronunciationEssentialsContent = value;
                RaisePropertyChanged(() => PronunciationEssentialsContent);
            }
        }

        private string _BestScore;

        public string BestScore
        {
            get { return _BestScore; }
            set
            {
                _BestScore = value;
                RaisePropertyChanged(() => BestScore);
            }
        }

        private string _BestAudioUrl;

        public string BestAudioUrl
        {
            get { return _BestAudioUrl; }
            set
            {
                _BestAudioUrl = value;
                RaisePropertyChanged(() => BestAudioUrl);
            }
        }

        /// <summary>
        /// Driven by the two animations in BindUserScoreBox: it rises from 0.01 to 1, then falls
        /// back to 0 before auto-advance is considered.
        /// </summary>
        private double _FlickerOpacity;

        public double FlickerOpacity
        {
            get { return _FlickerOpacity; }
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged(() => FlickerOpacity);
            }
        }

        private bool _IsPageEnabled = true;

        /// <summary>
        /// 页面是否可用
        /// </summary>
        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged(() => IsPageEnabled);
            }
        }

        /// <summary>
        /// Hidden from the constructor until a stored or fresh score exists, then shown together
        /// with the play-last icon.
        /// </summary>
        private Visibility _HistoryVisible;

        public Visibility HistoryVisible
        {
            get { return _HistoryVisible; }
            set
            {
                _HistoryVisible = value;
                RaisePropertyChanged(() => HistoryVisible);
            }
        }

        private Visibility _LastButtonVisible;

        public Visibility LastButtonVisible
        {
            get { return _LastButtonVisible; }
            set
            {
                _LastButtonVisible = value;
                RaisePropertyChanged(() => LastButtonVisible);
            }
        }

        /// <summary>
        /// Collapsed by LoadData for an unanswered item and shown once a recording stops; key 3
        /// only acts while it is visible.
        /// </summary>
        private Visibility _NextButtonVisible;

        public Visibility NextButtonVisible
        {
            get { return _NextButtonVisible; }
            set
            {
                _NextButtonVisible = value;
                RaisePropertyChanged(() => NextButtonVisible);
            }
        }

        private string _LastAudioUrl;

        public string LastAudioUrl
        {
            get { return _LastAudioUrl; }
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged(() => LastAudioUrl);
            }
        }

        private string _ChineseText;

        public string ChineseText
        {
            get { return _ChineseText; }
            set
            {
                _ChineseText = value;
                RaisePropertyChanged(() => ChineseText);
            }
        }

        private Visibility _PhoneticVisible = Visibility.Visible;

        public Visibility PhoneticVisible
        {
            get { return _PhoneticVisible; }
            set
            {
                // Unlike the other properties, this one skips the change notification when the
                // value has not changed.
                if (_PhoneticVisible == value)
                    return;
                _PhoneticVisible = value;
                RaisePropertyChanged(() => PhoneticVisible);
            }
        }

        /// <summary>
        /// 帮助弹出框
        /// </summary>
        private SimpleDialogVM HelpDialog = new SimpleDialogVM();

        /// <summary>
        /// 重新开始弹出框
        /// </summary>
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// 最后一次按键的时间
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        #region 设置RelayCommand

        /// <summary>
        /// 执行键盘输入操作
        /// </summary>
        private RelayCommand<string> _OperationInputCommand;

        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                // Created on first read and cached, like every command below, so bindings and key
                // handling share one instance.
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(key =>
                {
                    OnInputEventReceived(key);
                }));
            }
        }

        /// <summary>
        /// 重新播放音频
        /// </summary>
        private RelayCommand<string> _PlayAudioCommand;

        public RelayCommand<string> PlayAudioCommand
        {
            get
            {
                return _PlayAudioCommand ?? (_PlayAudioCommand = new RelayCommand<string>(s =>
                {
                    // The best-audio icons switch to their playing state before playback;
                    // OnPlaybackStopped1 swaps them back.
                    PlayBestBugle = Visibility.Collapsed;
                    PlayingBestBugle = Visibility.Visible;
                    PlayAudio();
                }));
            }
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        private RelayCommand<string> _RecordingCommand;

        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s =>
                {
                    Recording();
                }));
            }
        }

        /// <summary>
        /// 点击上一个按钮
        /// </summary>
        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s =>
                {
                    // The first item has no predecessor, so the command is ignored there;
                    // otherwise this instance drops its registrations and view before sending
                    // PlayLastSound with zeroed navigation values.
                    if (m_examQuestionNavigate.IsHead)
                        return;

                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false),
                        MessageToken.PlayLastSound);
                }));
            }
        }

        /// <summary>
        /// 点击下一个按钮
        /// </summary>
        private RelayCommand<string> _NextOneCommand;

        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(s =>
                {
                    // Pressing next on the last item marks GlobalUser.DoneScore as ScoreType.ERROR
                    // before leaving. Clearing AutoGoOn makes a delayed auto-advance that is
                    // already waiting give up, so the move does not happen twice.
                    if (IsLatestItem)
                    {
                        GlobalUser.DoneScore = ScoreType.ERROR;
                    }
                    AutoGoOn = false;
                    PlayNextOne();
                }));
            }
        }

        /// <summary>
        /// 播放上次音频
        /// </summary>
        private RelayCommand<string> _PlayLastAudioCommand;

        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                {
                    //播放音频，控制控件是否可用
                    if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
                    {
                        // An active recording is abandoned: the shared recorder is dropped, the
                        // timer and counters go back to zero and the record panel is restored.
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
                    // Works as a toggle on the shared network player: when it is idle the last
                    // recording starts and the icons switch to playing, otherwise the press only
                    // stops what it is playing.
                    if (PlayNetAudio.Instance.Stoped)
                    {
                        PlayLastBugle = Visibility.Collapsed;
                        PlayingLastBugle = Visibility.Visible;
                        PlayBestOrLastAudio(LastAudioUrl, "last");
                    }
                    else
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                }));
            }
        }

        /// <summary>
        /// 播放最佳音频
        /// </summary>
        private RelayCommand<string> _PlayBestAudioCommand;

        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                return _PlayBestAudioCommand ?? (_PlayBestAudioCommand = new RelayCommand<string>(s =>
                {
                    // Unlike playing the last recording, this also clears AutoGoOn, so listening
                    // to the best attempt cancels a pending automatic move to the next item.
                    AutoGoOn = false;
                    //播放音频，控制控件是否可用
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
                    // Same toggle as PlayLastAudioCommand, using BestAudioUrl and the best-audio
                    // icons.
                    if (PlayNetAudio.Instance.Stoped)
                    {
                        PlayBestBugle = Visibility.Collapsed;
                        PlayingBestBugle = Visibility.Visible;
                        PlayBestOrLastAudio(BestAudioUrl, "best");
                    }
                    else
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                }));
            }
        }

        #endregion 设置RelayCommand

        #region 初始化

        /// <summary>
        /// Per-instance token built from a new GUID. UpdateAnswer sends it with each recording and
        /// the constructor registers OnScoreCallback under it, so a score reply reaches only the
        /// instance that asked for it even while other instances are alive.
        /// </summary>
        private string tagUrl = string.Format("PhoneticLearn_TaskAudio_{0}", Guid.NewGuid());

        /// <summary>
        /// 构造方法
        /// </summary>
        public TaskPhoneticLearnVM()
        {
            //注册事件信号接收
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            // Registrations for this recipient are removed before the handlers are added, so each
            // token ends up with exactly one handler for this instance.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageToken.ReleasePage);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageToken.PlayHomeworkFirstAudio);

            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, OnScoreCallback);
            // A ReleasePage message means another item is taking over audio; this instance
            // tears itself down.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, MessageToken.ReleasePage, message => Dispose());
            // Registered under a shared token rather than tagUrl; OnSyncFirstPlayAudio unregisters
            // it on its first call, so only the first PlayHomeworkFirstAudio message plays
            // anything here.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, MessageToken.PlayHomeworkFirstAudio,
                OnSyncFirstPlayAudio);
            //默认不显示试听音频播放记录
            HistoryVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="qsIndex">题型索引值</param>
        /// <param name="qsCount">题型总数</param>
        public TaskPhoneticLearnVM(int qsIndex, int qsCount) : this()
        {
            // QsIndex later decides how PlayFirstAudio treats audio that is already playing.
            QsIndex = qsIndex;
            QsCount = qsCount;

            //计时器
            _dTimer = new DispatcherTimer();
            // A 100 ms tick is the time unit for PlayTime and TotalTime. Only this constructor
            // creates the timer, and every use of _dTimer in this class tolerates null.
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="syncQsItem"></param>
        /// <param name="historyItem">Exam_Attend_Result_Item</param>
        /// <param name="wordView"></param>
        /// <param name="qsCount"></param>
        public TaskPhoneticLearnVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item historyItem, TaskPhoneticLearnView wordView, ExamQuestionNavigate examQuestionNavigate, int qsCount) : this(examQuestionNavigate.QsIndex, qsCount)
        {
            // The chained constructors have already run, so QsIndex and the timer exist before
            // BindQsItemInfo draws the item.
            m_examQuestionNavigate = examQuestionNavigate;
            PaperInfoItem = syncQsItem;
            HistoryItem = historyItem;

            // The counter shows InfoIndex as one-based: InfoIndex 2 with 10 items reads 3/10.
            SyncTitleIndexStyle = string.Format("{0}/{1}", examQuestionNavigate.InfoIndex + 1, qsCount);

            SoundMarkView = wordView;
            SoundMarkView.ScorePanel.Visibility = Visibility.Hidden;
            BindQsItemInfo();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            // The head item hides the previous button, the last item labels the forward button
            // Complete instead of NextSentence, and an item without history keeps it collapsed
            // until a recording stops.
            LastButtonVisible = m_examQuestionNavigate.IsHead ? Visibility.Hidden : Visibility.Visible;
            NextOrCompleteText = IsLatestItem ? StringResources.Complete : StringResources.NextSentence;
            NextButtonVisible = HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion 初始化

        #region 逻辑处理

        /// <summary>
        /// 接收硬件按键消息
        /// </summary>
        /// <param name="message"></param>
        private void OnInputEventReceived(string message)
        {
            // Presses less than 500 ms after the last accepted one are dropped; the time only
            // moves on acceptance, so presses at 0, 300 and 600 ms run the first and the third.
            // Presses within 500 ms of construction are dropped too.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now) //防止重负执行
                return;
            m_lastPressKeyTime = DateTime.Now;

            // Invoke runs the command on the view's dispatcher thread and waits for it; this needs
            // SoundMarkView, which Dispose clears.
            SoundMarkView.Dispatcher.Invoke(() => { ExcuteKeyboardInputCommend(message); });
        }

        /// <summary>
        /// 执行键盘输入命令
        /// </summary>
        /// <param name="message">输入的消息</param>
        private void ExcuteKeyboardInputCommend(string message)
        {
            // Keys 1 and 2 always reach the play and record commands; keys 3 and 4 act only while
            // the matching button is visible, so the keypad cannot move further than the screen
            // allows.
            switch (message)
            {
                case KeyBoardCommand.Num_1:
                    PlayAudioCommand.Execute(string.Empty);
                    break;

                case KeyBoardCommand.Num_2:
                    RecordingCommand.Execute(string.Empty);
                    break;

                case KeyBoardCommand.Num_3:
                    if (NextButtonVisible == Visibility.Visible)
                    {
                        NextOneCommand.Execute(string.Empty);
                    }

                    break;

                case KeyBoardCommand.Num_4:
                    if (LastButtonVisible == Visibility.Visible)
                    {
                        LastOneCommand.Execute(string.Empty);
                    }

                    break;
            }
        }

        /// <summary>
        /// 结束引导页接收事件方法
        /// </summary>
        private void OnSyncFirstPlayAudio(FirstPlayAudioMessage message)
        {
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageToken.PlayHomeworkFirstAudio);
            PlayFirstAudio(message.AudioStr);
        }

        /// <summary>
        /// 播放第一段音频
        /// </summary>
        /// <param name="AudioStr">音频</param>
        private void PlayFirstAudio(string AudioStr)
        {
            //开始录音播放中则关闭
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
            //播放第一段英文音频
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                // When the shared player is busy, QsIndex 0 only stops it and returns, so nothing
                // new starts; for any other index the player is stopped and the item's audio then
                // starts from the beginning.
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

            if (m_QuestionEnglishAudio != null && m_QuestionEnglishAudio != "")
            {
                PlayAudio1(m_QuestionEnglishAudio, true);
                PlayingIconEnable = true;
            }
        }

        /// <summary>
        /// 开始录音录音
        /// </summary>
        private void Recording()
        {
            //录音停止
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                // A press while recording stops the shared recorder early and sets the counters to
                // TotalTime, so the shown elapsed time equals the limit.
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;
                PlayTime = TxtPlayingTime = TotalTime;
            }
            else if (m_QuestionEnglishAudio != null && m_QuestionEnglishAudio != "")
            {
                // Starting restores TotalTime from TxtTotalTime and zeroes the counters.
                // UpdateAnswer sends the scoring request carrying tagUrl first and resets the
                // record panels, which the next two lines then switch to the stop state, so this
                // order matters.
                TotalTime = TxtTotalTime;
                PlayTime = TxtPlayingTime = 0;
                UpdateAnswer();
                RecordPanle = Visibility.Collapsed;
                StopRecordPanle = Visibility.Visible;
                PlayRecorder1();
                RecordingEnable = true;
            }
        }

        protected override void OnRecorderStopped1(object sender, EventArgs e)
        {
            base.OnRecorderStopped1(sender, e);
            // After the base handling, a finished recording reveals the next button even for an
            // item with no history.
            NextButtonVisible = Visibility.Visible;
        }

        /// <summary>
        /// 播放下一个
        /// </summary>
        private void PlayNextOne()
        {
            // Disposes before sending, so this instance no longer receives score or audio messages
            // once the next item takes over; unlike LastOneCommand, the outgoing message has
            // AutoNext set.
            Dispose();
            ExamQuestionNavigate msg = new ExamQuestionNavigate(0, 0, 0, false);
            msg.AutoNext = true;
            Messenger.Default.Send(msg, MessageToken.PlayNextSound);
        }

        /// <summary>
        /// 加载题型
        /// </summary>
        private void BindQsItemInfo()
        {
            PlayTime = TxtPlayingTime = 0;
            // Limits are in 100 ms ticks: item_answer_second 4 gives TotalTime 40, that is 40
            // timer ticks.
            TotalTime = TxtTotalTime = PaperInfoItem.items[0].item_answer_second * 10;

            _Recording = RecordState.UnRecord;

            QuestionEnglish = PaperInfoItem.items[0].item_content;
            if (PaperInfoItem.items[0].source_content != null)
            {
                m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;
            }
            else
            {
                m_QuestionEnglishAudio = "";
            }

            // The question text is rebuilt as one plain TextBlock, in the big font for the head
            // item and the small one otherwise; BindUserAnswerContent later replaces it with
            // coloured letter groups.
            SoundMarkView.QuestionEnglishTextHub.Children.Clear();
            TextBlock englishOriText = new TextBlock();
            englishOriText.Text = QuestionEnglish;
            //设置文字大小
            englishOriText.TextWrapping = TextWrapping.Wrap;
            if (m_examQuestionNavigate.IsHead)
            {
                englishOriText.FontSize = FontSizeStrings.BigWordSize;
            }
            else
            {
                englishOriText.FontSize = FontSizeStrings.SmallSoundMarSize;
            }
            englishOriText.Margin = new Thickness(0, 0, 6, 0);
            englishOriText.Foreground =
                new SolidColorBrush((Color) ColorConverter.ConvertFromString("#266fcd"));
            SoundMarkView.QuestionEnglishTextHub.Children.Add(englishOriText);
            //设置音标
            try
            {
                // item_keyword is JSON for KeyWordEx: desc feeds ChineseText and yb, wrapped in
                // brackets, feeds EnglishSoundmark. A parse failure is only logged and leaves both
                // properties as they were.
                KeyWordEx keyWord = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                ChineseText = keyWord.desc;
                EnglishSoundmark = "[" + keyWord.yb + "]";
                if (string.IsNullOrEmpty(keyWord.sp))
                {
                    _IsSpell = true;
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("Parse KeyWord error" + PaperInfoItem.items[0].item_keyword, ex);
            }


            // The phonetic line starts as one fixed-colour TextBlock of EnglishSoundmark;
            // BindUserAnswerPhonetic replaces it with per-phoneme blocks once a score exists.
            SoundMarkView.QsPhonetic.Children.Clear();
            TextBlock phoneticText = new TextBlock
            {
                Text = EnglishSoundmark,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallSoundMarSize,
                Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#82CDEE"))
            };
            SoundMarkView.QsPhonetic.Children.Add(phoneticText);
            // For the head item the phonetic line is hidden and item_remark is shown as
            // pronunciation notes in its place.
            if (m_examQuestionNavigate.IsHead)
            {
                PhoneticVisible = Visibility.Hidden;
                PronunciationEssentialsVisible = Visibility.Visible;
                PronunciationEssentialsContent = PaperInfoItem.items[0].item_remark;
            }

            // Called without a score, so only stored history, if any, is drawn.
            BindUserScoreBox();
        }

        /// <summary>
        /// 绑定用户评分框内容
        /// 刚做练习的读取curScoreDetail
        /// 重做练习的读取HistoryItem
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            try
            {
                if (curScoreDetail != null)
                {
                    // The feedback sound is chosen from the overall score before anything is
                    // drawn.
                    PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);

                    if (_IsSpell)
                    {
                        BindUserAnswerContent(curScoreDetail.ScoreResult.result.words.ToJson());
                    }

                    //播放动画
                    DoubleAnimation dAnimation = new DoubleAnimation(0.01, 1, 800, (v) => { FlickerOpacity = v; });
                    dAnimation.BeginAnimation();
                    dAnimation.Completed = () =>
                    {
                        DoubleAnimation nAnimation = new DoubleAnimation(1, 0, 200, (v) => { FlickerOpacity = v; });
                        nAnimation.BeginAnimation();
                        nAnimation.Completed = () => { AutoGoonNextone(); }; //自动进度往下一个走
                    };

                    //显示分数和数据
                    LastScore = curScoreDetail.ScoreResult.result.OverallActual.ToString();
                    LastAudioUrl = curScoreDetail.ScoreResult.audioUrl;
                    PlayLastBugle = Visibility.Visible;
                    HistoryVisible = Visibility.Visible;

                    // An item redone from history has its HistoryItem updated in place with the
                    // newest score, audio and full result JSON.
                    if (HistoryItem != null)
                    {
                        //当前的历史数据赋值
                        HistoryItem.exam_score = curScoreDetail.ScoreResult.result.overall;
                        HistoryItem.user_answer = curScoreDetail.ScoreResult.audioUrl;
                        HistoryItem.score_result = JsonHelper.ToJson(curScoreDetail.ScoreResult);
                    }
                    else
                    {
                        //查找历史数据中是否存在已有评分，若有则在对应位置赋值
                        var questionID = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d =>
                            d.info.Exists(i => i.info_id == PaperInfoItem.info_id))?.qs_id;
                        SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(curScoreDetail,
                            PaperInfoItem.items[0].item_id, questionID, 1);
                        if (HistoryItem == null)
                        {
                            HistoryItem = GlobalUser.SelectExamAttendResult.FirstOrDefault(e =>
                                e.qs_id == questionID && e.item_id == PaperInfoItem.items[0].item_id);
                        }
                    }
                }
                else
                {
                    if (HistoryItem != null)
                    {
                        // Stored history always redraws the letters from score_result, whatever
                        // _IsSpell is; a missing exam_score shows as 0.
                        LastScore = HistoryItem.exam_score.GetValueOrDefault().ToString();
                        LastAudioUrl = HistoryItem.user_answer;
                        PlayLastBugle = Visibility.Visible;
                        HistoryVisible = Visibility.Visible;

                        BindUserAnswerContent(JsonHelper.FromJson<ScoreRoot>(HistoryItem.score_result).result.words.ToJson());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in either branch, such as malformed score_result JSON, is logged and
                // not rethrown.
                Log4NetHelper.Error("BindQsItemInfo error!", ex);
            }
        }

        /// <summary>
        /// 自动进入下一个题型
        /// </summary>
        private void AutoGoonNextone()
        {
            // The last item never auto-advances. Otherwise it advances only while AutoGoOn is
            // still set after the wait; pressing next or playing the best audio clears it.
            if (IsLatestItem)
            {
                AutoGoOn = false;
            }

            if (!AutoGoOn)
            {
                return;
            }

            // The wait runs in a task so the UI keeps working; after SucceedSleepMillisecond it
            // rechecks AutoGoOn and SoundMarkView, since the user may have pressed next or the
            // instance may have been disposed meanwhile, and only then moves on through the view's
            // dispatcher.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);
                if (!AutoGoOn || SoundMarkView == null) return;
                SoundMarkView.Dispatcher.Invoke(() => { PlayNextOne(); });
            });
        }

        /// <summary>
        /// 显示当前录音播放结果
        /// </summary>
        /// <param name="result"></param>
        public override void ShowPlayingResult(string result)
        {
            // The scoring text names the per-word array "phonic", but WordsItem is read through
            // its phonemes list elsewhere, so that key (and only that key) is renamed before parsing.
            ScoreRoot roots = JsonHelper.FromJson<ScoreRoot>(result.Replace("\"phonic\"", "\"phonemes\""));
            // Redraws letters and phonemes from the given result whatever _IsSpell is.
            BindUserAnswerContent(roots.result.words.ToJson());
        }

        //计时器
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }

            // Advances one tick per 100 ms. Once PlayTime reaches TotalTime, CleanUp ends the
            // recording. If the answering flag has been cleared, the timer is stopped and dropped
            // instead, so every later use of _dTimer here is null-safe.
            if (PlayTime < TotalTime)
            {
                // With TotalTime 50 the count reaches 50 after 50 ticks, about five seconds, and
                // the next tick calls CleanUp.
                PlayTime++;
                TxtPlayingTime = PlayTime;
            }
            else
            {
                CleanUp();
            }
        }

        /// <summary>
        /// 重新播放音频
        /// </summary>
        private void PlayAudio()
        {
            //播放音频，控制控件是否可用
            if (GlobalUser.Recorder != null && GlobalUser.Recorder.RecordingState == RecordingState.Recording)
            {
                PlayingIconEnable = false;

                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;

                TxtPlayingTime = PlayTime = 0;
                _dTimer?.Stop();

                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
            // If the shared player is busy, the press only stops it, so play acts as a toggle;
            // otherwise the item's audio starts and the playing icon is enabled.
            if (GlobalUser.WavePlayer != null && GlobalUser.WavePlayer.PlaybackState == PlaybackState.Playing)
            {
                PlayingIconEnable = false;
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
            }
            else if (m_QuestionEnglishAudio != null && m_QuestionEnglishAudio != "")
            {
                PlayAudio1(m_QuestionEnglishAudio, true);
                PlayingIconEnable = true;
            }
        }

        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            // Restores the best-audio icons that PlayAudioCommand and PlayBestAudioCommand
            // switched to playing.
            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }

        /// <summary>
        /// 播放评分音频
        /// </summary>
        /// <param name="Score">评分</param>
        private void PlayScoreAudio(float Score)
        {
            string wavePath = string.Empty;

            // Below 60, 60 to under 80, 80 to under 90, and 90 or more each pick one file: a score
            // of 85 plays the third. The path is resolved under the application base directory.
            if (Score < 60)
            {
                wavePath = "ENG4_1.mp3";
            }
            else if (Score < 80)
            {
                wavePath = "ENG4_2.mp3";
            }
            else if (Score < 90)
            {
                wavePath = "ENG4_3.mp3";
            }
            else
            {
                wavePath = "ENG4_4.mp3";
            }

            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res/Sounds/Score", wavePath));
        }

        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }

        /// <summary>
        /// 获取返回分数
        /// </summary>
        /// <param name="msg"></param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // HistoryItem is tested before BindUserScoreBox can fill it, so only the first scored
            // attempt on the last item starts FinishedTask, which runs in its own task outside the
            // dispatcher.
            if (IsLatestItem && HistoryItem == null)
            {
                Task.Factory.StartNew(() => { FinishedTask(); });
            }

            // The rest goes through the application dispatcher, because BindUserScoreBox creates
            // and edits WPF elements; the timer is stopped and the counters zeroed before the
            // score box is redrawn.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_dTimer != null && _dTimer.IsEnabled)
                    _dTimer.Stop();

                TxtPlayingTime = PlayTime = 0;
                PlayingIconEnable = false;
                BindUserScoreBox(msg);
            });
        }

        /// <summary>
        /// 绑定用户音标内容
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                // answerText is the words array written back to JSON; a null parse returns early
                // and leaves the question text as it was.
                List<WordsItem> wordsList = JsonHelper.FromJson<List<WordsItem>>(answerText);
                if (wordsList == null)
                    return;
                SoundMarkView.QuestionEnglishTextHub.Children.Clear();

                WrapPanel panel = new WrapPanel();
                TextBlock workTextBlock = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {
                    for (int j = 0; j < wordsList[i].phonics.Count; j++)
                    {
                        workTextBlock = new TextBlock();
                        // Each scored group shows only its ASCII letters; every other character is
                        // removed, so "a-b" would display as "ab".
                        workTextBlock.Text = Regex.Replace(wordsList[i].phonics[j].spell, @"[^a-z]", "", RegexOptions.IgnoreCase);
                        // Four colour bands by overall: above 75, above 60 up to 75, above 30 up
                        // to 60, and 30 or less. Exactly 75 falls in the second band and exactly
                        // 60 in the third.
                        if (wordsList[i].phonics[j].overall > 75)
                        {
                            workTextBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#00d819"));
                        }
                        else if (wordsList[i].phonics[j].overall > 60 && wordsList[i].phonics[j].overall <= 75)
                        {
                            workTextBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff8400"));
                        }
                        else if (wordsList[i].phonics[j].overall > 30 && wordsList[i].phonics[j].overall <= 60)
                        {
                            workTextBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff5300"));
                        }
                        else
                        {
                            workTextBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff0000"));
                        }

                        //设置文字大小
                        if (m_examQuestionNavigate.IsHead)
                        {
                            workTextBlock.FontSize = FontSizeStrings.BigWordSize;
                        }
                        else
                        {
                            workTextBlock.FontSize = FontSizeStrings.SmallSoundMarSize;
                        }
                        // The letters of every word go into one WrapPanel, one TextBlock per
                        // group, with nothing added between words.
                        panel.Children.Add(workTextBlock);
                    }
                }
                SoundMarkView.QuestionEnglishTextHub.Children.Add(panel);
                // The same list is passed on, and BindUserAnswerPhonetic inserts stress marks into
                // it, so the caller's list is changed once this returns.
                BindUserAnswerPhonetic(wordsList);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// 绑定音标
        /// </summary>
        /// <param name="wordsList">词的集合</param>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                // The phonetic line is rebuilt as "[", the coloured phonemes and "]" inside one
                // WrapPanel, all in the big font.
                SoundMarkView.QsPhonetic.Children.Clear();
                WrapPanel panel = new WrapPanel();
                TextBlock bracketTextBlock = new TextBlock();
                bracketTextBlock.Text = "[";
                bracketTextBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#82CDEE"));
                bracketTextBlock.FontSize = FontSizeStrings.BigWordSize;
                panel.Children.Add(bracketTextBlock);
                for (int i = 0; i < wordsList.Count; i++)
                {
                    //add Stress mark
                    if (wordsList[i].scores != null)
                    {
                        // Each stress entry with a nonzero ref_stress becomes a pseudo-phoneme "^"
                        // (ref_stress 1) or "_" (any other nonzero value), inserted before the
                        // phoneme at phoneme_offset and borrowing that phoneme's pronunciation
                        // score so it is coloured the same. The list is mutated in place, from
                        // the highest offset down, so no insert shifts an offset still to come.
                        foreach (
                            Stress s in
                            wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            // With phonemes a, b, c, d and stress entries at offsets 1 (ref 1) and
                            // 3 (ref 2), "_" goes in at 3 first giving a, b, c, _, d, then "^" at
                            // 1 giving a, ^, b, c, _, d.
                            Phonemes p = new Phonemes();
                            p.phoneme = s.ref_stress == 1 ? "^" : "_";
                            // The mark takes the pronunciation score of the phoneme it precedes.
                            // An offset at or past the phoneme count throws, and the catch below
                            // logs it with QsPhonetic already cleared.
                            p.pronunciation = wordsList[i].phonemes[s.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(s.phoneme_offset, p);
                        }
                    }

                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        TextBlock workTextBlock = new TextBlock();
                        // Every bracketed part of a label is removed, shortest match each time:
                        // "ab[x]c[y]" shows as "abc". The stress marks hold no brackets and pass
                        // through unchanged.
                        workTextBlock.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, @"\[(.*?)\]", "", RegexOptions.IgnoreCase);
                        // Same four colour bands as the letters, applied to the pronunciation
                        // score.
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            workTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00d819"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 &&
                                 wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            workTextBlock.Foreground =
                                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff8400"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 &&
                                 wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            workTextBlock.Foreground =
                                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff5300"));
                        }
                        else
                        {
                            workTextBlock.Foreground =
                                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0000"));
                        }

                        //设置文字大小
                        workTextBlock.FontSize = FontSizeStrings.BigWordSize;
                        panel.Children.Add(workTextBlock);
                    }
                }
                bracketTextBlock = new TextBlock();
                bracketTextBlock.Text = "]";
                bracketTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#82CDEE"));
                bracketTextBlock.FontSize = FontSizeStrings.BigWordSize;
                panel.Children.Add(bracketTextBlock);
                SoundMarkView.QsPhonetic.Children.Add(panel);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// 获取评分图片
        /// </summary>
        /// <param name="score">分数</param>
        /// <returns>图片对象</returns>
        private Image GetScoreImage(int score)
        {
            // Maps a single digit 0 to 9 to its bitmap resource at height 58; any other value,
            // including negatives or 10, falls back to the 0 image.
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

        private void UpdateAnswer()
        {
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;
            // Only the first item and its first answer are used.
            var item = PaperInfoItem.items[0];
            if (item.answers[0].answer_content != null)
            {
                // If the reference answer ends with "·", every "·" in it becomes a space, not only
                // the last one: "a·b·" becomes "a b ". The edit is written back into the item, so
                // later calls see the changed text.
                if (item.answers[0].answer_content.EndsWith("·"))
                {
                    item.answers[0].answer_content = item.answers[0].answer_content.Replace("·", " ");
                }
            }
            // The submission carries this item's ids, a fixed item_score of 100 and an empty
            // user_answer; item_answer is the reference answer after ToDBC and then Zh2En.
            var item_record = new SubmitRecordModel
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

            // The message carries tagUrl so the reply returns to OnScoreCallback on this instance,
            // along with _waveFileName and the Handing state; Conversion and OnRealTime are set
            // before it goes out on HomeworkPaperHttpNavigate.
            ExamScoreNavigateMessage msg = new ExamScoreNavigateMessage(tagUrl, item_record,
                _waveFileName, EngineQsType.PhoneticLearn, ((int)HomeworkState.Handing).ToString(), null);
            msg.Conversion = 1;
            msg.OnRealTime = true;
            Messenger.Default.Send(msg, MessageToken.HomeworkPaperHttpNavigate);
        }

        #endregion 逻辑处理

        /// <summary>
        /// Declared with new, so it hides the base Dispose: a call through a QsBaseViewModel
        /// reference runs only the base version, not this unregistering. The ReleasePage handler
        /// and the navigation commands call this one directly.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageToken.PlayHomeworkFirstAudio);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, MessageToken.ReleasePage);

            SoundMarkView = null;
            base.Dispose();
        }
    }
}
