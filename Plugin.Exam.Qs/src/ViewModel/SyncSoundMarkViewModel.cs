/*
 * Runs one phonetic-reading practice item: it shows the first item's text, phonetic transcription
 * and optional image, records the learner, sends the recording for scoring and draws the returned
 * per-phonics and per-phoneme scores in colour bands. The five-argument constructor binds the item
 * and its history, and when AutoGoOn is set it starts recording after a delay. Recording calls
 * UpdateAnswer, which sends an ExamScoreNavigateMessage carrying this instance's GUID token; a
 * SyncScoreCallbckMessage sent on that token reaches OnScoreCallback. The callback redraws the
 * result, plays a grade sound, fades FlickerOpacity in and out, may move on to the next item, and
 * refreshes the best and last history from the web API in the background. Buttons and debounced
 * keyboard input play the model audio or past recordings, open the help or restart dialog and
 * navigate through Messenger messages; the previous, next and restart paths call Dispose before
 * sending their message.
 */
using MELRERO.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Framework.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.Properties;
using Plugin.Exam.Qs.View;
using ST.Common;
using ST.Models;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using ST.Models.Score;
using VoiceRecorder.Audio;
using Framework.Engine;

namespace Plugin.Exam.Qs.ViewModel
{
    /// <summary>
    /// PlayTime, TotalTime, AutoGoOn, _dTimer and the bugle and panel visibility flags set here are
    /// declared outside this class; in this class PlayTime counts 100 ms timer ticks up to
    /// TotalTime.
    /// </summary>
    public class SyncSoundMarkViewModel : QsBaseViewModel
    {
        #region 成员...

        public const string ViewName = "SyncSoundMarkViewModel";

        /// <summary>
        /// Only items[0] is read for content, while qs_id and qs_type go into each submitted
        /// record; it must be set before BindQsItemInfo runs.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;

        /// <summary>
        /// 评分回调消息标记
        /// </summary>
        private string tagUrl = "";

        /// <summary>
        /// 历史记录
        /// </summary>
        private SyncScoreHistoryItem HistoryItem;

        /// <summary>
        /// The view whose panels this class fills directly and whose dispatcher runs the automatic
        /// and keyboard actions.
        /// </summary>
        private SyncSoundMarkView SoundMarkView;

        /// <summary>
        /// 帮助对话框显示的内容
        /// </summary>
        private SimpleDialogVM HelpDialog = new SimpleDialogVM();

        /// <summary>
        /// 重新测试对话框显示的内容
        /// </summary>
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// Holds whichever of HelpDialog or RestartDialog is showing; the dialog button actions
        /// hide DialogVm, so they act on the dialog currently assigned.
        /// </summary>
        private SimpleDialogVM _DialogVm;

        public SimpleDialogVM DialogVm
        {
            get { return _DialogVm; }
            set
            {
                _DialogVm = value;
                RaisePropertyChanged(nameof(DialogVm));
            }
        }

        /// <summary>
        /// 题目内容
        /// </summary>
        private string m_QuestionEnglish;

        /// <summary>
        /// 题目英文音标
        /// </summary>
        private string m_EnglishSoundmark;

        /// <summary>
        /// 题目语音地址
        /// </summary>
        private string m_QuestionEnglishAudio = "";

        /// <summary>
        /// 题目内容
        /// </summary>
        public string QuestionEnglish
        {
            get { return m_QuestionEnglish; }
            set
            {
                m_QuestionEnglish = value;
                RaisePropertyChanged(nameof(QuestionEnglish));
            }
        }

        /// <summary>
        /// 题目英文音标
        /// </summary>
        public string EnglishSoundmark
        {
            get { return m_EnglishSoundmark; }
            set
            {
                m_EnglishSoundmark = value;
                RaisePropertyChanged(nameof(EnglishSoundmark));
            }
        }

        /// <summary>
        /// 当前分数
        /// </summary>
        private string _LastScore;

        /// <summary>
        /// 当前分数
        /// </summary>
        public string LastScore
        {
            get { return _LastScore; }
            set
            {
                _LastScore = value;
                RaisePropertyChanged(nameof(LastScore));
            }
        }

        /// <summary>
        /// 播放记录
        /// </summary>
        private int _TxtPlayingTime;

        /// <summary>
        /// Bound copy of PlayTime in 100 ms steps; the two are always written together in this
        /// class.
        /// </summary>
        public int TxtPlayingTime
        {
            get { return _TxtPlayingTime; }
            set
            {
                _TxtPlayingTime = value;
                RaisePropertyChanged(nameof(TxtPlayingTime));
            }
        }

        /// <summary>
        /// 录音倒计时
        /// </summary>
        private int _TxtTotalTime;

        /// <summary>
        /// The item's length in 100 ms steps, set in BindQsItemInfo; Recording copies it back into
        /// TotalTime before each attempt.
        /// </summary>
        public int TxtTotalTime
        {
            get { return _TxtTotalTime; }
            set
            {
                _TxtTotalTime = value;
                RaisePropertyChanged(nameof(TxtTotalTime));
            }
        }

        /// <summary>
        /// Set when the keyword JSON has an empty sp; a score callback redraws the phonics text
        /// only when it is true.
        /// </summary>
        private bool _IsSpell = false;

        /// <summary>
        /// 提示页面禁用
        /// </summary>
        private bool _IsPageEnabled = true;

        public bool IsPageEnabled
        {
            get { return _IsPageEnabled; }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged(nameof(IsPageEnabled));
            }
        }

        /// <summary>
        /// SyncTitleIndexStyle
        /// </summary>
        private string _SyncTitleIndexStyle;

        public string SyncTitleIndexStyle
        {
            get { return _SyncTitleIndexStyle; }
            set
            {
                _SyncTitleIndexStyle = value;
                RaisePropertyChanged(nameof(SyncTitleIndexStyle));
            }
        }

        /// <summary>
        /// _SyncQsInfoImage
        /// </summary>
        private object _SyncQsInfoImage = null;

        public object SyncQsInfoImage
        {
            get { return _SyncQsInfoImage; }
            set
            {
                _SyncQsInfoImage = value;
                RaisePropertyChanged(nameof(SyncQsInfoImage));
            }
        }

        /// <summary>
        /// _BestScore
        /// </summary>
        private string _BestScore;

        public string BestScore
        {
            get { return _BestScore; }
            set
            {
                _BestScore = value;
                RaisePropertyChanged(nameof(BestScore));
            }
        }

        /// <summary>
        /// _BestAudioUrl
        /// </summary>
        private string _BestAudioUrl;

        public string BestAudioUrl
        {
            get { return _BestAudioUrl; }
            set
            {
                _BestAudioUrl = value;
                RaisePropertyChanged(nameof(BestAudioUrl));
            }
        }

        /// <summary>
        /// 闪烁透明度
        /// </summary>
        private double _FlickerOpacity;

        /// <summary>
        /// Driven from 0.01 up to 1 and then down to 0 after each score callback.
        /// </summary>
        public double FlickerOpacity
        {
            get { return _FlickerOpacity; }
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged(nameof(FlickerOpacity));
            }
        }

        /// <summary>
        /// 历史记录
        /// </summary>
        private Visibility _HistoryVisible;

        public Visibility HistoryVisible
        {
            get { return _HistoryVisible; }
            set
            {
                _HistoryVisible = value;
                RaisePropertyChanged(nameof(HistoryVisible));
            }
        }

        /// <summary>
        /// _LastAudioUrl
        /// </summary>
        private string _LastAudioUrl;

        public string LastAudioUrl
        {
            get { return _LastAudioUrl; }
            set
            {
                _LastAudioUrl = value;
                RaisePropertyChanged(nameof(LastAudioUrl));
            }
        }

        /// <summary>
        /// Time of the last accepted key; starting at construction time, it also makes keys in the
        /// first 500 ms after construction be ignored.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        /// <summary>
        /// 首次练习
        /// </summary>
        private Visibility _TipsVisible;

        public Visibility TipsVisible
        {
            get { return _TipsVisible; }
            set
            {
                _TipsVisible = value;
                RaisePropertyChanged(nameof(TipsVisible));
            }
        }

        #endregion

        #region 构造函数...

        /// <summary>
        /// 初始化
        /// </summary>
        public SyncSoundMarkViewModel()
        {
            // A fresh GUID makes the token unique per instance, so a score message sent with one
            // instance's token is not delivered to another practice page that is also registered.
            tagUrl = string.Format("CostomItemScoreCallback_{0}", Guid.NewGuid());

            // Earlier registrations of this recipient are removed first so each message type ends
            // up with one handler here; the CloseCustomPageMsg registration makes a close-page
            // message dispose this view model.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, CustomProductMsgTag.CloseCustomPageMsg);
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, message => OnScoreCallback(message));
            Messenger.Default.Register<FirstPlayAudioMessage>(this, CustomProductMsgTag.CloseCustomPageMsg, message => Dispose());

            // Until BindUserScoreBox finds a best or last record, the first-practice tips show and
            // the history block stays hidden.
            TipsVisible = Visibility.Visible;
            HistoryVisible = Visibility.Hidden;
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="qsIndex">当前题序</param>
        /// <param name="qsCount">总题数</param>
        public SyncSoundMarkViewModel(int qsIndex, int qsCount) : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;

            // Each tick is 100 ms, so PlayTime and TotalTime count tenths of a second;
            // BindQsItemInfo multiplies the answer seconds by 10 to match.
            _dTimer = new System.Windows.Threading.DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dTimer.Tick += DTimerOnTick;
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="syncQsItem"></param>
        /// <param name="historyItem"></param>
        /// <param name="wordView"></param>
        /// <param name="qsIndex"></param>
        /// <param name="qsCount"></param>
        public SyncSoundMarkViewModel(Paper_InfoItem syncQsItem, SyncScoreHistoryItem historyItem, SyncSoundMarkView wordView, int qsIndex, int qsCount) : this(qsIndex, qsCount)
        {
            PaperInfoItem = syncQsItem;


            HistoryItem = historyItem;

            // Shows the position as given, for example "3/10" for qsIndex 3 and qsCount 10.
            SyncTitleIndexStyle = string.Format("{0}/{1}", qsIndex, qsCount);

            SoundMarkView = wordView;

            SoundMarkView.ScorePanel.Visibility = Visibility.Hidden;

            // PaperInfoItem, HistoryItem and SoundMarkView must be assigned before this call,
            // because it reads the item, writes into the view's panels and binds the history; the
            // dialogs are built only afterwards.
            BindQsItemInfo();

            GenerateDialogVM();
        }


        #endregion

        #region 辅助方法...

        /// <summary>
        /// 生成帮助对话框VM
        /// </summary>
        private void GenerateDialogVM()
        {
            // Both dialogs are rebuilt here, replacing the instances from the field initialisers;
            // their actions point back at this view model, and only the restart dialog shows a
            // cancel button.
            HelpDialog = new SimpleDialogVM
             {
                 TitleText = "帮助",
                 DialogConfirmContent = "知道了",
                 ContentList = new List<string>()
                {
                    "若要在朗读时提前结束，您可以点击‘停止录音’按钮。",
                    "若本题无满分，您可以点击‘重新测试’按钮。"
                },
                 CancelButtonVisible = Visibility.Collapsed,
                 ConfirmAction = new Action(HelpDialogConfirmAction)
             };

            RestartDialog = new SimpleDialogVM
            {
                TitleText = "重新测试",
                DialogConfirmContent = "确认重测",
                DialogCancleContent = "取消",
                ContentList = new List<string>()
                { "重新朗读的分数会替换掉原来的分数，如果确认要提前停止测试而选择重测，那么这题不会计分。"
                },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = new Action(RestartDialogCancelAction),
                ConfirmAction = new Action(RestartDialogConfirmAction)
            };
        }

        #endregion

        #region 事件...

        /// <summary>
        /// 键盘事件处理
        /// </summary>
        /// <param name="message"></param>
        private void OnInputEventReceived(string message)
        {
            // A key within 500 ms of the last accepted one is dropped without moving the mark.
            // Example: accepted at 0 ms, a press at 300 ms is ignored and a press at 600 ms is
            // accepted.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }
            else
            {
                m_lastPressKeyTime = DateTime.Now;
            }

            // Invoke runs the command on the view's UI thread and waits for it, since the commands
            // change view elements and bound properties.
            SoundMarkView.Dispatcher.Invoke(new Action(() =>
            {
                ExcuteKeyboardInputCommend(message);
            }));
        }

        #endregion

        #region 命令...

        /// <summary>
        /// KeyboardCommandReplay records or stops, KeyboardCommandNext goes to the next item,
        /// KeyboardCommandLast goes to the previous item. Other messages are ignored.
        /// </summary>
        private void ExcuteKeyboardInputCommend(string message)
        {
            // Routing through the commands makes keys behave like the buttons, including their
            // AutoGoOn reset and the boundary checks of the previous and next commands.
            switch (message)
            {
                case CommonPublicConfig.KeyboardCommandReplay:
                    //空格：再读一次/停止录音
                    RecordingCommand.Execute(string.Empty);
                    break;

                case CommonPublicConfig.KeyboardCommandNext:
                    //右箭头：下一题
                    NextOneCommand.Execute(string.Empty);
                    break;

                case CommonPublicConfig.KeyboardCommandLast:
                    //左箭头：上一题
                    LastOneCommand.Execute(string.Empty);
                    break;
            }
        }


        /// <summary>
        /// 键盘事件通知
        /// </summary>
        private RelayCommand<string> _OperationInputCommand;

        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>(OnInputEventReceived));
            }
        }


        /// <summary>
        /// 听示范
        /// </summary>
        private RelayCommand<string> _PlayAnwserCommand;

        public RelayCommand<string> PlayAnwserCommand
        {
            get
            {
                // The model-audio icon switches to its playing state and the last-recording icon
                // to idle before PlayAudio stops any recording or wave playback and starts the
                // question audio.
                return _PlayAnwserCommand ?? (_PlayAnwserCommand = new RelayCommand<string>(s =>
                {
                    PlayAnswerBugle = Visibility.Collapsed;
                    PlayingAnswerBugle = Visibility.Visible;
                    PlayLastBugle = Visibility.Visible;
                    PlayingLastBugle = Visibility.Collapsed;
                    PlayAudio();
                }));
            }
        }


        /// <summary>
        /// 重新测试
        /// </summary>
        private RelayCommand<string> _RestartCommand;

        public RelayCommand<string> RestartCommand
        {
            get
            {
                // Clearing AutoGoOn makes a pending auto-record or auto-next task quit at its
                // second check; IsPageEnabled false blocks the page until a dialog button
                // re-enables it.
                return _RestartCommand ?? (_RestartCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    DialogVm = RestartDialog;

                    IsPageEnabled = false;
                    DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }


        /// <summary>
        /// 帮助提示
        /// </summary>
        private RelayCommand<string> _OpenHelpDialogCommand;

        public RelayCommand<string> OpenHelpDialogCommand
        {
            get
            {
                // Same pattern as the restart command; HelpDialogConfirmAction is the only action
                // that re-enables the page afterwards.
                return _OpenHelpDialogCommand ?? (_OpenHelpDialogCommand = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    DialogVm = HelpDialog;

                    IsPageEnabled = false;
                    DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// 录音
        /// </summary>
        private RelayCommand<string> _RecordingCommand;

        public RelayCommand<string> RecordingCommand
        {
            get
            {
                return _RecordingCommand ?? (_RecordingCommand = new RelayCommand<string>(s =>
                {
                    // A manual press cancels the automatic flow before toggling, so a delayed
                    // AutoGoonRecording task that wakes afterwards does nothing.
                    AutoGoOn = false;
                    Recording();
                }));
            }
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        private void Recording()
        {
            // The answer and last-recording icons return to idle on both start and stop.
            PlayAnswerBugle = Visibility.Visible;
            PlayingAnswerBugle = Visibility.Collapsed;
            PlayLastBugle = Visibility.Visible;
            PlayingLastBugle = Visibility.Collapsed;
            // While recording, a press stops and releases the recorder and moves the counter to
            // TotalTime, which marks the attempt as finished for the next press.
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                RecordingEnable = false;

                PlayTime = TotalTime;
                TxtPlayingTime = TotalTime;
            }
            else
            {
                // A press after a finished attempt only rewinds the counters: with TotalTime 30
                // and PlayTime 30, PlayTime becomes 0 and nothing records, so the next press
                // starts. A score callback also sets PlayTime to 0, so after scoring one press
                // starts at once.
                if (!(PlayTime < TotalTime))
                {
                    PlayTime = 0;
                    TxtPlayingTime = 0;
                    return;
                }

                // Recording starts only when the item has model audio. UpdateAnswer runs before
                // the recorder starts and sets the panels to idle, so the panel lines after it
                // must follow it to leave the stop panel visible.
                if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
                {
                    TotalTime = TxtTotalTime;
                    PlayTime = 0;
                    TxtPlayingTime = 0;
                    UpdateAnswer();
                    RecordPanle = Visibility.Collapsed;
                    StopRecordPanle = Visibility.Visible;
                    PlayRecorder1();
                    RecordingEnable = true;
                }
            }
        }

        /// <summary>
        /// The base start is followed by an auto-record attempt, which returns at once when
        /// AutoGoOn is false.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            AutoGoonRecording();
        }


        /// <summary>
        /// 上一句
        /// </summary>
        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>(s =>
                {
                    // On the first item the command returns before clearing AutoGoOn, so the
                    // automatic flow keeps running.
                    if (CurIndex == 0)
                    {
                        return;
                    }

                    AutoGoOn = false;

                    // The registrations are dropped before the navigation message is sent, so this
                    // instance no longer receives score or close messages.
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(), CustomProductMsgTag.CustomRequestPrevMsg);
                }));
            }
        }


        /// <summary>
        /// 下一句
        /// </summary>
        private RelayCommand<string> _NextOneCommand;

        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>(s =>
                {
                    // Unlike the previous command, AutoGoOn is cleared even on the last item,
                    // where nothing else happens.
                    AutoGoOn = false;
                    if (IsLatestItem)
                    {
                        return;
                    }

                    PlayNextOne();
                }));
            }
        }

        /// <summary>
        /// Shared by the next command and AutoGoonNextone: it drops this instance's registrations,
        /// then asks for the next item with CustomRequestNextMsg.
        /// </summary>
        private void PlayNextOne()
        {
            Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(), CustomProductMsgTag.CustomRequestNextMsg);
        }


        /// <summary>
        /// 返回列表
        /// </summary>
        private RelayCommand<string> _OpenList;

        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ?? (_OpenList = new RelayCommand<string>(s =>
                {
                    AutoGoOn = false;
                    // Clears AutoGoOn and asks for the question list through Messenger.
                    Messenger.Default.Send(new ExamQuestionNavigate(), CustomProductMsgTag.CustomLoadQsListMsg);
                }));
            }
        }


        /// <summary>
        /// 播放上一次记录
        /// </summary>
        private RelayCommand<string> _PlayLastAudioCommand;

        public RelayCommand<string> PlayLastAudioCommand
        {
            get
            {
                return _PlayLastAudioCommand ?? (_PlayLastAudioCommand = new RelayCommand<string>(s =>
                {
                    PlayLastBugle = Visibility.Collapsed;
                    PlayingLastBugle = Visibility.Visible;

                    PlayAnswerBugle = Visibility.Visible;
                    PlayingAnswerBugle = Visibility.Collapsed;

                    AutoGoOn = false;

                    // An active recording is stopped and the counter and timer rewound, and wave
                    // playback is stopped, so only the network player is left. PlayNetAudio then
                    // works as a toggle: when stopped, a press plays LastAudioUrl with the default
                    // path as second argument; otherwise the same press stops playback.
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
                    }

                    if (PlayNetAudio.Instance.Stoped)
                    {
                        PlayBestOrLastAudio(LastAudioUrl, "uploads/users/audios/default.aac");
                    }
                    else
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                }));
            }
        }


        /// <summary>
        /// 播放最高记录
        /// </summary>
        private RelayCommand<string> _PlayBestAudioCommand;

        public RelayCommand<string> PlayBestAudioCommand
        {
            get
            {
                return _PlayBestAudioCommand ?? (_PlayBestAudioCommand = new RelayCommand<string>(s =>
                {
                    // Same sequence as the last-recording command, except that the best-record
                    // icons switch to playing only when playback starts.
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

                    if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
                    {
                        GlobalUser.WavePlayer?.Stop();
                        GlobalUser.WavePlayer = null;
                    }

                    if (PlayNetAudio.Instance.Stoped)
                    {
                        PlayBestBugle = Visibility.Collapsed;
                        PlayingBestBugle = Visibility.Visible;
                        PlayBestOrLastAudio(BestAudioUrl, "uploads/users/audios/default.aac");
                    }
                    else
                    {
                        PlayNetAudio.Instance.StopPlayback();
                    }
                }));
            }
        }


        #endregion

        #region  方法...

        /// <summary>
        /// 绑定题目信息
        /// </summary>
        private void BindQsItemInfo()
        {
            // Counters start at zero and TotalTime is in 100 ms ticks. Example: item_answer_second
            // 4 gives TotalTime 40, reached after 40 ticks of 100 ms. _Recording is reset to
            // UnRecord for this item.
            PlayTime = TxtPlayingTime = 0;
            TotalTime = TxtTotalTime = PaperInfoItem.items[0].item_answer_second*10;
            _Recording = RecordState.UnRecord;

            // The question text and model-audio path come from items[0]; an empty audio path
            // disables both recording and model playback.
            QuestionEnglish = PaperInfoItem.items[0].item_content;
            m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;

            // The text hub first gets the plain question; BindUserAnswerContent later replaces it
            // with coloured phonics.
            SoundMarkView.QuestionEnglishTextHub.Children.Clear();
            var textBlock = new TextBlock();
            textBlock.Text = QuestionEnglish;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.FontSize = 16;
            textBlock.Margin = new Thickness(0, 0, 6, 0);
            textBlock.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#333333"));
            SoundMarkView.QuestionEnglishTextHub.Children.Add(textBlock);

            try
            {
                // item_keyword holds JSON: yb becomes the transcription between slashes, and an
                // empty sp sets _IsSpell. On a parse failure the error is logged and
                // EnglishSoundmark keeps its earlier value.
                var keyWordEx = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                EnglishSoundmark = "/" + keyWordEx.yb + "/";
                if (string.IsNullOrEmpty(keyWordEx.sp))
                {
                    _IsSpell = true;
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("读取题目音标信息出错：" + PaperInfoItem.items[0].item_keyword, ex);
            }

            // The image loads only when the upper-cased extension is found in ResourceTypes.
            // Example: "pics/cat.png" splits on '.' and yields "PNG"; a name with no dot yields
            // the whole upper-cased name.
            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content) && CommonPublicConfig.ResourceTypes.Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                var imgUrl = WebApiProxy.GetRedirectUrl(CommonPublicConfig.PublicImgPath +
                                                        PaperInfoItem.items[0].img_source_content);
                SyncQsInfoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imgUrl));
            }

            // The phonetic panel first gets the plain transcription; BindUserAnswerPhonetic later
            // replaces it with coloured phonemes.
            SoundMarkView.QsPhonetic.Children.Clear();

            var tx = new TextBlock();
            tx.Text = EnglishSoundmark;
            tx.TextWrapping = TextWrapping.Wrap;
            tx.FontSize = FontSizeStrings.SmallSoundMarSize;
            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#666666"));

            SoundMarkView.QsPhonetic.Children.Add(tx);

            // History is bound before auto-recording, so best and last records are visible when an
            // automatic recording starts.
            BindUserScoreBox();
            AutoGoonRecording();
        }

        /// <summary>
        /// 绑定上一次答题记录
        /// </summary>
        /// <param name="curScoreDetail"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            try
            {
                if (curScoreDetail != null)
                {
                    // A new result rewinds the counter, so the next Recording press starts at once
                    // instead of only resetting.
                    TxtPlayingTime = PlayTime = 0;
                    // The overall score picks the grade sound; the phonics text is redrawn from
                    // the words only when _IsSpell is set.
                    PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
                    if (_IsSpell)
                    {
                        BindUserAnswerContent(curScoreDetail.ScoreResult.result.words);
                    }

                    // Fade in over 800 and out over 200; AutoGoonNextone runs only when the
                    // fade-out completes, so automatic navigation waits for the flash to finish.
                    DoubleAnimation fadeIn = new DoubleAnimation(0.01, 1, 800, result =>
                    {
                        FlickerOpacity = result;
                    });
                    fadeIn.BeginAnimation();

                    fadeIn.Completed = () =>
                    {
                        DoubleAnimation fadeOut = new DoubleAnimation(1, 0, 200, result =>
                        {
                            FlickerOpacity = result;
                        });
                        fadeOut.BeginAnimation();

                        fadeOut.Completed = AutoGoonNextone;
                    };
                }

                // History binding runs with or without a current result, which lets RefreshHistory
                // call this with no argument. Any best or last record hides the tips and shows the
                // history.
                if (HistoryItem != null)
                {
                    //最高
                    if (HistoryItem.best != null)
                    {
                        TipsVisible = Visibility.Hidden;
                        HistoryVisible = Visibility.Visible;

                        // Scores are shown as whole numbers through Convert.ToInt32 with the 分
                        // suffix.
                        BestScore = string.Format("{0} 分", Convert.ToInt32(HistoryItem.best.exam_score));
                        BestAudioUrl = HistoryItem.best.user_answer;
                    }

                    //最近一次
                    if (HistoryItem.last != null)
                    {
                        TipsVisible = Visibility.Hidden;
                        HistoryVisible = Visibility.Visible;

                        LastScore = string.Format("{0} 分", Convert.ToInt32(HistoryItem.last.exam_score));
                        LastAudioUrl = HistoryItem.last.user_answer;
                        // The last record's score_result is parsed as ScoreRoot, and its words
                        // replace the text and phonetic panels.
                        BindUserAnswerContent(JsonHelper.FromJson<ScoreRoot>(HistoryItem.last.score_result).result.words);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as malformed history JSON, is logged and ends this method
                // without binding the remaining fields.
                Log4NetHelper.Error("练习结果绑定出错", ex);
            }
        }


        /// <summary>
        /// 自动录音
        /// </summary>
        private void AutoGoonRecording()
        {
            // AutoGoOn is checked before and after the wait because a command can clear it during
            // the sleep; the second check is what cancels a pending auto-record.
            if (!AutoGoOn)
            {
                return;
            }

            // The wait runs on a pool thread so the UI stays responsive; wave playback is then
            // stopped and recording started on the view's dispatcher.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);

                if (!AutoGoOn)
                {
                    return;
                }

                SoundMarkView.Dispatcher.Invoke(new Action(() =>
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;

                    Recording();
                }));
            });
        }

        /// <summary>
        /// 自动下一题
        /// </summary>
        private void AutoGoonNextone()
        {
            // On the last item the automatic flow is turned off, so no navigation is requested
            // past the end.
            if (IsLatestItem)
            {
                AutoGoOn = false;
            }

            if (!AutoGoOn)
            {
                return;
            }
            // Same two checks around the sleep as AutoGoonRecording, so any command that clears
            // AutoGoOn during the wait stops the move.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);
                if (!AutoGoOn) return;

                SoundMarkView.Dispatcher.Invoke(new Action(() =>
                {
                    PlayNextOne();
                }));
            });
        }


        /// <summary>
        /// 显示用户录音
        /// </summary>
        /// <param name="result"></param>
        public override void ShowPlayingResult(string result)
        {
            // "syls:0" in the raw result is rewritten as "syls: 0" before parsing, then the words
            // are drawn as for a score callback.
            var playRes = JsonHelper.FromJson<ScoreRoot>(result.Replace("syls:0", "syls: 0"));
            BindUserAnswerContent(playRes.result.words);
        }

        /// <summary>
        /// 计时器
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            // When answering ends, the timer is stopped and released. The other handlers stop it
            // through _dTimer?.Stop(), so they allow for null.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
            }
            else
            {
                // Counts one 100 ms step per tick while answering, then calls CleanUp. Example:
                // with TotalTime 30, ticks 1 to 30 raise PlayTime to 30 and the 31st tick calls
                // CleanUp.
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
        }

        /// <summary>
        /// 播放题目语音
        /// </summary>
        private void PlayAudio()
        {
            // Stops any recording, rewinds the counter and timer and restores the record panel,
            // then stops wave playback, so the question audio starts without a recording or other
            // playback running.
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
            }

            // Nothing plays when the item has no audio path; otherwise PlayAudio1 gets the path
            // and true.
            if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                PlayAudio1(m_QuestionEnglishAudio, true);
            }
        }


        /// <summary>
        /// 录音回放结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            // Only forwards to the base handler.
            base.OnPlaybackStopped1(sender, e);
        }


        /// <summary>
        /// 播放等级声音
        /// </summary>
        /// <param name="Score"></param>
        private void PlayScoreAudio(float Score)
        {
            string sysaudio = string.Empty;
            // Grade bands: below 60, 60 up to 80, 80 up to 90, and 90 or more. Example: 79.5 picks
            // the second file, 80 the third and 90 the last.
            if (Score < 60)
            {
                sysaudio = "aud_sys_bad.mp3";
            }
            else if (Score < 80)
            {
                sysaudio = "aud_sys_soso.mp3";
            }
            else if (Score < 90)
            {
                sysaudio = "aud_sys_good.mp3";
            }
            else
            {
                sysaudio = "aud_sys_excellent.mp3";
            }

            // The file is resolved under Res/Sounds in the application's base directory.
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"Res/Sounds", sysaudio));
        }

        /// <summary>
        /// 帮助对话框确定按钮事件
        /// </summary>
        private void HelpDialogConfirmAction()
        {
            // Re-enables the page and hides whatever DialogVm holds, which is the help dialog when
            // this runs from its button.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 重新测试确定按钮事件
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            // The page is re-enabled and the dialog hidden, then this instance's registrations are
            // dropped before CustomRequestRestartMsg asks for a restart.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send(true, CustomProductMsgTag.CustomRequestRestartMsg);
        }

        /// <summary>
        /// 重新测试取消按钮事件
        /// </summary>
        private void RestartDialogCancelAction()
        {
            // Closes the restart dialog without other effects; AutoGoOn stays cleared from the
            // restart command.
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 开始考试
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {

        }

        /// <summary>
        /// 音频识别回调
        /// </summary>
        /// <param name="msg"></param>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            // Binding runs synchronously on the application dispatcher, so the current result is
            // drawn before the history refresh starts.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindUserScoreBox(msg);
            }));

            RefreshHistory();
        }

        /// <summary>
        /// 刷新历史记录
        /// </summary>
        private void RefreshHistory()
        {
            Task.Factory.StartNew(() =>
            {
                // The request runs on a pool thread with the attend id, the item id and the user
                // token.
                var historyRequest = new HistoryItemModel()
                {
                    exam_attend_id = GlobalUser.AttendPaperItemId,
                    item_id = PaperInfoItem.items[0].item_id,
                    token = GlobalUser.USER.Token
                };
                RespCode resp = WebApiProxy.GetHtmlRespInfo(historyRequest,
                    ApiType.EnglishReportItemDetail);

                try
                {
                    // Only retCode 0 replaces HistoryItem; a null response or another code keeps
                    // the old history.
                    if (resp?.retCode == 0)
                    {
                        HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(resp.retData);
                    }
                }
                catch (Exception ex)
                {
                    Log4NetHelper.Error("查询历史记录出错", ex);
                }
            }).ContinueWith((task) =>
            {
                // The continuation runs whether the task completed or threw, so the panels are
                // always rebound, with the new or the old HistoryItem.
                SoundMarkView.Dispatcher.Invoke(new Action(() =>
                {
                    BindUserScoreBox();
                }));
            });
        }

        /// <summary>
        /// 绑定模仿语音
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            try
            {
                // The words JSON is parsed before the panel is cleared, so malformed input is
                // logged and leaves the current text in place.
                List<WordsItem> wordsList = JsonHelper.FromJson<List<WordsItem>>(answerText);

                SoundMarkView.QuestionEnglishTextHub.Children.Clear();
                WrapPanel spellPanel = new WrapPanel();
                TextBlock tx = new TextBlock();
                for (int i = 0; i < wordsList.Count; i++)
                {
                    for (int j = 0; j < wordsList[i].phonics.Count; j++)
                    {
                        tx = new TextBlock();
                        // Bracketed segments are removed non-greedily, so "a[x]b[y]" becomes "ab".
                        // Bands: above 75, above 60 up to 75, above 30 up to 60, and 30 or less;
                        // 75 falls in the second band and 30 in the last.
                        tx.Text = Regex.Replace(wordsList[i].phonics[j].spell, @"\[(.*?)\]", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonics[j].overall > 75)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#40c97f"));
                        }
                        else if (wordsList[i].phonics[j].overall > 60 && wordsList[i].phonics[j].overall <= 75)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#2bb2f7"));
                        }
                        else if (wordsList[i].phonics[j].overall > 30 && wordsList[i].phonics[j].overall <= 60)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff9322"));
                        }
                        else
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff506c"));
                        }
                        tx.FontSize = FontSizeStrings.SmallSoundMarSize;
                        spellPanel.Children.Add(tx);
                    }
                }
                SoundMarkView.QuestionEnglishTextHub.Children.Add(spellPanel);
                // The phonetic panel is redrawn from the same parsed list.
                BindUserAnswerPhonetic(wordsList);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }


        /// <summary>
        /// 绑定模仿音标
        /// </summary>
        /// <param name="wordsList"></param>
        private void BindUserAnswerPhonetic(List<WordsItem> wordsList)
        {
            try
            {
                // The phonemes are drawn between two grey slash TextBlocks in one wrap panel.
                SoundMarkView.QsPhonetic.Children.Clear();
                WrapPanel phonemePanel = new WrapPanel();

                TextBlock openSlash = new TextBlock();
                openSlash.Text = "/";
                openSlash.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
                openSlash.FontSize = FontSizeStrings.BigWordSize;
                phonemePanel.Children.Add(openSlash);

                for (int i = 0; i < wordsList.Count; i++)
                {
                    //添加重音语调符号
                    if (wordsList[i].scores != null)
                    {
                        // Stress marks are inserted into the word's phoneme list, which changes
                        // the caller's list. Descending offsets keep earlier inserts from shifting
                        // later targets: with stresses at 1 and 3, the mark goes in at 3 first,
                        // then at 1. Each mark copies the score of the phoneme it precedes, so it
                        // takes that colour; ref_stress 1 uses Accent, other non-zero values
                        // Accent2.
                        foreach (Stress stress in wordsList[i].scores.stress.Where(x => x.ref_stress != 0).OrderByDescending(x => x.phoneme_offset).ToList())
                        {
                            Phonemes stressMark = new Phonemes();
                            stressMark.phoneme = stress.ref_stress == 1 ? CommonPublicConfig.Accent : CommonPublicConfig.Accent2;
                            stressMark.pronunciation = wordsList[i].phonemes[stress.phoneme_offset].pronunciation;
                            wordsList[i].phonemes.Insert(stress.phoneme_offset, stressMark);                            
                        }
                    }

                    for (int j = 0; j < wordsList[i].phonemes.Count; j++)
                    {
                        TextBlock tx = new TextBlock();
                        // Same bracket removal and score bands as the phonics text, applied to
                        // each phoneme's pronunciation score.
                        tx.Text = Regex.Replace(wordsList[i].phonemes[j].phoneme, @"\[(.*?)\]", "", RegexOptions.IgnoreCase);
                        if (wordsList[i].phonemes[j].pronunciation > 75)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#40C97F"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 60 && wordsList[i].phonemes[j].pronunciation <= 75)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#2BBEF7"));
                        }
                        else if (wordsList[i].phonemes[j].pronunciation > 30 && wordsList[i].phonemes[j].pronunciation <= 60)
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff9322"));
                        }
                        else
                        {
                            tx.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#ff506c"));
                        }
                        tx.FontSize = FontSizeStrings.BigWordSize;
                        phonemePanel.Children.Add(tx);
                    }
                }

                TextBlock closeSlash = new TextBlock();
                closeSlash.Text = "/";
                closeSlash.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
                closeSlash.FontSize = FontSizeStrings.BigWordSize;
                phonemePanel.Children.Add(closeSlash);
                SoundMarkView.QsPhonetic.Children.Add(phonemePanel);
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// 分段计分大图标
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        private Image GetScoreImage(int score)
        {
            // Maps a digit 0 to 9 to its resource image at height 58; any other value, including
            // negatives and 10 or more, shows the 0 image.
            Image img = new Image();
            img.Height = 58;
            switch (score)
            {
                case 0: img.Source = Resources._0.ChangeBitmapToImageSource(); break;
                case 1: img.Source = Resources._1.ChangeBitmapToImageSource(); break;
                case 2: img.Source = Resources._2.ChangeBitmapToImageSource(); break;
                case 3: img.Source = Resources._3.ChangeBitmapToImageSource(); break;
                case 4: img.Source = Resources._4.ChangeBitmapToImageSource(); break;
                case 5: img.Source = Resources._5.ChangeBitmapToImageSource(); break;
                case 6: img.Source = Resources._6.ChangeBitmapToImageSource(); break;
                case 7: img.Source = Resources._7.ChangeBitmapToImageSource(); break;
                case 8: img.Source = Resources._8.ChangeBitmapToImageSource(); break;
                case 9: img.Source = Resources._9.ChangeBitmapToImageSource(); break;
                default: img.Source = Resources._0.ChangeBitmapToImageSource(); break;
            }
            return img;
        }
        #endregion

        /// <summary>
        /// 发送作答数据
        /// </summary>
        private void UpdateAnswer()
        {
            // These panel settings are overridden by Recording right after this call, which leaves
            // the stop panel visible.
            RecordPanle = Visibility.Visible;
            StopRecordPanle = Visibility.Collapsed;

            Paper_ItemsItem item = PaperInfoItem.items[0];

            // The record goes out with exam_score 0 and an empty user_answer, with item_score 100
            // and precision 1 fixed; the expected answer is the first answer's content passed
            // through ToDBC and then Zh2En.
            var score = (float)0;
            var answerText = string.Empty;

            //开始到录音上传
            var examRecord = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = item.item_id,
                item_score = 100,
                exam_score = score,
                user_answer = answerText,
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(item.answers[0].answer_content)),
                item_answer_type = 2,
                precision = 1,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = item.item_no,
                score_type = (int)ScoreType.SyncSoundMarkScoreType
            };
            // The message carries tagUrl, the token OnScoreCallback is registered under, along
            // with _waveFileName and the upload path; OnRealTime is set before sending.
            ExamScoreNavigateMessage scoreNavigateMessage = new ExamScoreNavigateMessage(tagUrl, examRecord, _waveFileName, EngineQsType.八十八题,CommonPublicConfig.UploadPath,null);
            scoreNavigateMessage.OnRealTime = true;
            Messenger.Default.Send(scoreNavigateMessage, CustomProductMsgTag.ExamScoreNavigateMsg);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public new void Dispose()
        {
            // Declared with new, so it hides the base Dispose: a call through a QsBaseViewModel
            // reference runs only the base version and skips these unregistrations. The plain and
            // tokened registrations of both message types are removed before the base cleanup.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, CustomProductMsgTag.CloseCustomPageMsg);
            base.Dispose();
        }
    }
}
