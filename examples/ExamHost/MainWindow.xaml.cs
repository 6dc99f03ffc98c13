/*
 * Runs a sample paper through the question pages. The constructor reads SamplePaper.json from
 * beside the executable, fills GlobalUser with fixed sample values and builds one list entry per
 * question, or per paragraph for the first question. Open first releases the current page through
 * _disposeCurrent, then builds the view and view model chosen by the entry's kind and records them
 * in _current, _vm and _disposeCurrent. Pages talk back only through Messenger tokens registered
 * once in RegisterMessages. Their handlers are posted to the dispatcher and become Open(_current ±
 * 1), ShowList, Restart or popup handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Framework.Logging;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs;
using Plugin.Exam.Qs.Common;
using Plugin.Exam.Qs.HomWork.PhoneticLearn;
using Plugin.Exam.Qs.HomWork.Pred;
using Plugin.Exam.Qs.HomWork.ReadTheText;
using Plugin.Exam.Qs.HomWork.ReciteTheText;
using Plugin.Exam.Qs.HomWork.ReciteWord;
using Plugin.Exam.Qs.HomWork.SoundMark;
using Plugin.Exam.Qs.HomWork.WordRead;
using Plugin.Exam.Qs.HomWork.WordWrite;
using Plugin.Exam.Qs.UtilityModels;
using Plugin.Exam.Qs.View;
using Plugin.Exam.Qs.View.TransLatePopup;
using Plugin.Exam.Qs.ViewModel;
using ST.Common;
using ST.Common.Config;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;

namespace ExamHost
{
    /// <summary>
    /// 宿主主窗口：由示例试卷设置 GlobalUser，列出题目，按各页面的构造方式打开题目，
    /// 并应答页面发出的导航、重做、弹窗、进度和完成消息（评分见 ScoreService）。
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 列表中的一项：题目、打开它的页面（qs_type）和朗读课文的段落
        /// </summary>
        private class Entry
        {
            /// <summary>
            /// The qs_type that selects the page in Open's switch; for a paragraph entry it comes
            /// from the paragraph's start entry, not from the question.
            /// </summary>
            public string Kind { get; set; }
            public Paper_DetailItem Detail { get; set; }
            /// <summary>
            /// Set only for entries of the first question; the ReadTheText and TaskReadTheText
            /// cases read it and need it to be non-null.
            /// </summary>
            public InfoParagraph Paragraph { get; set; }
            /// <summary>
            /// Already carries the 1-based list number and the kind, added by Add.
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// Returns Title, so an entry rendered as plain text shows its numbered title.
            /// </summary>
            public override string ToString()
            {
                return Title;
            }
        }

        /// <summary>
        /// Filled once in the constructor and not changed afterwards; an entry's index here is the
        /// value that _current and navigation use.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();
        private readonly ScoreService _scoreService;
        /// <summary>
        /// Index of the last opened entry, or -1 before any page is opened. ShowList does not reset
        /// it, so previous and next keep counting from the last page.
        /// </summary>
        private int _current = -1;
        /// <summary>
        /// The open page's view model, or null between pages. Progress and next-page messages are
        /// compared with it by reference, so messages from a released page are ignored.
        /// </summary>
        private QsBaseViewModel _vm;
        /// <summary>
        /// Releases the open page: exam pages call CleanUp and then Dispose, and practice pages
        /// send their own release message.
        /// </summary>
        private Action _disposeCurrent;
        /// <summary>
        /// At most one popup is open at a time; ShowPopup closes the previous one before storing a
        /// new one.
        /// </summary>
        private MisPopupModelBase _popup;
        private Window _popupWindow;
        /// <summary>
        /// True only while Restart reopens the page, so SyncHistory hands back an empty history
        /// without calling the server.
        /// </summary>
        private bool _restarting;

        public MainWindow()
        {
            InitializeComponent();
            // A missing or unreadable sample file throws here, in the constructor, before any
            // entry exists.
            var paper = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SamplePaper.json")).FromJson<PaperInfo>();
            // GlobalUser must be filled before any page is built, because the pages and
            // TaskHistory read from it.
            SetUpUser(paper);
            ListEntries(paper);
            QuestionList.ItemsSource = _entries;
            _scoreService = new ScoreService(Status);
            // Registered last, after the list and the score service exist, so no message can reach
            // a half-built window.
            RegisterMessages();
        }

        /// <summary>
        /// SelectPaperInfo is the same paper object the list is built from. SelectExamAttendResult
        /// starts empty, so task pages first open without earlier results, and Restart removes
        /// entries from this list.
        /// </summary>
        private static void SetUpUser(PaperInfo paper)
        {
            GlobalUser.USER = new UserInfo { Token = "sample-token" };
            GlobalUser.AttendPaperItemId = "sample-attend";
            GlobalUser.SelectPaperInfo = paper;
            GlobalUser.SelectPaperName = "SamplePaper";
            GlobalUser.SelectPaperNumber = "001";
            GlobalUser.SelectExamAttendResult = new List<Exam_Attend_Result_Item>();
            GlobalUser.DoAnswer = true;
            GlobalUser.AutoGoOn = false;
            GlobalUser.AutoPlayAnswerAudio = true;
            GlobalUser.ShowChineseTip = true;
            GlobalUser.ShowNoReadNameTip = true;
            GlobalUser.TIP_LISTENING = "请听录音";
            GlobalUser.TIP_THINKING = "请准备";
            GlobalUser.TIP_ANSWERING = "请作答";
            GlobalUser.InfoContentImgTypes = "JPG,JPEG,PNG,GIF,BMP";
            GlobalUser.QNA_RESOURCE = "files/";
            GlobalUser.QsTypeName = "下一题";
            GlobalUser.QsTypeNameWhenLast = "完成";
        }

        /// <summary>
        /// 每道题一项，qs_type 是打开它的页面。朗读课文的两个页面都从 paper_detail[0] 读课文，
        /// 所以第一题按段落分项：带音频的条目开始一段，段首条目的 qs_type 是该段的页面。
        /// </summary>
        private void ListEntries(PaperInfo paper)
        {
            // The first question is recognised by reference against paper_detail[0]; every other
            // question gets exactly one entry.
            foreach (var detail in paper.paper_detail)
            {
                if (detail != paper.paper_detail[0])
                {
                    Add(detail.qs_type, detail, null, detail.qs_title);
                    continue;
                }
                // OrderBy is stable, so entries with equal info_sort keep their JSON order.
                var infos = detail.info.OrderBy(i => i.info_sort).ToList();
                // Only entries with audio start a paragraph. If the first question has none, it
                // gets no entry at all, and entries before the first audio belong to no paragraph.
                var starts = infos.Where(i => !string.IsNullOrEmpty(i.source_content)).ToList();
                for (int n = 0; n < starts.Count; n++)
                {
                    // Takes the start entry plus the entries after it until the next one with
                    // audio. For example, sorted entries A(audio), B, C(audio), D give paragraphs
                    // [A, B] and [C, D].
                    var part = infos.Skip(infos.IndexOf(starts[n]))
                        .TakeWhile((i, k) => k == 0 || string.IsNullOrEmpty(i.source_content)).ToList();
                    // Each entry in the part needs at least one item with at least one answer,
                    // because items[0] and answers[0] throw otherwise. For example, answer seconds
                    // 20 and 15 give group_duration "35", and the answers are joined with single
                    // spaces.
                    var paragraph = new InfoParagraph
                    {
                        group_id = starts[n].info_id,
                        group_duration = part.Sum(i => i.items[0].item_answer_second).ToString(),
                        source_content = starts[n].source_content,
                        answer_content = string.Join(" ", part.Select(i => i.items[0].answers[0].answer_content)),
                        item = part,
                        qs_id = detail.qs_id,
                        qs_type = detail.qs_type
                    };
                    // Paragraphs are numbered from 1 in the title, for example "Title（第2段）" for n
                    // = 1.
                    Add(starts[n].qs_type, detail, paragraph, string.Format("{0}（第{1}段）", detail.qs_title, n + 1));
                }
            }
        }

        private void Add(string kind, Paper_DetailItem detail, InfoParagraph paragraph, string title)
        {
            // Numbering uses the count before the add, so titles run 1..N in the order the entries
            // are added, as in "3. Title  [ReadWord]".
            _entries.Add(new Entry
            {
                Kind = kind,
                Detail = detail,
                Paragraph = paragraph,
                Title = string.Format("{0}. {1}  [{2}]", _entries.Count + 1, title, kind)
            });
        }

        /// <summary>
        /// 打开第 index 项（超出范围时回到列表）：先让旧页面释放，再建新的页面和视图模型
        /// </summary>
        private void Open(int index)
        {
            // The old page is released even when the index is out of range, so moving past either
            // end still closes it before the list shows.
            CloseCurrent();
            // Previous from the first entry (-1), next from the last entry (Count), and a failed
            // IndexOf in OnOpenClick all land here.
            if (index < 0 || index >= _entries.Count)
            {
                ShowList();
                return;
            }
            // Set only for a valid index, so returning to the list keeps the last position.
            _current = index;
            var e = _entries[index];
            // 练习页面（Sync*）和单词朗读（TaskWord）的题号从 1 开始（1 为第一题，count 为最后一题）；
            // 其余页面从 0 开始（基类的 CurIndex、IsLatestItem 与 ExamQuestionNavigate 的位置）
            int pos = index + 1, count = _entries.Count;
            var nav = new ExamQuestionNavigate(index, index, index);
            // The question's first entry by info_sort feeds every page except the paragraph pages;
            // First throws if the question has no info.
            var info = e.Detail.info.OrderBy(i => i.info_sort).First();
            // The first item's id keys both the server history and the local result lookup for
            // those pages.
            string itemId = info.items[0].item_id;
            // One empty message instance is shared by this page's release action and its opening
            // sends.
            var first = new FirstPlayAudioMessage(string.Empty);
            ListPanel.Visibility = Visibility.Collapsed;
            Screen.Visibility = Visibility.Visible;
            TitleText.Text = e.Title;
            // Any kind not listed here falls to default.
            switch (e.Kind)
            {
                // 考试题：构造即开始播放，所以页面先显示；跳过按钮每题新建
                case "Spoken1902":
                    // Spoken1902 also receives the view's SubChoiceQsContent; the skip button is
                    // the one OpenExam has just placed in SkipSlot.
                    OpenExam(new Spoken1902View(), (v, b) => new Spoken1902ViewModel(v.SubChoiceQsContent, e.Detail, b, index, 0));
                    break;
                case "ReadSentence":
                    OpenExam(new ReadSentenceView(), (v, b) => new ReadSentenceViewModel(e.Detail, b, index, 0, null));
                    break;
                case "SpokenRightAnswer":
                    OpenExam(new SpokenRightAnswerView(), (v, b) => new SpokenRightAnswerViewModel(e.Detail, b, index, 0, null));
                    break;
                case "SpokenOesy":
                    OpenExam(new SpokenOesyView(), (v, b) => new SpokenOesyViewModel(e.Detail, b, index, 0, null));
                    break;
                case "ReadWord":
                    OpenExam(new ReadWordView(), (v, b) => new ReadWordViewModel(e.Detail, b, index, 0, null));
                    break;
                // 练习（Sync*）取服务器上的历史，作业（Task*）取 SelectExamAttendResult 中的记录并 LoadData()
                case "ReadTheText":
                {
                    var view = new ReadTheTextView();
                    // The history is keyed by group_id, which is the info_id of the paragraph's
                    // start entry.
                    OpenPractice(view, new ReadTheTextViewModel(e.Paragraph, SyncHistory(e.Paragraph.group_id), view, pos, count),
                        () => Messenger.Default.Send(string.Empty, "ReadTheTextViewModel"));
                    break;
                }
                case "TaskReadTheText":
                {
                    var view = new TaskReadTheTextView();
                    // LoadData runs before OpenPractice, so the task page has its data before its
                    // DataContext is set.
                    var vm = new TaskReadTheTextVM(e.Paragraph, TaskHistory(e.Detail, e.Paragraph.group_id), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(string.Empty, "UnLoadNaviagteControlMessage"));
                    break;
                }
                case "ReciteTheText":
                {
                    var view = new ReciteTheTextView();
                    var vm = new ReciteTheTextVM(info, SyncHistory(itemId), view, pos, count);
                    // This page is released on its own ReleasePageToken, so the closure keeps vm
                    // to read the token at release time.
                    OpenPractice(view, vm, () => Messenger.Default.Send(string.Empty, vm.ReleasePageToken));
                    break;
                }
                case "TaskReciteTheText":
                {
                    var view = new TaskReciteTheTextView();
                    var vm = new TaskReciteTheTextVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(string.Empty, "FirstPlayChangeIndexMessageAction"));
                    break;
                }
                case "TaskWord":
                {
                    var view = new TaskWordView();
                    var vm = new TaskWordVM(info, TaskHistory(e.Detail, itemId), view, pos, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, TaskWordVM.ViewName));
                    // Sent after the view is in place, on the page's auto-play token.
                    Messenger.Default.Send(first, "AutoPlayAudio_" + TaskWordVM.ViewName);
                    break;
                }
                case "TaskReciteWord":
                {
                    var view = new TaskReciteWordView();
                    var vm = new TaskReciteWordVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, TaskReciteWordVM.ViewName));
                    break;
                }
                case "SyncReciteWord":
                {
                    var view = new SyncReciteWordView();
                    OpenPractice(view, new SyncReciteWordViewModel(info, SyncHistory(itemId), view, pos, count),
                        () => Messenger.Default.Send(first, MessageTokens.ReleasePageToken));
                    break;
                }
                case "TaskSoundMark":
                {
                    var view = new TaskSoundMarkView();
                    var vm = new TaskSoundMarkVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, "playbest"));
                    break;
                }
                case "SyncSoundMark":
                {
                    var view = new SyncSoundMarkView();
                    OpenPractice(view, new SyncSoundMarkViewModel(info, SyncHistory(itemId), view, pos, count),
                        () => Messenger.Default.Send(first, CustomProductMsgTag.CloseCustomPageMsg));
                    break;
                }
                case "TaskPhoneticLearn":
                {
                    var view = new TaskPhoneticLearnView();
                    var vm = new TaskPhoneticLearnVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, MessageToken.ReleasePage));
                    // Sent after OpenPractice, once the page is shown and is the current _vm.
                    Messenger.Default.Send(first, MessageToken.PlayHomeworkFirstAudio);
                    break;
                }
                case "SyncPhoneticLearn":
                {
                    var view = new SyncPhoneticLearnView();
                    OpenPractice(view, new SyncPhoneticLearnViewVM(info, SyncHistory(itemId), view, pos, count),
                        () => Messenger.Default.Send(first, "FirstPlayAudioMessage"));
                    // Sent at opening, after the view is in place.
                    Messenger.Default.Send(first, "NetPlayBackStopMessage");
                    break;
                }
                case "TaskPred":
                {
                    var view = new TaskPredView();
                    var vm = new TaskPredViewVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, QsBaseViewModel.FirstPlayAudioModelTarget));
                    // The opening send uses the _Self target, while the release action uses the
                    // plain target.
                    Messenger.Default.Send(first, QsBaseViewModel.FirstPlayAudioModelTarget_Self);
                    break;
                }
                case "TaskWordWrite":
                {
                    var view = new TaskWordWriteView();
                    var vm = new TaskWordWriteVM(info, TaskHistory(e.Detail, itemId), view, nav, count);
                    vm.LoadData();
                    OpenPractice(view, vm, () => Messenger.Default.Send(first, TaskWordWriteVM.ViewName));
                    break;
                }
                case "SyncWordWrite":
                {
                    var view = new SyncWordWriteView();
                    OpenPractice(view, new SyncWordWriteViewModel(info, SyncHistory(itemId), view, pos, count),
                        () => Messenger.Default.Send(first, "ExamSyncEngineAudioEnd_my"));
                    break;
                }
                // _current already points at this entry, so previous and next from the list still
                // count from it.
                default:
                    Status("未知的题型：" + e.Kind);
                    ShowList();
                    break;
            }
        }

        /// <summary>
        /// The view is shown before the view model is built, because these pages start playing as
        /// soon as they are constructed; the DataContext is set last.
        /// </summary>
        private void OpenExam<TView>(TView view, Func<TView, Button, QsBaseViewModel> create) where TView : FrameworkElement
        {
            Screen.Content = view;
            // A new skip button for each question, so no handlers from an earlier page stay
            // attached to it.
            var skip = new Button { Content = "跳过", Padding = new Thickness(8, 2, 8, 2) };
            SkipSlot.Content = skip;
            var vm = create(view, skip);
            _vm = vm;
            _disposeCurrent = () => { vm.CleanUp(); vm.Dispose(); };
            view.DataContext = vm;
        }

        /// <summary>
        /// Unlike OpenExam, the view model is already built and loaded when the view is shown.
        /// </summary>
        private void OpenPractice(FrameworkElement view, QsBaseViewModel vm, Action dispose)
        {
            _vm = vm;
            _disposeCurrent = dispose;
            view.DataContext = vm;
            Screen.Content = view;
        }

        /// <summary>
        /// 练习页面的历史：服务器上该作答的最好和最近一次（没有时为空记录）
        /// </summary>
        private SyncScoreHistoryItem SyncHistory(string itemId)
        {
            // During a restart the server is not asked, and the page opens as if it had no
            // history.
            if (_restarting)
            {
                return new SyncScoreHistoryItem();
            }
            var resp = WebApiProxy.GetHtmlRespInfo(new HistoryItemModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = itemId,
                token = GlobalUser.USER.Token
            }, ApiType.CommitScoreHistory);
            // A non-zero retCode, missing data or a null parse all become an empty item, so this
            // method does not return null.
            return (resp.retCode == 0 && resp.retData != null ? resp.retData.FromJson<SyncScoreHistoryItem>() : null) ?? new SyncScoreHistoryItem();
        }

        /// <summary>
        /// 作业页面的历史：本次作答中已有的结果
        /// </summary>
        private static Exam_Attend_Result_Item TaskHistory(Paper_DetailItem detail, string itemId)
        {
            // Returns null when this attempt has no result yet for the question and item;
            // otherwise it returns the first match.
            return GlobalUser.SelectExamAttendResult.FirstOrDefault(r => r.qs_id == detail.qs_id && r.item_id == itemId);
        }

        /// <summary>
        /// 向当前页面发送它的释放消息，关闭弹窗，清空页面区
        /// </summary>
        private void CloseCurrent()
        {
            // The popup is closed without replying to its page, because the page is being released
            // anyway.
            ClosePopup(false);
            // The fields are cleared before the call, so a second CloseCurrent during or after the
            // release does nothing, and late messages from the old view model no longer match _vm.
            var dispose = _disposeCurrent;
            _disposeCurrent = null;
            _vm = null;
            try
            {
                // A failing release is only logged, so the screen is still cleared and the next
                // page can open.
                dispose?.Invoke();
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("释放题目页面异常", ex);
            }
            // Re-enabled here because a page that locked the list button may be released without
            // sending the unlock.
            ListButton.IsEnabled = true;
            SkipSlot.Content = null;
            Screen.Content = null;
        }

        /// <summary>
        /// 重做：清除本题此次的作答记录（作业页面的本地结果；练习页面以空历史打开），再打开本题
        /// </summary>
        private void Restart()
        {
            // Removes the local results for every item of the current question. This needs
            // _current to be a valid index, so a page must have been opened before.
            GlobalUser.SelectExamAttendResult.RemoveAll(r => r.qs_id == _entries[_current].Detail.qs_id);
            // The finally block clears the flag even if Open throws, so later openings fetch the
            // history again.
            _restarting = true;
            try
            {
                Open(_current);
            }
            finally
            {
                _restarting = false;
            }
        }

        /// <summary>
        /// CloseCurrent runs here too, so the list never shows while a page or popup stays live.
        /// </summary>
        private void ShowList()
        {
            CloseCurrent();
            Screen.Visibility = Visibility.Collapsed;
            ListPanel.Visibility = Visibility.Visible;
            TitleText.Text = string.Empty;
        }

        private void RegisterMessages()
        {
            // Tokens are grouped by the action they trigger; the ExamQuestionNavigate payload is
            // ignored in every group except previousOrNext.
            object[] previous =
            {
                "TheMainPageViewModel1", "FirstPlayChangeIndexMessageAction", NavigatorToken.NavigatorLast, QsCommon.MsgRequestUpOne,
                MessageTokens.LastQsToken, "LoadQsItem", CustomProductMsgTag.CustomRequestPrevMsg,
                MessageToken.PlayLastSound, "ResetPlayBackStopped", ExamQuestionNavigate.ModelTarget
            };
            object[] next =
            {
                "TheMainPageViewModel2", NavigatorToken.NavigatorNext, QsCommon.MsgRequestDownOne, MessageTokens.NextQsToken,
                "NextInfoIndex", CustomProductMsgTag.CustomRequestNextMsg, MessageToken.PlayNextSound, "NextQs", "ExamQuestionNavigate"
            };
            object[] list =
            {
                "TheMainPageViewModel3", "AnswerNavigateControlMessage", "ExamQuestionList", QsCommon.MsgOpenMenu,
                MessageTokens.OpenListToken, "OpenList", CustomProductMsgTag.CustomLoadQsListMsg, "TaskWordWriteListVM", "SyncQuestionList"
            };
            // 上一题、下一题共用的标识：AutoNext 为 true 是下一题
            object[] previousOrNext = { "ExamNaviagteControlMessage", "ExamQuestionSwitch", "TaskWordWriteVM", ConstantsHelper.SyncQuestionNavigate };
            object[] restart =
            {
                "ReciteWordRestart", QsCommon.MsgRestartPage, MessageTokens.RestartQsToken, "RestartCurInfoIndex",
                CustomProductMsgTag.CustomRequestRestartMsg, "DoAWork", "GoToSyncQuestionExamList"
            };
            foreach (var token in previous)
                OnNavigate(token, n => Open(_current - 1));
            foreach (var token in next)
                OnNavigate(token, n => Open(_current + 1));
            foreach (var token in list)
                OnNavigate(token, n => ShowList());
            foreach (var token in previousOrNext)
                OnNavigate(token, n => Open(n.AutoNext ? _current + 1 : _current - 1));
            // 下一题与列表共用
            OnNavigate("FristPlayChangeIndexMessageAction", n =>
            {
                if (n.AutoNext) Open(_current + 1);
                else ShowList();
            });
            // The bool payload is ignored; any restart message reopens the current entry with
            // empty history.
            foreach (var token in restart)
                Messenger.Default.Register<bool>(this, token, b => OnUi(Restart));
            // 单词拼写（练习）打开时锁定首页切换：列表按钮在页面关闭前不可用
            Messenger.Default.Register<bool>(this, ConstantsHelper.BlockHomeChangeActionKey, b => OnUi(() => ListButton.IsEnabled = !b));

            // Ignored unless it comes from the open page; Status posts to the dispatcher itself,
            // so this handler is not wrapped in OnUi. For example, PlayTime 3 and TotalTime 10
            // show as "<prompt> 3/10".
            Messenger.Default.Register<QsBaseViewModel>(this, QsBaseViewModel.ProgressToken, vm =>
            {
                if (vm == _vm) Status(string.Format("{0} {1}/{2}", vm.PromptCommandText, vm.PlayTime, vm.TotalTime));
            });
            // Advancing from the last entry goes to Count, so Open shows the list.
            Messenger.Default.Register<QsBaseViewModel>(this, QsBaseViewModel.NextQsViewToken, vm => OnUi(() =>
            {
                if (vm == _vm) Open(_current + 1);
            }));
            // Accepted from any view model, not only the current one.
            Messenger.Default.Register<QsBaseViewModel>(this, QsBaseViewModel.FinishedTaskToken, vm => Status("已完成"));

            // All four tokens open the same translation popup.
            foreach (var token in new object[] { "TransLatePopupViewModel", ConstKey.StringKey_OpenPopupWindowMessage, "TransLateActivated", "ShowTransLatePopup" })
                Messenger.Default.Register<TransLateHub>(this, token, p => OnUi(() => ShowPopup(p, "单词释义")));
            Messenger.Default.Register<MispronPopupModel>(this, NavigatorToken.NavigatorTokenMispron, p => OnUi(() => ShowPopup(p, "发音纠正")));
            Messenger.Default.Register<MisSentencesPopupModel>(this, "OpenMispronPopup", p => OnUi(() => ShowPopup(p, "单词纠音")));
            // Closed with no reply to the page, since these messages come from the page or the
            // popup itself.
            foreach (var token in new object[] { "CloseTranslateView", "resetStartRecordBtn", MisSentencesPopupModel.CloseMessageModelTarget })
                Messenger.Default.Register<string>(this, token, s => OnUi(() => ClosePopup(false)));
        }

        /// <summary>
        /// Messenger 只弱引用处理方法的目标：这里的处理方法是捕获 action 的闭包，须让它保持存活
        /// </summary>
        private void OnNavigate(object token, Action<ExamQuestionNavigate> action)
        {
            // Each handler is posted to the dispatcher, so navigation runs after the sending
            // page's own call has returned, not in the middle of it.
            Messenger.Default.Register<ExamQuestionNavigate>(this, token, n => OnUi(() => action(n)), true);
        }

        /// <summary>
        /// 弹窗：LoadData() 后显示在一个内容绑定到 PronView 的窗口里
        /// </summary>
        private void ShowPopup(MisPopupModelBase popup, string title)
        {
            // Any earlier popup is closed first, with no reply to its page.
            ClosePopup(false);
            _popup = popup;
            // Loaded before the window exists, so PronView can already be bound when the window
            // opens.
            popup.LoadData();
            _popupWindow = new Window { Title = title, Owner = this, Width = 640, Height = 480, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            // The window's content follows the popup's PronView property, not a fixed view.
            _popupWindow.SetBinding(ContentProperty, new Binding("PronView") { Source = popup });
            // After a close by the user, _popupWindow is still this window and _popup is still
            // set, so ClosePopup(true) replies to the page. After a close by ClosePopup, both
            // fields are already null and the call returns at once.
            _popupWindow.Closed += (s, a) =>
            {
                if (_popupWindow == s) _popupWindow = null;
                ClosePopup(true);
            };
            _popupWindow.Show();
        }

        /// <summary>
        /// 关闭弹窗（页面发来关闭消息或用户关窗）：停止播放与录音；用户关窗时告诉打开它的页面
        /// </summary>
        private void ClosePopup(bool tellScreen)
        {
            // Both fields are cleared before the window closes, so the Closed handler's nested
            // ClosePopup finds no popup and nothing is stopped, disposed or reported twice.
            var popup = _popup;
            if (popup == null) return;
            _popup = null;
            var window = _popupWindow;
            _popupWindow = null;
            window?.Close();
            try
            {
                // Playback and recording stop before Dispose; a popup that is not IDisposable is
                // only stopped.
                popup.Stop();
                (popup as IDisposable)?.Dispose();
                // Only the two pronunciation popups reply to their page; the translation popup
                // gets no reply.
                if (tellScreen && popup is MispronPopupModel)
                    Messenger.Default.Send(string.Empty, NavigatorToken.closeMispronPopup);
                if (tellScreen && popup is MisSentencesPopupModel)
                    Messenger.Default.Send(string.Empty, MisSentencesPopupModel.CloseMessageModelTarget);
            }
            catch (Exception ex)
            {
                // Failures are logged, and both fields stay cleared, so the next popup can still
                // open.
                Log4NetHelper.Error("关闭弹窗异常", ex);
            }
        }

        /// <summary>
        /// 单词拼写页面从宿主收键盘输入：字母原样，退格为各自的删除命令
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only single letters go to the word pages; digits, punctuation and multi-character
            // input are dropped. The base call still runs, so the input is not swallowed.
            if (e.Text.Length == 1 && char.IsLetter(e.Text[0]))
                SendKey(e.Text);
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Backspace is forwarded as null, which SendKey turns into the page's delete command.
            if (e.Key == Key.Back)
                SendKey(null);
            base.OnPreviewKeyDown(e);
        }

        private void SendKey(string letter)
        {
            // Only the two word-writing view models receive keys; every other page gets nothing.
            if (_vm is TaskWordWriteVM)
                Messenger.Default.Send(letter ?? "deleteChar", "WordWirteViewKeyEvent");
            else if (_vm is SyncWordWriteViewModel)
                Messenger.Default.Send(letter ?? "BackUp", AppConfig.SyncQsType.SyncWordWriteQsTypeValue);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Releases the page and any popup before the window goes away.
            CloseCurrent();
            base.OnClosed(e);
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is its Entry; if it is not in the list, IndexOf
            // gives -1 and Open shows the list.
            Open(_entries.IndexOf((Entry)((FrameworkElement)sender).DataContext));
        }

        private void OnListClick(object sender, RoutedEventArgs e)
        {
            ShowList();
        }

        private void OnUi(Action action)
        {
            // Queues the action and returns at once; actions queued this way run in the order they
            // were posted.
            Dispatcher.BeginInvoke(action);
        }

        private void Status(string text)
        {
            // Can be called from any thread, because the text is set on the dispatcher.
            OnUi(() => StatusText.Text = text);
        }
    }
}
