/*
 * Drives a spelling question in which the learner types an English word or phrase one character at
 * a time. The constructors read the first item of the given paper entry, show its text, Chinese
 * hint and image, and replay any earlier attempt. They also build a linked chain of character
 * entries and subscribe to keyboard, score and first-play messages through the MVVM Light
 * messenger. When the last entry is filled, the typed text is scored against the question text and
 * sent out with a per-instance token. The score reply on that token colours each letter, updates
 * the cached results, plays a feedback sound and may move on to the next question. Navigation,
 * restart and disposal unregister the messenger handlers and clear the view reference, which
 * background delays check before touching the view.
 */
using MELRERO.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.ViewModel;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Framework.Logging;
using Plugin.Exam.Qs.Common;

namespace Plugin.Exam.Qs.HomWork.WordWrite
{
    /// <summary>
    /// Inherits from QsBaseViewModel the playback, recording, timing and navigation state used
    /// here, such as AutoGoOn, IsLatestItem, CurIndex, PlayTime and PlayAudio1.
    /// </summary>
    public class TaskWordWriteVM : QsBaseViewModel
    {
        #region 视图字段

        /// <summary>
        /// Question entry being shown; only items[0] is read for text, audio, keyword JSON, image,
        /// score and ids.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Earlier attempt for this item, or null when unanswered; null keeps the next button
        /// collapsed in LoadData and lets the last question trigger FinishedTask when scored.
        /// </summary>
        private Exam_Attend_Result_Item HistoryItem;
        /// <summary>
        /// View whose text panel and dispatcher this model drives; Dispose sets it to null, and
        /// delayed tasks return early when they find it null.
        /// </summary>
        private TaskWordWriteView WordWriteView;
        /// <summary>
        /// Messenger token for FirstPlayAudioMessage, which makes this instance dispose itself.
        /// </summary>
        public const string ViewName = "TaskWordWriteVM";
        /// <summary>
        /// True once the current or stored score equals the item's full score; AutoGoon moves on
        /// only while it is set.
        /// </summary>
        private bool m_anwserSucceed = false;
        /// <summary>
        /// Static, so it is shared by all instances and holds the navigator passed to the most
        /// recently built one; LoadData reads IsHead from it.
        /// </summary>
        private static ExamQuestionNavigate m_questionNavigater;
        #endregion
        #region VM 属性
        /// <summary>
        /// Dialog currently bound to the view; RestartCommand points it at RestartDialog before
        /// showing it.
        /// </summary>
        private SimpleDialogVM _DialogVm;
        public SimpleDialogVM DialogVm
        {
            get { return _DialogVm; }
            set { _DialogVm = value; RaisePropertyChanged("DialogVm"); }
        }

        private Visibility _GotAnwserRightTipsVisible = Visibility.Visible;

        private Visibility _AnwserVisible = Visibility.Hidden;

        public Visibility AnwserVisible
        {
            get { return GetVisible(_AnwserVisible); }
            set { _AnwserVisible = value; RaisePropertyChanged("AnwserVisible"); }
        }

        public Visibility GotAnwserRightTipsVisible
        {
            get { return GetVisible(_GotAnwserRightTipsVisible); }
            set { _GotAnwserRightTipsVisible = value; RaisePropertyChanged("GotAnwserRightTipsVisible"); }
        }

        private Visibility _GotAnwserWroungTipsVisible = Visibility.Visible;

        public Visibility GotAnwserWroungTipsVisible
        {
            get { return GetVisible(_GotAnwserWroungTipsVisible); }
            set { _GotAnwserWroungTipsVisible = value; RaisePropertyChanged("GotAnwserWroungTipsVisible"); }
        }

        private Visibility _QuestionEnglishSingleVisible = Visibility.Visible;

        public Visibility QuestionEnglishSingleVisible
        {
            get { return _QuestionEnglishSingleVisible; }
            // Also raises change for the four properties whose getters pass through GetVisible,
            // because their reported value depends on this one.
            set { _QuestionEnglishSingleVisible = value; RaisePropertyChanged("QuestionEnglishSingleVisible"); RaisePropertyChanged("AnwserVisible"); RaisePropertyChanged("GotAnwserWroungTipsVisible"); RaisePropertyChanged("GotAnwserRightTipsVisible"); RaisePropertyChanged("InputHubVisible"); }
        }

        private Visibility _InputHubVisible = Visibility.Visible;

        /// <summary>
        /// While the English reminder text is visible, the answer, both tips and the input area
        /// report Hidden whatever their own field holds; once it hides, their stored values show
        /// again. For example, with _InputHubVisible Visible and the reminder Visible,
        /// InputHubVisible returns Hidden.
        /// </summary>
        private Visibility GetVisible(Visibility visibility)
        {
            if (QuestionEnglishSingleVisible == Visibility.Visible)
            {
                return Visibility.Hidden;
            }
            else return visibility;
        }

        public bool AutoPlayAnwser
        {
            get
            {
                return GlobalUser.AutoPlayAnswerAudio;
            }
            set
            {
                // The assigned value is not read: each set flips GlobalUser.AutoPlayAnswerAudio,
                // and turning it on also switches PlayBestBugle and PlayingBestBugle to the
                // playing pair and starts the question audio.
                GlobalUser.AutoPlayAnswerAudio = !GlobalUser.AutoPlayAnswerAudio;
                RaisePropertyChanged("AutoPlayAnwser");
                if (GlobalUser.AutoPlayAnswerAudio)
                {
                    PlayBestBugle = Visibility.Collapsed;
                    PlayingBestBugle = Visibility.Visible;
                    PlayAudio();
                }
            }
        }

        public Visibility InputHubVisible
        {
            get { return GetVisible(_InputHubVisible); }
            set { _InputHubVisible = value; RaisePropertyChanged("InputHubVisible"); }
        }

        /// <summary>
        /// Builds a new collection from the queue on every read; the CharacterListStack setter
        /// raises this name so the view rebinds to a fresh copy, while the CharacterModel objects
        /// themselves are shared with the queue.
        /// </summary>
        public ObservableCollection<CharacterModel> CharacterList => new ObservableCollection<CharacterModel>(CharacterListStack);

        private Queue<CharacterModel> _CharacterList;

        public Queue<CharacterModel> CharacterListStack { get { return _CharacterList; } set { _CharacterList = value; RaisePropertyChanged("CharacterList"); } }

        private string _QuestionChinese;

        public string QuestionChinese { get { return _QuestionChinese; } set { _QuestionChinese = value; RaisePropertyChanged("QuestionChinese"); } }

        private string _QuestionEnglish;

        public string QuestionEnglish { get { return _QuestionEnglish; } set { _QuestionEnglish = value; RaisePropertyChanged("QuestionEnglish"); } }

        /// <summary>
        /// Question audio source from items[0].source_content; PlayAudio starts nothing while it is
        /// empty.
        /// </summary>
        private string m_QuestionEnglishAudio = "";

        private int _TxtPlayingTime;

        public int TxtPlayingTime { get { return _TxtPlayingTime; } set { _TxtPlayingTime = value; RaisePropertyChanged("TxtPlayingTime"); } }

        private int _TxtTotalTime;

        public int TxtTotalTime { get { return _TxtTotalTime; } set { _TxtTotalTime = value; RaisePropertyChanged("TxtTotalTime"); } }

        private string _SyncTitleIndexStyle;

        public string SyncTitleIndexStyle { get { return _SyncTitleIndexStyle; } set { _SyncTitleIndexStyle = value; RaisePropertyChanged("SyncTitleIndexStyle"); } }

        private object _SyncQsInfoImage;

        public object SyncQsInfoImage { get { return _SyncQsInfoImage; } set { _SyncQsInfoImage = value; RaisePropertyChanged("SyncQsInfoImage"); } }

        private object _ReminderImg;


        public object ReminderImg { get { return _ReminderImg; } set { _ReminderImg = value; RaisePropertyChanged("ReminderImg"); } }

        private bool _ChineseBgLock = false;

        /// <summary>
        /// While true, mouse enter and leave keep ReminderImg unchanged.
        /// </summary>
        public bool ChineseBgLock { get { return _ChineseBgLock; } set { _ChineseBgLock = value; RaisePropertyChanged("ChineseBgLock"); } }

        private double _FlickerOpacity;

        public double FlickerOpacity { get { return _FlickerOpacity; } set { _FlickerOpacity = value; RaisePropertyChanged("FlickerOpacity"); } }

        private Visibility _LastButtonVisible;

        public Visibility LastButtonVisible
        {
            get
            {
                return _LastButtonVisible;
            }
            set
            {
                _LastButtonVisible = value; RaisePropertyChanged("LastButtonVisible");
            }
        }

        private Visibility _NextButtonVisible;

        public Visibility NextButtonVisible
        {
            get
            {
                return _NextButtonVisible;
            }
            set
            {
                _NextButtonVisible = value; RaisePropertyChanged("NextButtonVisible");
            }
        }

        private bool _IsPageEnabled = true;

        /// <summary>
        /// Set false while the restart dialog is open and back to true by either dialog button.
        /// </summary>
        public bool IsPageEnabled { get { return _IsPageEnabled; } set { _IsPageEnabled = value; RaisePropertyChanged("IsPageEnabled"); } }
        #endregion

        #region Command
        private RelayCommand<string> _OperationInputCommand;
        private RelayCommand<string> _PlayAnwserCommand;
        private RelayCommand<string> _RestartCommand;
        private RelayCommand<string> _LastOneCommand;
        private RelayCommand<string> _NextOneCommand;
        private RelayCommand<string> _OpenList;
        private RelayCommand<string> _AnswerReminderCommand;
        private RelayCommand<string> _ChineseMouseEnterCommon;
        private RelayCommand<string> _ChineseMouseLeaveCommon;
        private RelayCommand<string> _ClearAnwser;

        public RelayCommand<string> OperationInputCommand
        {
            get
            {
                // Each command is created on first read and cached in its backing field, so the
                // view always binds to the same instance.
                return _OperationInputCommand ?? (_OperationInputCommand = new RelayCommand<string>((key) =>
                {
                    OnUsercontrolInputEventReceived(key);
                }));
            }
        }

        public RelayCommand<string> PlayAnwserCommand
        {
            get
            {
                // Switches to the playing icon pair before PlayAudio; OnPlaybackStopped1 switches
                // it back when playback ends.
                return _PlayAnwserCommand ?? (_PlayAnwserCommand = new RelayCommand<string>((s) =>
                {
                    PlayBestBugle = Visibility.Collapsed;
                    PlayingBestBugle = Visibility.Visible;
                    PlayAudio();
                }));
            }
        }

        public RelayCommand<string> RestartCommand
        {
            get
            {
                return _RestartCommand ?? (_RestartCommand = new RelayCommand<string>((s) =>
                {
                    // Stops auto-advance and opens the restart dialog built in GenerateDialogVM,
                    // disabling the page until a dialog button is pressed.
                    AutoGoOn = false;
                    DialogVm = RestartDialog;
                    IsPageEnabled = false;
                    DialogVm.DialogVisible = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// When the base starts auto-advance, AutoGoon moves on only if the answer has already
        /// succeeded.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            AutoGoon();
        }

        public RelayCommand<string> LastOneCommand
        {
            get
            {
                return _LastOneCommand ?? (_LastOneCommand = new RelayCommand<string>((s) =>
                {
                    // No-op on the first question; otherwise this instance is released before the
                    // navigation message is sent, without setting AutoNext.
                    if (CurIndex == 0)
                        return;
                    AutoGoOn = false;
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(), "TaskWordWriteVM");
                }));
            }
        }

        public RelayCommand<string> NextOneCommand
        {
            get
            {
                return _NextOneCommand ?? (_NextOneCommand = new RelayCommand<string>((s) =>
                {
                    // On the last question, marks GlobalUser.DoneScore as Unlock before moving on.
                    if (IsLatestItem)
                    {
                        GlobalUser.DoneScore = ScoreType.Unlock;
                    }
                    AutoGoOn = false;
                    PlayNextOne();
                }));
            }
        }

        private void PlayNextOne()
        {
            // Dispose runs before the message is sent, so this instance's handlers are already
            // removed when a receiver reacts; the message sets AutoNext, unlike the one from
            // LastOneCommand.
            Dispose();
            var eqn = new ExamQuestionNavigate { AutoNext = true };
            Messenger.Default.Send(eqn, "TaskWordWriteVM");
        }

        public RelayCommand<string> OpenList
        {
            get
            {
                return _OpenList ?? (_OpenList = new RelayCommand<string>((s) =>
                {
                    AutoGoOn = false;
                    // Sends on the list model's token rather than this model's and does not
                    // dispose this instance.
                    Messenger.Default.Send(new ExamQuestionNavigate(), "TaskWordWriteListVM");
                }));
            }
        }

        public RelayCommand<string> AnswerReminderCommand
        {
            get
            {
                return _AnswerReminderCommand ?? (_AnswerReminderCommand = new RelayCommand<string>((s) =>
                {
                    // Plays the question audio and, on a background thread, shows the English text
                    // for ReminderSleepMillisecond; while it shows, GetVisible hides the answer,
                    // tips and input area.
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

        public RelayCommand<string> ChineseMouseEnterCommon
        {
            get
            {
                return _ChineseMouseEnterCommon ?? (_ChineseMouseEnterCommon = new RelayCommand<string>((s) =>
                {
                    ChineseMouseEnter();
                }));
            }
        }

        public RelayCommand<string> ChineseMouseLeaveCommon
        {
            get
            {
                return _ChineseMouseLeaveCommon ?? (_ChineseMouseLeaveCommon = new RelayCommand<string>((s) =>
                {
                    ChineseMouseLeave();
                }));
            }
        }

        public RelayCommand<string> ClearAnwser
        {
            get
            {
                return _ClearAnwser ?? (_ClearAnwser = new RelayCommand<string>((s) =>
                {
                    // Returns to a blank input state and rebuilds the character chain from the
                    // question text, so all typed characters are discarded and focus goes back to
                    // the first entry.
                    AnwserVisible = Visibility.Hidden;
                    InputHubVisible = Visibility.Visible;
                    GotAnwserWroungTipsVisible = GotAnwserRightTipsVisible = Visibility.Hidden;
                    GenerateInputHub(QuestionEnglish);
                }));
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Score given to any answer that does not match the question text.
        /// </summary>
        private readonly float r_poorMark = 0;

        /// <summary>
        /// Per-instance GUID token: score requests carry it and the score callback is registered
        /// under it, so replies addressed to other instances are not received here.
        /// </summary>
        string tagUrl = "";

        /// <summary>
        /// Empty placeholder; the full constructor replaces it in GenerateDialogVM, while the
        /// (qsIndex, qsCount) constructor keeps this one.
        /// </summary>
        private SimpleDialogVM RestartDialog = new SimpleDialogVM();

        /// <summary>
        /// Reference time for the 500 ms control-input throttle; since it starts at construction, a
        /// control input within 500 ms of creation is dropped.
        /// </summary>
        private DateTime m_lastPressKeyTime = DateTime.Now;

        public TaskWordWriteVM()
        {
            //初始化外部依赖项
            tagUrl = $"{Guid.NewGuid()}";
            // Clears this instance's registrations under the same tokens that Dispose clears
            // before the handlers below are registered.
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            Messenger.Default.Unregister<string>(this, "WordWirteViewKeyEvent");

            //绑定事件
            Messenger.Default.Register<string>(this, "WordWirteViewKeyEvent", OnInputEventReceived);
            // Typed characters arrive on WordWirteViewKeyEvent, scores only on this instance's
            // tagUrl, and a FirstPlayAudioMessage on ViewName disposes the instance.
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, OnScoreCallback);
            Messenger.Default.Register<FirstPlayAudioMessage>(this, ViewName, (s) => { Dispose(); });
        }

        /// <summary>
        /// Sets the position counters only; no question is bound and no dialog is built.
        /// </summary>
        public TaskWordWriteVM(int qsIndex, int qsCount) : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
        }

        /// <summary>
        /// Order matters: the view is assigned before BindQsItemInfo writes into its text panel,
        /// and BindQsItemInfo sets QuestionEnglish before GenerateInputHub builds the character
        /// chain from it.
        /// </summary>
        public TaskWordWriteVM(Paper_InfoItem syncQsItem, Exam_Attend_Result_Item historyItem, TaskWordWriteView wordView, ExamQuestionNavigate examQuestionNavigate, int qsCount) : this(examQuestionNavigate.QsIndex, qsCount)
        {
            Messenger.Default.Send(true, "RefreshAnswerResultPage");
            m_questionNavigater = examQuestionNavigate;

            PaperInfoItem = syncQsItem;
            HistoryItem = historyItem;
            // Shown index is one-based: InfoIndex 0 with qsCount 12 displays 1/12.
            SyncTitleIndexStyle = $"{examQuestionNavigate.InfoIndex + 1}/{qsCount}";
            WordWriteView = wordView;
            WordWriteView.ScorePanel.Visibility = Visibility.Hidden;
            ReminderImg = "../Images/启发.png";
            GenerateContentVisibile();
            BindQsItemInfo();
            GenerateDialogVM();
            GenerateInputHub(QuestionEnglish);
        }

        /// <summary>
        /// Reads the static navigator and HistoryItem, so it needs the full constructor to have
        /// run. The previous button hides on the head question, the next text reads 完成 on the last
        /// one, and the next button stays collapsed until a history item exists or OnScoreCallback
        /// shows it.
        /// </summary>
        public void LoadData()
        {
            LastButtonVisible = m_questionNavigater.IsHead ? Visibility.Hidden : Visibility.Visible;
            NextOrCompleteText = IsLatestItem ? "完成" : "下一题";
            NextButtonVisible = HistoryItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void GenerateContentVisibile()
        {
            // Starting state: reminder text, answer and tips hidden, input area shown.
            QuestionEnglishSingleVisible = AnwserVisible = Visibility.Hidden;
            GotAnwserWroungTipsVisible = GotAnwserRightTipsVisible = Visibility.Hidden;
            InputHubVisible = Visibility.Visible;
        }

        private void GenerateDialogVM()
        {
            // Both buttons re-enable the page and hide the dialog; only confirm also disposes this
            // model and sends DoAWork.
            RestartDialog = new SimpleDialogVM()
            {
                TitleText = "小朋友，你确定要重新开始么？",
                DialogConfirmContent = "重新开始",
                DialogCancleContent = "取消",
                ContentList = new List<string>() { "重新开始，当前作业的成绩将被清空，请确认是否需要清空重写。" },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = RestartDialogCancelAction,
                ConfirmAction = RestartDialogConfirmAction
            };
        }
        #endregion

        #region 私有方法
        private void GenerateInputHub(string questionEnglish)
        {
            // Null or empty text leaves CharacterListStack as it was, possibly null, which the
            // input and scoring code checks for.
            if (string.IsNullOrEmpty(questionEnglish)) return;

            // Each character, spaces and punctuation included, gets one entry with an empty typed
            // value and its expected character, linked both ways through LastModel and NextModel.
            // For "hi": entry 0 expects 'h' and its NextModel is entry 1, which expects 'i' and
            // has no NextModel.
            var characterList = new Queue<CharacterModel>();
            var characters = questionEnglish.ToArray();
            for (int i = 0; i < characters.Count(); i++)
            {
                var characterModel = new CharacterModel()
                {
                    Character = string.Empty,
                    CorrectCharacter = characters[i].ToString(),
                    Index = i
                };

                if (characterList.Count() > 0)
                {
                    var lastModel = characterList.Last();
                    characterModel.LastModel = lastModel; lastModel.NextModel = characterModel;
                }

                characterList.Enqueue(characterModel);
            }
            // Setting the property raises CharacterList so the view rebuilds; the first entry then
            // takes focus, which OnInputEventReceived needs before it accepts typing.
            CharacterListStack = characterList;
            if (CharacterListStack.Count() > 0)
            {
                CharacterListStack.Peek().Focused = true;
            }
        }

        private void OnUsercontrolInputEventReceived(string message)
        {
            // Control inputs less than 500 ms after the last accepted one are dropped: with inputs
            // at 0 ms and 300 ms only the first runs, and the next is accepted from 500 ms on.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
                return;
            m_lastPressKeyTime = DateTime.Now;

            // Commands change bound properties, so they run synchronously on the view's
            // dispatcher.
            WordWriteView.Dispatcher.Invoke(() =>
            {
                ExcuteKeyboardInputCommend(message);
            });
        }

        private void ExcuteKeyboardInputCommend(string message)
        {
            // Maps control key combinations to commands. Clear, next and previous run only while
            // the answer or the matching button is visible, so the keys act only where the screen
            // offers that action. Any other string is ignored.
            switch (message)
            {
                case "up":
                    PlayAnwserCommand.Execute(string.Empty);
                    break;
                case "up+down":
                    if (AnwserVisible == Visibility.Visible)
                    {
                        ClearAnwser.Execute(string.Empty);
                    }
                    break;
                case "down+right":
                    if (NextButtonVisible == Visibility.Visible)
                    {
                        NextOneCommand.Execute(string.Empty);
                    }
                    break;
                case "down+left":
                    if (LastButtonVisible == Visibility.Visible)
                    {
                        LastOneCommand.Execute(string.Empty);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Typing is accepted only with a built chain, a focused entry and the input area visible.
        /// Once the last entry is filled no entry keeps focus, so further keys are ignored until
        /// the chain is rebuilt.
        /// </summary>
        private void OnInputEventReceived(string keyBoardKey)
        {
            if (CharacterListStack == null || CharacterListStack.Count <= 0)
                return;

            var focusedItem = CharacterListStack.FirstOrDefault(c => c.Focused);
            if (focusedItem == null)
                return;
            if (InputHubVisible != Visibility.Visible)
                return;

            // deleteChar is handed to the focused entry's BackUp; any other message is taken as
            // the typed character.
            if (keyBoardKey == "deleteChar")
            {
                focusedItem.BackUp();
            }
            else
            {
                // Filling the last entry ends the attempt: after a 100 ms delay the input area
                // hides and UpdateAnswer submits, both on the application dispatcher.
                focusedItem.Character = keyBoardKey;
                if (focusedItem.NextModel == null)
                {
                    focusedItem.Focused = false;
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(100);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            InputHubVisible = Visibility.Hidden;
                            UpdateAnswer();
                        });
                    });
                }
                else
                {
                    // Otherwise focus moves one entry forward.
                    focusedItem.Focused = false;
                    focusedItem.NextModel.Focused = true;
                }
            }
        }

        private void BindQsItemInfo()
        {
            // Resets the playback counters; the total is item_answer_second times 10, so 6 gives
            // 60.
            PlayTime = TxtPlayingTime = 0;
            TotalTime = TxtTotalTime = PaperInfoItem.items[0].item_answer_second * 10;
            _Recording = RecordState.UnRecord;

            // The question text becomes the expected answer, and the audio source is kept for
            // PlayAudio.
            QuestionEnglish = PaperInfoItem.items[0].item_content;

            m_QuestionEnglishAudio= PaperInfoItem.items[0].source_content;

            // Replaces earlier panel content with the plain question text; BindUserAnswerContent
            // later replaces it with the coloured answer.
            WordWriteView.QuestionEnglishTextHub.Children.Clear();
            var textBlock = new TextBlock()
            {
                Text = QuestionEnglish,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallWordSize,
                Margin = new Thickness(0, 0, 6, 0),
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF495760"))
            };
            WordWriteView.QuestionEnglishTextHub.Children.Add(textBlock);

            try
            {
                // item_keyword holds JSON whose desc becomes the Chinese prompt; invalid JSON is
                // logged and leaves QuestionChinese unchanged.
                KeyWordEx keys = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);

                QuestionChinese = keys.desc;
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("解析json失败" + PaperInfoItem.items[0].item_keyword, ex);
            }

            if (!string.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content))
            {
                // Loads the image only when the upper-cased text after the last dot is one of the
                // listed extensions: "pic/a.png" gives PNG and loads, while "abc" has no dot, is
                // compared whole as ABC and is skipped.
                if (new string[] { "BMP", "SVG", "GIF", "PNG", "JPG" }.Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
                {
                    // The relative path is appended to WebApiProxy.Domain3 and resolved through
                    // GetRedirectUrl before the bitmap is built.
                    string strIamgeUri = WebApiProxy.GetRedirectUrl(WebApiProxy.Domain3 + PaperInfoItem.items[0].img_source_content);
                    SyncQsInfoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(strIamgeUri));
                }
            }

            // Without a score message this only replays a stored attempt, if there is one; the
            // question audio then starts after a delay.
            BindUserScoreBox();
            AutoPlayAudio();
        }

        /// <summary>
        /// With a fresh score, the history copy is updated and the current result shown; without
        /// one, a stored attempt is shown if present; with neither, nothing changes. Errors are
        /// logged, not rethrown.
        /// </summary>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            try
            {
                if (curScoreDetail != null)
                {
                    if (HistoryItem != null)
                    {
                        HistoryItem.exam_score = curScoreDetail.ScoreResult.result.overall;
                        HistoryItem.user_answer = GetAnwserString();
                    }

                    BindUserCurScore(curScoreDetail);
                }
                else if (HistoryItem != null)
                {
                    BindUserHistoryScore();
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("测评返回结果,个位数转两位数错误", ex);
            }
        }

        /// <summary>
        /// Switches to the answer view, plays the feedback sound, colours the typed text, records
        /// the result in GlobalUser.SelectExamAttendResult and shows the right or wrong tip.
        /// </summary>
        private void BindUserCurScore(SyncScoreCallbckMessage curScoreDetail)
        {
            QuestionEnglishSingleVisible = Visibility.Hidden;
            InputHubVisible = Visibility.Hidden;
            AnwserVisible = Visibility.Visible;

            PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
            BindUserAnswerContent(GetAnwserString());

            // qs_id of the paper detail whose info list contains this entry's info_id, or null if
            // none matches; it is used only when a new local result is added.
            string qs_id = GlobalUser.SelectPaperInfo.paper_detail?.FirstOrDefault(d => d.info.Exists(i => i.info_id == PaperInfoItem.info_id))?.qs_id;

            // audioUrl is overwritten with the typed text, which then goes into user_answer and
            // the serialized score_result.
            curScoreDetail.ScoreResult.audioUrl = GetAnwserString();

            // Updates the cached result with this item_id if one exists, otherwise adds a new
            // local one.
            var result = GlobalUser.SelectExamAttendResult?.FirstOrDefault(r => r.item_id == PaperInfoItem.items[0].item_id);
            if (result != null)
            {
                result.exam_score = curScoreDetail.ScoreResult.result.overall;
                result.score_result = curScoreDetail.ScoreResult.ToJson();
                result.user_answer = curScoreDetail.ScoreResult.audioUrl;
            }
            else
            {
                SelectedPaperHelper.AddLocalDataToSelectExamAttendResult(curScoreDetail, PaperInfoItem.items[0].item_id, qs_id, 1);
            }

            // Success means the reported overall equals the item's full score exactly; only then
            // does auto-advance start.
            m_anwserSucceed = curScoreDetail.ScoreResult.result.overall == PaperInfoItem.items[0].item_score;
            if (m_anwserSucceed)
            {
                GotAnwserRightTipsVisible = Visibility.Visible;
                GotAnwserWroungTipsVisible = Visibility.Hidden;
                AutoGoon();
            }
            else
            {
                GotAnwserRightTipsVisible = Visibility.Hidden;
                GotAnwserWroungTipsVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Joins typed values in chain order, and unfilled entries add nothing: entries 'c', blank,
        /// 't' give "ct". A null chain gives an empty string.
        /// </summary>
        private string GetAnwserString()
        {
            if (CharacterListStack == null)
                return string.Empty;

            StringBuilder stringBuilder = new StringBuilder();
            foreach (CharacterModel item in CharacterListStack)
            {
                stringBuilder.Append(item.Character);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Waits WaitForFirstPlayAudio on a background thread, then plays on the view's dispatcher
        /// unless Dispose has already cleared the view.
        /// </summary>
        private void AutoPlayAudio()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(WaitForFirstPlayAudio);
                if (WordWriteView == null)
                    return;
                WordWriteView.Dispatcher.Invoke(() =>
                {
                    PlayBestBugle = Visibility.Collapsed;
                    PlayingBestBugle = Visibility.Visible;
                    PlayAudio();
                });
            });
        }

        /// <summary>
        /// Checks AutoGoOn before and after the SucceedSleepMillisecond delay, so turning it off or
        /// disposing during the wait cancels the move, and a failed answer never advances. On
        /// success it disposes and sends an ExamQuestionNavigate, last argument true, on this
        /// model's token.
        /// </summary>
        private void AutoGoon()
        {
            if (AutoGoOn == false)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);

                if (AutoGoOn == false || WordWriteView == null)
                {
                    return;
                }

                if (m_anwserSucceed == false)
                {
                    return;
                }
                WordWriteView.Dispatcher.Invoke(() =>
                {
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, true), "TaskWordWriteVM");
                });
            });
        }

        /// <summary>
        /// Replays a stored attempt: it succeeds when its score equals the item's full score, and
        /// the stored answer is then coloured. Only one tip is set; the other keeps the Hidden
        /// value from GenerateContentVisibile.
        /// </summary>
        private void BindUserHistoryScore()
        {
            if (HistoryItem != null)
            {

                AnwserVisible = Visibility.Visible;
                InputHubVisible = Visibility.Hidden;



                if (HistoryItem.exam_score == PaperInfoItem.items[0].item_score)
                {
                    m_anwserSucceed = true;
                    GotAnwserRightTipsVisible = Visibility.Visible;
                }
                else
                {
                    GotAnwserWroungTipsVisible = Visibility.Visible;
                }
                BindUserAnswerContent(HistoryItem.user_answer);
            }
        }

        /// <summary>
        /// Acts as a toggle: an active recording is stopped and its UI reset first; then a playing
        /// clip is stopped, and only when nothing was playing does the question audio start.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder?.RecordingState == VoiceRecorder.Audio.RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer.Stop();
                RecordingEnable = false;
                RecordPanle =
                   Visibility.Visible;

                StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                PlayingIconEnable = false;
            }
            else if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
                {
                PlayingIconEnable = true;

                PlayAudio1(m_QuestionEnglishAudio, true);
            }
        }

        /// <summary>
        /// 输出音效结束后恢复按钮状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);

            PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }

        /// <summary>
        /// Swaps to the highlighted hint image on hover and back on leave, unless ChineseBgLock is
        /// set.
        /// </summary>
        private void ChineseMouseEnter()
        {
            if (!ChineseBgLock)
                ReminderImg = "../Images/启发rBg.png";
        }

        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock)
                ReminderImg = "../Images/启发.png";
        }

        /// <summary>
        /// The overall score is multiplied by 100 and sorted into bands: under 60 keepgoing, under
        /// 80 ok, under 90 great, otherwise greatjob; 0.85 gives 85 and great.wav. Files are looked
        /// up under Audios in the application base directory.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            string dirPath = "Audios";
            string filePath = string.Empty;
            Score *= 100f;
            if (Score < 60)
            {
                filePath = "keepgoing.wav";
            }
            else if (Score < 80)
            {
                filePath = "ok.wav";
            }
            else if (Score < 90)
            {
                filePath = "great.wav";
            }
            else
            {
                filePath = "greatjob.wav";
            }
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirPath, filePath));

        }

        /// <summary>
        /// Closes the shared dialog and re-enables the page.
        /// </summary>
        private void HelpDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Disposes before sending DoAWork, so this instance no longer receives messages by the
        /// time the restart is handled.
        /// </summary>
        private void RestartDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send(true, "DoAWork");
        }
        private void RestartDialogCancelAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }
        
        public override void BeginExam(ExamFlowType nextFlowType)
        {
            
        }
        #endregion

        /// <summary>
        /// Reached through the tagUrl registration. On the last question with no earlier attempt,
        /// FinishedTask starts on a background thread. The next button is then shown, and the score
        /// is bound and the audio buttons reset on the application dispatcher.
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

            NextButtonVisible = Visibility.Visible;
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindUserScoreBox(msg);
                ResetAudioButtonStatus();
            });
        }

        /// <summary>
        /// 回填用户答题记录
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            // Rebuilds the text panel with one coloured block per typed character, each compared
            // case-insensitively with the question character at the same position. A match shows
            // the question's character in green, and a miss or extra character shows the typed one
            // in red. Question characters past the answer's length are not shown: for "Cat" and
            // "cut", C is green, u red and t green.
            try
            {
                // An empty answer leaves the panel as it was.
                if (string.IsNullOrEmpty(answerText))
                    return;
                var answerChar = answerText.ToArray();
                var questionChar = QuestionEnglish.ToArray();

                WordWriteView.QuestionEnglishTextHub.Children.Clear();

                var wrapPanel = new WrapPanel();
                TextBlock block = new TextBlock();
                var greenBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#98C03F"));
                var redBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8677C"));

                for (int i = 0; i < answerChar.Length; i++)
                {
                    bool isBingo = false;
                    if (!( questionChar.Count() <= i))
                    {
                        isBingo = answerChar[i].ToString().ToLower() == questionChar[i].ToString().ToLower();
                    }
                    block = new TextBlock
                    {
                        Text = isBingo ? questionChar[i].ToString() : answerChar[i].ToString(),
                        Foreground = isBingo ? greenBrush : redBrush,
                        FontSize = FontSizeStrings.BigWordSize
                    };
                    wrapPanel.Children.Add(block);
                }

                WordWriteView.QuestionEnglishTextHub.Children.Add(wrapPanel);

            }
            catch (Exception ex)
            {
                Log4NetHelper.Error(ex);
            }
        }

        /// <summary>
        /// Maps a single digit to its bitmap resource at height 58; any value outside 0 to 9 falls
        /// back to the 0 image.
        /// </summary>
        private Image GetScoreImage(int score)
        {
            Image img = new Image(); img.Height = 58;
            switch (score)
            {
                case 0:
                    img.Source = Properties.Resources._0.ChangeBitmapToImageSource();
                    break;
                case 1:
                    img.Source = Properties.Resources._1.ChangeBitmapToImageSource();
                    break;
                case 2:
                    img.Source = Properties.Resources._2.ChangeBitmapToImageSource();
                    break;
                case 3:
                    img.Source = Properties.Resources._3.ChangeBitmapToImageSource();
                    break;
                case 4:
                    img.Source = Properties.Resources._4.ChangeBitmapToImageSource();
                    break;
                case 5:
                    img.Source = Properties.Resources._5.ChangeBitmapToImageSource();
                    break;
                case 6:
                    img.Source = Properties.Resources._6.ChangeBitmapToImageSource();
                    break;
                case 7:
                    img.Source = Properties.Resources._7.ChangeBitmapToImageSource();
                    break;
                case 8:
                    img.Source = Properties.Resources._8.ChangeBitmapToImageSource();
                    break;
                case 9:
                    img.Source = Properties.Resources._9.ChangeBitmapToImageSource(); break;
                default:
                    img.Source = Properties.Resources._0.ChangeBitmapToImageSource();
                    break;
            }
            return img;

        }

        /// <summary>
        /// Scores the typed text locally and sends it as an ExamScoreNavigateMessage carrying this
        /// instance's tagUrl, the same token under which the constructor registered
        /// OnScoreCallback.
        /// </summary>
        private void UpdateAnswer()
        {
            #region update history
            var paper_ItemInfos = PaperInfoItem.items[0];
            var score = GetAnwserScore(paper_ItemInfos);

            string userAnswer = GetAnwserString();

            // exam_score is the local score from GetAnwserScore, and the expected answer is
            // answers[0].answer_content after ToDBC and Zh2En.
            var PaperAttendInfo = new SubmitRecordModel()
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = paper_ItemInfos.item_id,
                item_score = paper_ItemInfos.item_score,
                exam_score = score,
                user_answer = userAnswer,
                item_answer = ConvertHelper.Zh2En(paper_ItemInfos.answers[0].answer_content.ToDBC()),
                item_answer_type = 3,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = paper_ItemInfos.item_no,
                score_type = PaperScoreType.SingleScore.Value()
            };
            var examScoreNavigateMessage = new ExamScoreNavigateMessage(tagUrl, PaperAttendInfo, _waveFileName, Framework.Engine.EngineQsType.Undefined,Name) { Conversion = 100 };
            Messenger.Default.Send(examScoreNavigateMessage, "ExamScoreNavigateMessage");

            #endregion
        }

        /// <summary>
        /// Gives the full item score only when the whole typed text matches case-insensitively:
        /// "Apple" against "apple" scores full, while "Appl" scores r_poorMark.
        /// </summary>
        private float GetAnwserScore(Paper_ItemsItem paper_ItemsItem)
        {
            if (CharacterListStack == null)
                return r_poorMark;

            var answerText = GetAnwserString();

            if (answerText.ToLower() == QuestionEnglish.ToLower())
            {
                return paper_ItemsItem.item_score;
            }
            return r_poorMark;
        }

        /// <summary>
        /// Declared with new rather than override, so a call through a QsBaseViewModel reference
        /// runs only the base Dispose. Unregisters every handler the constructor added and clears
        /// WordWriteView, which stops the delayed playback and auto-advance tasks, then disposes
        /// the base.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, ViewName);
            Messenger.Default.Unregister<string>(this, "WordWirteViewKeyEvent");
            WordWriteView = null;
            base.Dispose();
        }
    }
}
