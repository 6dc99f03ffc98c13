/*
 * A WPF view model for a spelling exercise that splits the target word into a chain of letter
 * slots and fills them in order from keyboard messages. When the last slot is filled, it scores
 * the answer locally as 100 or 0 and sends it out for scoring, tagged with a per-instance token.
 * The score callback that comes back on that token refreshes the history, shows each letter
 * coloured right or wrong, plays a feedback sound and may move on to the next question. Shared
 * audio and recorder state lives on GlobalUser, so playback here stops whatever else is playing.
 * Dispose must run before navigating away so the instance stops receiving messages.
 */
using MELRERO.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NAudio.Wave;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.Properties;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.View;
using ST.Common;
using ST.Common.Config;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using VoiceRecorder.Audio;
using System.Threading;
using Framework.Engine;
using Framework.Logging;


namespace Plugin.Exam.Qs.ViewModel
{
    public class SyncWordWriteViewModel : QsBaseViewModel
    {
        #region  字段和属性
        public const string ViewName = "SyncWordWriteViewModel";

        /// <summary>
        /// Only items[0] is read. Its item_content is the word to spell, source_content its audio,
        /// item_keyword the JSON holding the Chinese meaning, and answers[0] the reference answer
        /// that is submitted.
        /// </summary>
        public Paper_InfoItem PaperInfoItem;
        /// <summary>
        /// Set by the main constructor and replaced in OnScoreCallback after a successful history
        /// fetch. It is only displayed when no current score message is given.
        /// </summary>
        SyncScoreHistoryItem HistoryItem;
        SyncWordWriteView WordWriteView;
        /// <summary>
        /// Set from the current or historical score. The delayed auto-advance reads it after its
        /// sleep and skips navigation when it is false.
        /// </summary>
        bool m_anwserSucceed;
        /// <summary>
        /// Debounce timestamp for pad commands. It starts at construction time, so a command
        /// arriving within the first 500 ms after construction is dropped.
        /// </summary>
        DateTime m_lastPressKeyTime = DateTime.Now;


        /// <summary>
        /// 外围弹窗
        /// </summary>
        private SimpleDialogVM _DialogVm;
        /// <summary>
        /// Holds whichever dialog is shown. RestartCommand assigns RestartDialog here before making
        /// it visible.
        /// </summary>
        public SimpleDialogVM DialogVm
        {
            get
            {
                return _DialogVm;
            }
            set
            {
                _DialogVm = value;
                RaisePropertyChanged("DialogVm");
            }
        }
        private Visibility _AnwserVisible = Visibility.Hidden;
        /// <summary>
        /// Read through GetVisible, so the result panel reports Hidden while the reminder shows the
        /// English word, whatever value is stored.
        /// </summary>
        public Visibility AnwserVisible
        {
            get
            {
                return GetVisible(_AnwserVisible);
            }
            set
            {
                _AnwserVisible = value;
                RaisePropertyChanged("AnwserVisible");
            }
        }
        private Visibility _GotAnwserRightTipsVisible;
        public Visibility GotAnwserRightTipsVisible
        {
            get
            {
                return GetVisible(_GotAnwserRightTipsVisible);
            }
            set
            {
                _GotAnwserRightTipsVisible = value;
                RaisePropertyChanged("GotAnwserRightTipsVisible");
            }
        }
        private Visibility _GotAnwserWroungTipsVisible;
        public Visibility GotAnwserWroungTipsVisible
        {
            get
            {
                return GetVisible(_GotAnwserWroungTipsVisible);
            }
            set
            {
                _GotAnwserWroungTipsVisible = value;
                RaisePropertyChanged("GotAnwserWroungTipsVisible");
            }
        }
        /// <summary>
        /// Drives the reminder overlay. The getters of the answer, both tip and input-slot
        /// properties depend on it through GetVisible.
        /// </summary>
        private Visibility _QuestionEnglishSingleVisible;
        public Visibility QuestionEnglishSingleVisible
        {
            get
            {
                return _QuestionEnglishSingleVisible;
            }
            // The four dependent properties are re-raised because their getters change with this
            // value even though their own fields do not.
            set
            {
                _QuestionEnglishSingleVisible = value;
                RaisePropertyChanged("QuestionEnglishSingleVisible");
                RaisePropertyChanged("AnwserVisible");
                RaisePropertyChanged("GotAnwserWroungTipsVisible");
                RaisePropertyChanged("GotAnwserRightTipsVisible");
                RaisePropertyChanged("InputHubVisible");
            }
        }
        private Visibility _InputHubVisible;
        public Visibility InputHubVisible
        {
            get
            {
                return GetVisible(_InputHubVisible);
            }
            set
            {
                _InputHubVisible = value;
                RaisePropertyChanged("InputHubVisible");
            }
        }
        /// <summary>
        /// Slots in typing order, head first. Each slot links to its neighbours through LastModel
        /// and NextModel.
        /// </summary>
        private Queue<CharacterModel> _CharacterList;       //输入队列
        /// <summary>
        /// Each read builds a fresh copy of the queue. The bound view therefore sees a new
        /// collection only when CharacterListStack is reassigned and raises this name.
        /// </summary>
        public ObservableCollection<CharacterModel> CharacterList => new ObservableCollection<CharacterModel>(CharacterListStack);
        public Queue<CharacterModel> CharacterListStack
        {
            get
            {
                return _CharacterList;
            }
            set
            {
                _CharacterList = value;
                RaisePropertyChanged("CharacterList");
            }
        }
        private string _QuestionChinese;
        public string QuestionChinese
        {
            get
            {
                return _QuestionChinese;
            }
            set
            {
                _QuestionChinese = value;
                RaisePropertyChanged("QuestionChinese");
            }
        }
        private string _QuestionEnglish;
        public string QuestionEnglish
        {
            get
            {
                return _QuestionEnglish;
            }
            set
            {
                _QuestionEnglish = value;
                RaisePropertyChanged("QuestionEnglish");
            }
        }
        private int _TxtPlayingTime;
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

        private int _TxtTotalTime;
        /// <summary>
        /// Set in BindQsItemInfo to item_answer_second times ten, e.g. 5 gives 50.
        /// </summary>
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
        private string _SyncTitleIndexStyle;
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
        /// Audio source for the word. PlayAudio and PlayFirstAudio do nothing when it is empty.
        /// </summary>
        string m_QuestionEnglishAudio = "";
        private string _TipsForeGround;
        public string TipsForeGround
        {
            get
            {
                return _TipsForeGround;
            }
            set
            {
                _TipsForeGround = value;
                RaisePropertyChanged("TipsForeGround");
            }
        }
        private object _SyncQsInfoImage;
        /// <summary>
        /// 题目图片
        /// </summary>
        public object SyncQsInfoImage
        {
            get { return _SyncQsInfoImage; }
            set { _SyncQsInfoImage = value; RaisePropertyChanged("SyncQsInfoImage"); }
        }
        private object _ReminderImg;
        public object ReminderImg
        {
            get
            {
                return _ReminderImg;
            }
            set
            {
                _ReminderImg = value;
                RaisePropertyChanged("ReminderImg");
            }
        }

        /// <summary>
        /// Score given for any answer that is not an exact, case-insensitive match.
        /// </summary>
        readonly float r_poorMark = 0;
        /// <summary>
        /// Tip colours swapped by ChineseMouseEnter and ChineseMouseLeave. The normal one is also
        /// applied at construction.
        /// </summary>
        string m_normalTipsForeground = "#a6a6a6";
        string m_selectedTipsForeground = "#da4335";
        private bool _ChineseBgLock = false;
        /// <summary>
        /// While true, hovering over the Chinese text leaves the tip colour and reminder image
        /// unchanged.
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
                RaisePropertyChanged("ChineseBgLock");
            }
        }
        private double _FlickerOpacity;
        public double FlickerOpacity
        {
            get
            {
                return _FlickerOpacity;
            }
            set
            {
                _FlickerOpacity = value;
                RaisePropertyChanged("FlickerOpacity");
            }
        }
        private bool _IsPageEnabled = true;
        public bool IsPageEnabled
        {
            get
            {
                return _IsPageEnabled;
            }
            set
            {
                _IsPageEnabled = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }
        #endregion

        #region  私有函数
        /// <summary>
        /// 根据双语界面显隐属性调整其他部分界面动态显隐
        /// </summary>
        /// <param name="visibility">当前View控件要求显隐</param>
        /// <returns>真实view显隐</returns>
        private Visibility GetVisible(Visibility visibility)
        {
            // The reminder view takes the whole area, so every property routed through here hides
            // while it is visible and otherwise returns its own stored value.
            if (QuestionEnglishSingleVisible == Visibility.Visible)
            {
                return Visibility.Hidden;
            }
            else
            {
                return visibility;
            }
        }
        #endregion

        /// <summary>
        /// Backed by a global flag, so the setting carries over to other questions. Each assignment
        /// flips the flag, whatever value is assigned, and turning it on starts the word audio at
        /// once.
        /// </summary>
        public bool AutoPlayAnwser
        {
            get
            {
                return GlobalUser.AutoPlayAnswerAudio;
            }
            set
            {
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

        SimpleDialogVM RestartDialog = new SimpleDialogVM();
        string tagUrl = "";
        public SyncWordWriteViewModel() : base()
        {
            // A GUID makes the token unique per instance, so a score callback sent back on it
            // reaches only the view model that submitted.
            tagUrl = string.Format("SyncEnglishWritePlayBackStop_{0}", Guid.NewGuid());
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ExamSyncEngineAudioEnd_my");
            //单题作答输入左右键命令监视
            Messenger.Default.Unregister<string>(this, AppConfig.SyncQsType.SyncWordWriteQsTypeValue);

            // 注册指令
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, Constants.SyncFirstPlayAudio);

            // Letters and BackUp from the on-screen keyboard arrive as strings under the
            // question-type token.
            Messenger.Default.Register<string>(this, AppConfig.SyncQsType.SyncWordWriteQsTypeValue, OnInputEventReceived);
            // UpdateAnswer passes tagUrl in its submission, and the score result comes back on
            // this registration.
            Messenger.Default.Register<SyncScoreCallbckMessage>(this, tagUrl, OnScoreCallback);
            // An engine audio-end message on this token disposes the instance, removing all of its
            // registrations.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, "ExamSyncEngineAudioEnd_my", message => Dispose());
            // OnSyncFirstPlayAudio only unregisters itself, so this handler consumes at most one
            // message.
            Messenger.Default.Register<FirstPlayAudioMessage>(this, Constants.SyncFirstPlayAudio, OnSyncFirstPlayAudio);

        }
        public SyncWordWriteViewModel(int qsIndex, int qsCount) : this()
        {
            QsIndex = qsIndex;
            QsCount = qsCount;
        }
        /// <summary>
        /// The call order matters. GenerateContentVisibile must run before BindQsItemInfo, whose
        /// history binding would otherwise be overwritten back to the input state, and
        /// GenerateInputHub needs the QuestionEnglish that BindQsItemInfo sets.
        /// </summary>
        public SyncWordWriteViewModel(Paper_InfoItem syncQsItem, SyncScoreHistoryItem historyItem, SyncWordWriteView wordView, int qsIndex, int qsCount) : this(qsIndex, qsCount)
        {
            Messenger.Default.Send(true, ConstantsHelper.BlockHomeChangeActionKey);
            PaperInfoItem = syncQsItem;
            HistoryItem = historyItem;
            // For example, qsIndex 3 and qsCount 10 give "第3题/共10题".
            SyncTitleIndexStyle = string.Format("第{0}题/共{1}题", qsIndex, qsCount);
            WordWriteView = wordView;
            // The score panel stays collapsed. Results are shown through the answer and tip
            // properties instead.
            WordWriteView.ScorePanel.Visibility = Visibility.Collapsed;
            ReminderImg = "/Resources/Flicker_Click.png";
            TipsForeGround = m_normalTipsForeground;
            GenerateContentVisibile();
            BindQsItemInfo();
            GenerateDialogVM();
            GenerateInputHub(QuestionEnglish);
        }
        /// <summary>
        /// 初始化显示状态
        /// </summary>
        private void GenerateContentVisibile()
        {
            // Start in input mode: only the letter slots show.
            QuestionEnglishSingleVisible = Visibility.Hidden;
            AnwserVisible = Visibility.Hidden;
            GotAnwserWroungTipsVisible = GotAnwserRightTipsVisible = Visibility.Hidden;
            InputHubVisible = Visibility.Visible;
        }

        /// <summary>
        /// 外围提示页面VM，退出时确认弹窗
        /// </summary>
        private void GenerateDialogVM()
        {
            // Both actions re-enable the page and close the dialog. Confirm also disposes this
            // instance and returns to the question list.
            RestartDialog = new SimpleDialogVM
            {
                TitleText = "重练本题",//标题
                DialogConfirmContent = "重练",//确认按钮内容
                DialogCancleContent = "返回",//取消按钮内容
                ContentList = new List<string>() { "当前练习项练习未结束，是否确定推出？" },
                CancelButtonVisible = Visibility.Visible,
                CancelAction = RestartDialogCancelAction,
                ConfirmAction = RestartDialogConfirmAction
            };
        }

        /// <summary>
        /// 拆分单词字母，输入队列初始化
        /// </summary>
        /// <param name="questionEnglish"></param>
        private void GenerateInputHub(string questionEnglish)
        {
            // An empty word builds no slots and leaves CharacterListStack as it was (null on the
            // first call), so OnInputEventReceived ignores every key.
            if (string.IsNullOrEmpty(questionEnglish))
            {
                return;
            }
            var characterStack = new Queue<CharacterModel>();

            // Every character becomes a slot, spaces included. For example, "ice cream" gives 9
            // slots, and "cat" gives c, a, t linked both ways with empty Character values.
            var charArray = questionEnglish.ToArray();
            for (var i = 0; i < charArray.Count(); i++)
            {
                var characterModel = new CharacterModel() { Character = string.Empty, CorrectCharacter = charArray[i].ToString(), Index = i };
                if (characterStack.Count() > 0)
                {
                    // Last() walks the queue to find the tail to link to. That is fine for
                    // word-length input.
                    var lastModel = characterStack.Last();
                    characterModel.LastModel = lastModel;
                    lastModel.NextModel = characterModel;
                }
                characterStack.Enqueue(characterModel);
            }
            // Reassigning raises CharacterList, so a rebuilt set of empty slots replaces the old
            // ones in the view.
            CharacterListStack = characterStack;
            if (CharacterListStack.Count > 0)
            {
                // At most one slot is focused at a time; OnInputEventReceived ignores input when
                // none is focused.
                CharacterListStack.Peek().Focused = true;
            }
        }
        /// <summary>
        /// 监听用户控件的Pad键盘事件的发出的单词输入
        /// </summary>
        /// <param name="message"></param>
        void OnUsercontrolInputEventReceived(string message)
        {
            // A command within 500 ms of the last accepted one is dropped without moving the
            // timestamp. After an accepted press at 0 ms, a press at 300 ms is ignored and one at
            // 600 ms is accepted.
            if (m_lastPressKeyTime.AddMilliseconds(500) > DateTime.Now)
            {
                return;
            }
            m_lastPressKeyTime = DateTime.Now;
            // Runs the command on the view's UI thread, synchronously when already on it.
            WordWriteView.Dispatcher.Invoke(new Action(() =>
            {
                ExcuteKeyboardInputCommend(message);
            }));
        }
        /// <summary>
        /// 执行按键命令
        /// </summary>
        /// <param name="message"></param>
        void ExcuteKeyboardInputCommend(string message)
        {
            // These are the pad's navigation commands. Here BackUp clears the whole shown result,
            // while letter-by-letter deletion goes through OnInputEventReceived.
            switch (message)
            {
                case ButtonCommand.Anwser:
                    PlayAnwserCommand.Execute("");
                    break;
                case ButtonCommand.BackUp:
                    // BackUp only restarts the word once a result is showing. During typing it is
                    // handled per slot instead.
                    if (AnwserVisible == Visibility.Visible)
                    {
                        ClearAnwser.Execute("");
                    }
                    break;
                case ButtonCommand.Next:
                    NextOneCommand.Execute("");
                    break;
                case ButtonCommand.Previous:
                    LastOneCommand.Execute("");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Bound by the view for pad buttons and routed through the 500 ms debounce.
        /// </summary>
        public RelayCommand<string> OperationInputCommand => _OperationInputCommand
            ?? (_OperationInputCommand = new RelayCommand<string>(key =>
            {
                OnUsercontrolInputEventReceived(key);
            }));
        private RelayCommand<string> _OperationInputCommand;

        /// <summary>
        /// Swaps the speaker icons to the playing state. PlayAudio then toggles, so pressing during
        /// playback stops it.
        /// </summary>
        public RelayCommand<string> PlayAnwserCommand => _PlayAnwserCommand
           ?? (_PlayAnwserCommand = new RelayCommand<string>(s =>
           {
               PlayBestBugle = Visibility.Collapsed;
               PlayingBestBugle = Visibility.Visible;
               PlayAudio();
           }));
        private RelayCommand<string> _PlayAnwserCommand;

        /// <summary>
        /// Stops auto-advance and shows the restart dialog. The page stays disabled until one of
        /// the dialog's actions re-enables it.
        /// </summary>
        public RelayCommand<string> RestartCommand => _RestartCommand
           ?? (_RestartCommand = new RelayCommand<string>(s =>
           {
               AutoGoOn = false;
               DialogVm = RestartDialog;
               IsPageEnabled = false;
               DialogVm.DialogVisible = Visibility.Visible;
           }));
        private RelayCommand<string> _RestartCommand;

        /// <summary>
        /// Called with false, DealwithAutoGoon never schedules navigation. It only switches
        /// auto-advance off again when this is the last question.
        /// </summary>
        protected override void StartAutoGoOn()
        {
            base.StartAutoGoOn();
            DealwithAutoGoon(false);
        }

        public RelayCommand<string> LastOneCommand => _LastOneCommand
           ?? (_LastOneCommand = new RelayCommand<string>(s =>
           {
               // Index 0 has no previous question. Otherwise the instance is disposed before
               // navigating so it no longer reacts to messages.
               if (CurIndex == 0)
               {
                   return;
               }
               AutoGoOn = false;
               Dispose();
               Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), ConstantsHelper.SyncQuestionNavigate);
           }));
        private RelayCommand<string> _LastOneCommand;

        public RelayCommand<string> NextOneCommand => _NextOneCommand
           ?? (_NextOneCommand = new RelayCommand<string>(s =>
           {
               // Auto-advance is cleared even when the command then returns on the last question.
               AutoGoOn = false;
               if (IsLatestItem)
               {
                   return;
               }
               PlayNextOne();
           }));
        private RelayCommand<string> _NextOneCommand;

        void PlayNextOne()
        {
            Dispose();
            Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, true), ConstantsHelper.SyncQuestionNavigate);
        }

        public RelayCommand<string> OpenList => _OpenList
           ?? (_OpenList = new RelayCommand<string>(s =>
           {
               AutoGoOn = false;
               // Opens the question list without disposing, so this instance keeps its
               // registrations.
               Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, false), "SyncQuestionList");
           }));
        private RelayCommand<string> _OpenList;


        public RelayCommand<string> AnswerReminderCommand => _AnswerReminderCommand
          ?? (_AnswerReminderCommand = new RelayCommand<string>(s =>
          {
              // Plays the word and shows it on a worker thread for ReminderSleepMillisecond.
              // Meanwhile GetVisible hides the slots, tips and result.
              AutoGoOn = false;
              PlayAudio();
              Task.Factory.StartNew(() =>
              {
                  QuestionEnglishSingleVisible = Visibility.Visible;
                  Thread.Sleep(ReminderSleepMillisecond);
                  QuestionEnglishSingleVisible = Visibility.Hidden;
              });
          }));
        private RelayCommand<string> _AnswerReminderCommand;

        public RelayCommand<string> ChineseMouseEnterCommon => _ChineseMouseEnterCommon
         ?? (_ChineseMouseEnterCommon = new RelayCommand<string>(s =>
         {
             ChineseMouseEnter();
         }));
        private RelayCommand<string> _ChineseMouseEnterCommon;

        public RelayCommand<string> ChineseMouseLeaveCommon => _ChineseMouseLeaveCommon
         ?? (_ChineseMouseLeaveCommon = new RelayCommand<string>(s =>
         {
             ChineseMouseLeave();
         }));
        private RelayCommand<string> _ChineseMouseLeaveCommon;

        public RelayCommand<string> ClearAnwser => _ClearAnwser
           ?? (_ClearAnwser = new RelayCommand<string>(s =>
           {
               // Returns to input mode and rebuilds the slots from scratch, which erases every
               // typed letter and puts focus back on the first slot.
               AnwserVisible = Visibility.Hidden;
               InputHubVisible = Visibility.Visible;
               GotAnwserWroungTipsVisible = GotAnwserRightTipsVisible = Visibility.Hidden;

               GenerateInputHub(QuestionEnglish);
           }));
        private RelayCommand<string> _ClearAnwser;

        /// <summary>
        /// Handles one keyboard message. It needs slots, a focused slot and the input view visible,
        /// in that order, and otherwise does nothing.
        /// </summary>
        private void OnInputEventReceived(string keyBoardKey)
        {
            if (CharacterListStack == null || CharacterListStack.Count <= 0)
            {
                return;
            }
            var curFocus = CharacterListStack.FirstOrDefault(c => c.Focused);
            if (curFocus == null)
            {
                return;
            }
            if (InputHubVisible != Visibility.Visible)
            {
                return;
            }

            if (keyBoardKey == ButtonCommand.BackUp)
            {
                // Deletion is delegated to the focused slot.
                curFocus.BackUp();
            }
            else
            {
                // The message string is stored as-is, so GetAnwserString later joins whatever
                // strings arrived.
                curFocus.Character = keyBoardKey;
                // The last slot has been filled. After a 100 ms delay, which lets the last letter
                // render, the slots are hidden and the answer is submitted. The focus leaves the
                // last slot, so a key typed inside that window is ignored and the answer is
                // submitted once.
                if (curFocus.NextModel == null)
                {
                    curFocus.Focused = false;
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(100);
                        // The timer runs on a pool thread, so the view changes and submission are
                        // marshalled to the UI dispatcher.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {

                            InputHubVisible = Visibility.Hidden;
                            UpdateAnswer();

                        }));
                    });
                }
                else
                {
                    // Moving focus one slot along keeps the single-focus rule that
                    // OnInputEventReceived relies on.
                    curFocus.Focused = false;
                    curFocus.NextModel.Focused = true;
                }
            }
        }
        #region Method
        /// <summary>
        /// 绑定输入队列数据
        /// </summary>
        private void BindQsItemInfo()
        {
            // Resets play time and sets the total from item_answer_second. The recording state
            // starts as not recorded.
            this.PlayTime = this.TxtPlayingTime = 0;
            this.TotalTime = this.TxtTotalTime = this.PaperInfoItem.items[0].item_answer_second * 10;
            this._Recording = RecordState.UnRecord;
            // The stored content is trimmed too, so later reads of item_content agree with
            // QuestionEnglish.
            PaperInfoItem.items[0].item_content = PaperInfoItem.items[0].item_content.Trim();
            QuestionEnglish = PaperInfoItem.items[0].item_content.Trim();
            m_QuestionEnglishAudio = PaperInfoItem.items[0].source_content;
            // Shows the plain word in grey until BindUserAnswerContent replaces it with the
            // coloured result.
            WordWriteView.QuestionEnglishTextHub.Children.Clear();
            var singleWord = new TextBlock
            {
                Text = QuestionEnglish,
                TextWrapping = TextWrapping.Wrap,
                FontSize = FontSizeStrings.SmallWordSize,
                Margin = new Thickness(0, 0, 6, 0),
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a6a6a6"))
            };
            WordWriteView.QuestionEnglishTextHub.Children.Add(singleWord);

            try
            {
                // If the keyword JSON does not parse, the error is logged and QuestionChinese
                // keeps its previous value.
                KeyWordEx keyWord = JsonHelper.FromJson<KeyWordEx>(PaperInfoItem.items[0].item_keyword);
                QuestionChinese = keyWord.desc;
            }
            catch (Exception e)
            {
                Log4NetHelper.Error("解析题目中文的desc属性为KeyWordEx对象转换失败，其中item_keyword=" + PaperInfoItem.items[0].item_keyword, e);
            }
            // The text after the last dot is upper-cased and looked up in the list. For example,
            // "pic/word.jpg" yields "JPG" and loads the image, while "pic/word.gif" yields "GIF"
            // and shows none.
            if (!String.IsNullOrEmpty(PaperInfoItem.items[0].img_source_content)
                && "PNG|JPG|JPEG".Contains(PaperInfoItem.items[0].img_source_content.ToUpper().Split(new[] { '.' }).LastOrDefault()))
            {
                // The relative path is prefixed with the server domain and resolved through
                // GetRedirectUrl before being loaded.
                string imageUrl = WebApiProxy.GetRedirectUrl(ServerConfigInfo.DoMain + PaperInfoItem.items[0].img_source_content);
                SyncQsInfoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageUrl));
            }
            // With no score message, this shows the previous attempt when history exists.
            BindUserScoreBox();
            AutoPlayAudio();
        }
        /// <summary>
        /// 绑定用户得分
        /// </summary>
        /// <param name="curScoreDetail"></param>
        private void BindUserScoreBox(SyncScoreCallbckMessage curScoreDetail = null)
        {
            // A current score message takes precedence over history. Failures are logged so they
            // do not abort the constructor or the callback.
            try
            {
                if (curScoreDetail != null)
                {
                    BindUserCurScore(curScoreDetail);
                }
                else if (HistoryItem != null)
                {
                    BindUserHistoryScore();
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("BindUserScoreBox : ", ex);
            }
        }

        private void BindUserCurScore(SyncScoreCallbckMessage curScoreDetail)
        {
            // Switches to result mode. The reminder and slots are hidden and the answer panel is
            // shown.
            QuestionEnglishSingleVisible = Visibility.Hidden;
            InputHubVisible = Visibility.Hidden;
            AnwserVisible = Visibility.Visible;
            PlayScoreAudio(curScoreDetail.ScoreResult.result.overall);
            // The result is rebuilt from the letters still in the slots, not from the submitted
            // copy.
            BindUserAnswerContent(GetAnwserString());
            // Only an exact overall of 100 counts as correct. For example, 99.5 shows the wrong
            // tip and never auto-advances.
            m_anwserSucceed = curScoreDetail.ScoreResult.result.overall == 100f;

            if (m_anwserSucceed)
            {
                GotAnwserRightTipsVisible = Visibility.Visible;
                GotAnwserWroungTipsVisible = Visibility.Hidden;
                // Passing true lets DealwithAutoGoon schedule the delayed move to the next
                // question.
                DealwithAutoGoon(true);
            }
            else
            {
                GotAnwserRightTipsVisible = Visibility.Hidden;
                GotAnwserWroungTipsVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Concatenates slot characters in queue order, and empty slots add nothing. Slots "c", "a"
        /// and "" give "ca".
        /// </summary>
        private string GetAnwserString()
        {
            if (CharacterListStack == null)
            {
                return string.Empty;
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var item in CharacterListStack)
                {
                    stringBuilder.Append(item.Character);
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The flag is checked before and after the WaitForFirstPlayAudio delay, so switching
        /// auto-play off during the wait cancels the playback.
        /// </summary>
        private void AutoPlayAudio()
        {
            if (!AutoPlayAnwser)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(WaitForFirstPlayAudio);// 作答有延迟提醒
                if (!AutoPlayAnwser)
                {
                    return;
                }
                WordWriteView.Dispatcher.Invoke(new Action(() =>
                {
                    this.PlayBestBugle = Visibility.Collapsed;
                    PlayingBestBugle = Visibility.Visible;
                    PlayAudio();
                }));
            });
        }

        /// <summary>
        /// The guards run in order: no auto-advance means do nothing, the last item switches it
        /// off, and a call with false stops there.
        /// </summary>
        private void DealwithAutoGoon(bool isFromAuto)
        {
            if (!AutoGoOn)
            {
                return;
            }
            if (IsLatestItem)
            {
                AutoGoOn = false;
                return;
            }
            if (!isFromAuto)
            {
                return;
            }
            // After SucceedSleepMillisecond both flags are checked again, so pressing Restart,
            // Next or Previous during the wait cancels the move.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(SucceedSleepMillisecond);// 作答有延迟提醒
                if (!AutoGoOn)
                {
                    return;
                }
                if (!m_anwserSucceed)
                {
                    return;
                }
                WordWriteView.Dispatcher.Invoke(new Action(() =>
                {
                    Dispose();
                    Messenger.Default.Send(new ExamQuestionNavigate(0, 0, 0, true), ConstantsHelper.SyncQuestionNavigate);
                }));
            });
        }

        /// <summary>
        /// 绑定用户历史得分
        /// </summary>
        private void BindUserHistoryScore()
        {
            // Shows the last recorded attempt. A score of 100 or more shows the right tip, and
            // anything lower shows the wrong tip.
            if (HistoryItem.last != null)
            {
                AnwserVisible = Visibility.Visible;
                InputHubVisible = Visibility.Hidden;
                if (HistoryItem.last.exam_score >= 100)
                {
                    m_anwserSucceed = true;
                    GotAnwserRightTipsVisible = Visibility.Visible;
                }
                else
                {
                    GotAnwserWroungTipsVisible = Visibility.Visible;
                }
                // The stored user_answer is compared letter by letter with QuestionEnglish.
                BindUserAnswerContent(HistoryItem.last.user_answer);
            }
        }
        /// <summary>
        /// Stops any running recording first and resets its timer and panels. Then it toggles: if
        /// anything is playing it is stopped and cleared, otherwise the word audio starts.
        /// </summary>
        private void PlayAudio()
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                GlobalUser.WavePlayer?.Stop();
                GlobalUser.WavePlayer = null;
                this.PlayingIconEnable = false;
            }
            else if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                this.PlayingIconEnable = true;//播放时候的运动图标
                PlayAudio1(m_QuestionEnglishAudio, bFromParent: true);
            }
        }

        /// <summary>
        /// When playback ends, the speaker icon returns to its idle state.
        /// </summary>
        protected override void OnPlaybackStopped1(object sender, StoppedEventArgs e)
        {
            base.OnPlaybackStopped1(sender, e);
            this.PlayBestBugle = Visibility.Visible;
            PlayingBestBugle = Visibility.Collapsed;
        }

        private void ChineseMouseEnter()
        {
            if (!ChineseBgLock)
            {
                TipsForeGround = m_selectedTipsForeground;
                ReminderImg = "/Resources/Flicker_On.png";
            }
        }

        private void ChineseMouseLeave()
        {
            if (!ChineseBgLock)
            {
                TipsForeGround = m_normalTipsForeground;
                ReminderImg = "/Resources/Flicker_Click.png";
            }
        }

        /// <summary>
        /// The thresholds are checked from low to high. For example, 59.9 plays the poor sound, 75
        /// the normal one, 85 the good one and 90 the great one.
        /// </summary>
        private void PlayScoreAudio(float Score)
        {
            //< 60分 播放评分较低的声音提示，60-80分 播 放 一 般情况的声音提示，80-90分 播放良好的声音提示，90分以上播放优秀的声音提示。
            string audioPath = string.Empty;
            if (Score < 60)
            {
                audioPath = "sync/Poor_Score.mp3";
            }
            else if (Score < 80)
            {
                audioPath = "sync/Normal_Score.mp3";
            }
            else if (Score < 90)
            {
                audioPath = "sync/Good_Score.mp3";
            }
            else
            {
                audioPath = "sync/Great_Score.mp3";
            }
            // The sound file is resolved under the Resources folder of the application base
            // directory.
            PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", audioPath));
        }

        /// <summary>
        /// Closes the dialog and re-enables the page without disposing or navigating.
        /// </summary>
        void HelpDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Disposes before sending so this instance is unregistered when the list is shown.
        /// </summary>
        void RestartDialogConfirmAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
            Dispose();
            Messenger.Default.Send(true, "GoToSyncQuestionExamList");
        }

        void RestartDialogCancelAction()
        {
            IsPageEnabled = true;
            DialogVm.DialogVisible = Visibility.Hidden;
        }
        public override void BeginExam(ExamFlowType nextFlowType)
        {
        }

        /// <summary>
        /// Fetches the history synchronously on the calling thread before touching the UI. A failed
        /// request or a parse error leaves HistoryItem unchanged.
        /// </summary>
        public override void OnScoreCallback(SyncScoreCallbckMessage msg)
        {
            var historyRequest = new HistoryItemModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = PaperInfoItem.items[0].item_id,
                token = GlobalUser.USER.Token
            };
            var historyResponse = WebApiProxy.GetHtmlRespInfo(historyRequest, ApiType.GetHisScoreInfo);
            try
            {
                if (historyResponse?.retCode == 0)
                {
                    this.HistoryItem = JsonHelper.FromJson<SyncScoreHistoryItem>(historyResponse.retData);
                }
            }
            catch (Exception e)
            {
                Log4NetHelper.Error("解析SyncScoreHistoryItem失败=", e);
            }

            // Binding must run on the UI dispatcher because it builds WPF elements and plays
            // audio.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindUserScoreBox(msg);
                ResetAudioButtonStatus();
            }));
        }

        /// <summary>
        /// 输出正确或者错误的答案视图，根据输入队列中输入单词和标准答案进行比较
        /// </summary>
        /// <param name="answerText"></param>
        private void BindUserAnswerContent(string answerText)
        {
            // Empty input returns early and leaves the previous display in place. Otherwise the
            // display is rebuilt letter by letter.
            try
            {
                if (string.IsNullOrEmpty(answerText))
                {
                    return;
                }
                var userChar = answerText.ToArray();
                var correctChar = QuestionEnglish.ToArray();
                WordWriteView.QuestionEnglishTextHub.Children.Clear();

                var contentPanel = new WrapPanel();
                TextBlock singleWord = new TextBlock();
                var correctBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5ac324"));
                var wroungBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f08a26"));
                // Positions are compared case-insensitively, one character at a time. For the
                // expected "Cat" and the typed "cot", it shows "C" matched, "o" unmatched and "t"
                // matched.
                for (int i = 0; i < userChar.Length; i++)
                {
                    bool isMatch = false;
                    // Typed characters beyond the expected length have nothing to compare against
                    // and show as unmatched.
                    if (correctChar.Count() > i)
                    {
                        isMatch = userChar[i].ToString().ToLower() == correctChar[i].ToString().ToLower();
                    }
                    singleWord = new TextBlock
                    {
                        Text = isMatch ? correctChar[i].ToString() : userChar[i].ToString(),
                        Foreground = isMatch ? correctBrush : wroungBrush,
                        FontSize = FontSizeStrings.BigWordSize
                    };
                    contentPanel.Children.Add(singleWord);
                }
                WordWriteView.QuestionEnglishTextHub.Children.Add(contentPanel);
            }
            catch (Exception e)
            {
                Log4NetHelper.Error(e);
            }
        }


        /// <summary>
        /// 用户得分条
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        private Image GetScoreImage(int score)
        {
            // Maps a single digit 0 to 9 to its resource image at height 58. Any other value shows
            // the image for 0.
            var scoreImage = new Image();
            scoreImage.Height = 58;
            switch (score)
            {
                case 0:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._0);
                    break;
                case 1:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._1);
                    break;
                case 2:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._2);
                    break;
                case 3:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._3);
                    break;
                case 4:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._4);
                    break;
                case 5:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._5);
                    break;
                case 6:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._6);
                    break;
                case 7:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._7);
                    break;
                case 8:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._8);
                    break;
                case 9:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._9);
                    break;
                default:
                    scoreImage.Source = ConvertHelper.ChangeBitmapToImageSource(Resources._0);
                    break;
            }
            return scoreImage;
        }
        /// <summary>
        /// 存储用户作答结果
        /// </summary>
        private void UpdateAnswer()
        {
            // Builds the submission from the first item: a maximum of 100, the local
            // all-or-nothing score and the joined slot letters.
            var itemOne = PaperInfoItem.items[0];
            var score = GetAnwserScore();
            var userAnwser = GetAnwserString();
            var msg = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = itemOne.item_id,
                item_score = 100,
                exam_score = score,
                user_answer = userAnwser,
                item_answer = itemOne.answers[0].answer_content.ToDBC().Zh2En(),
                item_answer_type = 3,
                qs_id = PaperInfoItem.qs_id,
                qs_type = PaperInfoItem.qs_type.ToString(),
                item_no = itemOne.item_no,
                score_type = 2
            };

            // tagUrl routes the scoring result back to this instance's OnScoreCallback. The base
            // class's wave file name goes along with it.
            ExamScoreNavigateMessage message = new ExamScoreNavigateMessage(tagUrl, msg, this._waveFileName, EngineQsType.WordWrite);
            Messenger.Default.Send(message, ConstantsHelper.ExamScoreInfo);
        }

        /// <summary>
        /// All or nothing. Missing slots or any difference other than letter case gives r_poorMark.
        /// </summary>
        private float GetAnwserScore()
        {
            if (CharacterListStack == null)
            {
                return r_poorMark;
            }
            var answerText = GetAnwserString();
            // For example, "apple" against "Apple" scores 100, while "aple" scores 0.
            if (answerText.ToLower() == QuestionEnglish.ToLower())
            {
                return 100f;
            }
            return r_poorMark;
        }

        private void OnSyncFirstPlayAudio(FirstPlayAudioMessage message)
        {
            // Removes this handler, so only the first message on this token is consumed.
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, Constants.SyncFirstPlayAudio);
        }

        /// <summary>
        /// Stops any recording as PlayAudio does, then stops current playback. For question index 0
        /// it stops there, and otherwise it starts the word audio.
        /// </summary>
        private void PlayFirstAudio(string AudioStr)
        {
            if (GlobalUser.Recorder?.RecordingState == RecordingState.Recording)
            {
                GlobalUser.Recorder?.Stop();
                GlobalUser.Recorder = null;
                TxtPlayingTime = PlayTime = 0;
                _dTimer.Stop();
                RecordingEnable = false;
                RecordPanle = Visibility.Visible;
                StopRecordPanle = Visibility.Collapsed;
            }
            if (GlobalUser.WavePlayer?.PlaybackState == PlaybackState.Playing)
            {
                if (QsIndex == 0)
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    this.PlayingIconEnable = false;
                    return;
                }
                else
                {
                    GlobalUser.WavePlayer?.Stop();
                    GlobalUser.WavePlayer = null;
                    this.PlayingIconEnable = false;
                }
            }

            if (!string.IsNullOrEmpty(m_QuestionEnglishAudio))
            {
                PlayAudio1(m_QuestionEnglishAudio, bFromParent: true);
                this.PlayingIconEnable = true;
            }
        }

        /// <summary>
        /// Declared with new, so it runs only when called through this type. It removes every
        /// registration the constructors made, so a navigated-away instance ignores keys and score
        /// callbacks, then calls the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this);
            Messenger.Default.Unregister<SyncScoreCallbckMessage>(this, tagUrl);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, Constants.SyncFirstPlayAudio);
            Messenger.Default.Unregister<string>(this, AppConfig.SyncQsType.SyncWordWriteQsTypeValue);
            Messenger.Default.Unregister<FirstPlayAudioMessage>(this, "ExamSyncEngineAudioEnd_my");
            base.Dispose();
        }

        #endregion
    }

}
