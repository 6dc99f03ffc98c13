/*
 * Runs a timed listening question made of ordered groups, each with its own audio and several
 * text-choice sub-questions rendered into a StackPanel. The constructor binds the paper detail and
 * calls BindQsItemInfo, which shows the current group and starts BeginExam. BeginExam is a stage
 * machine that either plays audio or starts a one-second DispatcherTimer countdown, and it stores
 * the stage to run next in _NextFlowType. When a countdown reaches TotalTime, DTimerOnTick runs
 * that stored stage. The NextQs stage saves the answers, advances _itemIndex and rebinds; once
 * every group is done, control passes to NextQsView.
 */
using GalaSoft.MvvmLight.Command;
using Plugin.Exam.Qs.Common;
using ST.Common;
using ST.Models.Paper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Plugin.Exam.Qs.View.SubItem;
using Plugin.Exam.Qs.ViewModel.SubItem;
using ST.Common.WebApi;

namespace Plugin.Exam.Qs.ViewModel
{
    public class Spoken1902ViewModel : QsBaseViewModel
    {
        public const string ViewName = "DiaChoiceViewModel";

        private StackPanel _subChoiceQsContent;
        public QuestionType QsType = QuestionType.HearingSingleChoice;
        private int _itemIndex = 0;
        /// <summary>
        /// Counts how many times the current group's question audio has been started; it is
        /// compared with info_repet_times and reset to 1 on each rebind.
        /// </summary>
        private int _item_repet_times = 1;
        private string titleTwo;
        private object _QsInfoImage;

        public Spoken1902ViewModel(int qsIndex, int itemIndex)
        {
            this.QsIndex = qsIndex;
            this._itemIndex = itemIndex;
            // The timer is created here but only started by the PrepareTime and AnswerTime stages.
            _dTimer = new System.Windows.Threading.DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromSeconds(1); //计时器间隔1秒
            _dTimer.Tick += DTimerOnTick;
        }

        //选择题
        public Spoken1902ViewModel(StackPanel subChoiceQsContent, Paper_DetailItem paperDetail, Button btn, int qsIndex,
            int itemIndex, string item_id = null) : this(qsIndex, itemIndex)
        {
            // When answering is off, nothing is bound and the skip button is never hooked up.
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }
            _subChoiceQsContent = subChoiceQsContent;
            _BtnSkipNext = btn;
            // The skip button stays disabled until DTimerOnTick sees PlayTime of at least 1.
            _BtnSkipNext.IsEnabled = false;
            _BtnSkipNext.Click += BtnSkipNext_Click;
            //绑定数据
            PaperDetailItem = paperDetail;
            QsID = paperDetail.qs_id;
            QsTitle = paperDetail.qs_title;
            QsTitleContent = paperDetail.qs_content;
            QsTitleAudio = paperDetail.source_content;
            // Groups are ordered by info_sort, so _itemIndex walks them in that order.
            PaperItems = paperDetail.info.OrderBy(o => o.info_sort).ToList();

            BindQsItemInfo(item_id);
        }

        public string TitleTwo
        {
            get { return titleTwo; }
            set
            {
                titleTwo = value;
                RaisePropertyChanged(() => TitleTwo);
            }
        }

        public object QsInfoImage
        {
            get { return _QsInfoImage; }
            set
            {
                _QsInfoImage = value;
                RaisePropertyChanged(() => QsInfoImage);
            }
        }

        private RelayCommand<string> _CloseExamCommand;

        ///<summary>
        /// 退出练习
        ///</summary>
        public RelayCommand<string> CloseExamCommand
        {
            get { return _CloseExamCommand ?? (_CloseExamCommand = new RelayCommand<string>(s => { })); }
        }

        private void BindQsItemInfo(string item_id = null)
        {
            // Past the last group this question is finished, so the view moves on instead of
            // indexing out of range.
            if (_itemIndex >= PaperItems.Count)
            {
                NextQsView();
                return;
            }
            TitleTwo = PaperItems[_itemIndex].info_content;
            _subChoiceQsContent.Children.Clear();
            QsInfoImage = null;
            // The image is shown only when the upper-cased text after the last dot is listed in
            // InfoContentImgTypes; for example "a/b.png" gives "PNG".
            if (!string.IsNullOrEmpty(PaperItems[_itemIndex].info_content_img) &&
               GlobalUser.InfoContentImgTypes.Contains(PaperItems[_itemIndex].info_content_img.ToUpper().Split('.').LastOrDefault()))
            {
                var imgUrl = WebApiProxy.GetRedirectUrl(GlobalUser.QNA_RESOURCE + PaperItems[_itemIndex].info_content_img);
                QsInfoImage = new BitmapImage(new Uri(imgUrl));
            }
            //绑定小题目
            var count = 0;
            // Sub-question numbers continue from all previous groups.
            if (_itemIndex > 0)
            {
                // For earlier groups of 3 and 2 sub-questions, the third group's first item is
                // numbered 3 + 2 + 0 + 1 = 6.
                count = PaperItems.Take(_itemIndex).Sum(p => p.items.Count);
            }
            for (int j = 0; j < PaperItems[_itemIndex].items.Count; j++)
            {
                var subView = new SubTextChoice1View();
                subView.DataContext = new SubTextChoice1ViewModel(PaperItems[_itemIndex].items[j], 0, count + j + 1);
                _subChoiceQsContent.Children.Add(subView);
            }
            // The counters are reset so the new group's countdowns and audio repeats start fresh.
            // After NextQs, _NextFlowType is PromptAudio, so later groups skip the title audio.
            PlayTime = 0;
            TotalTime = 0;
            _item_repet_times = 1;
            BeginExam(_NextFlowType);
        }

        ///<summary>
        /// 实时跟进计时器
        ///</summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (_BtnSkipNext != null)
                if (!_BtnSkipNext.IsEnabled)
                    _BtnSkipNext.IsEnabled = (PlayTime >= 1);
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                // Answering has ended, so the timer is stopped and released, and no further stage
                // runs.
                _dTimer = null;
                return;
            }
            //倒计时是否结束
            if (PlayTime >= TotalTime)
            {
                PlayTime = TotalTime;
                CleanUp();
                BeginExam(_NextFlowType);
                return;
            }
            PlayTime++;
            SendProgress();
        }

        public override void BeginExam(ExamFlowType nextFlowType)
        {
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }
            // BeginExam relies on BindQsItemInfo having already checked _itemIndex against
            // PaperItems.Count.
            var item = PaperItems[_itemIndex];
            switch (nextFlowType)
            {
                case ExamFlowType.TitleAudio: //题干音频
                    PromptCommandText = GlobalUser.TIP_LISTENING;
                    _NextFlowType = ExamFlowType.PromptAudio; //下个环节是题干音频结束后播放,播放完后是准备时间开始
                    PlayAudio(QsTitleAudio);
                    break;
                case ExamFlowType.PromptAudio: //提示音频
                    PromptCommandText = GlobalUser.TIP_LISTENING;
                    if (string.IsNullOrEmpty(item.source_content))
                    {
                        //没有提示音频,直接跳转到后面
                        _NextFlowType = ExamFlowType.PrepareTime;
                        BeginExam(_NextFlowType);
                        return;
                    }
                    _NextFlowType = ExamFlowType.PrepareTime;
                    PlayAudio(item.source_content);
                    break;
                case ExamFlowType.PrepareTime: //准备时间
                    PromptCommandText = GlobalUser.TIP_THINKING;
                    // Preparation time covers the whole group; for example, three sub-questions of
                    // 5 seconds each give 15 seconds.
                    TotalTime = item.items.Sum(s => s.item_prepare_second);
                    PlayTime = 0;
                    SendProgress();
                    _NextFlowType = ExamFlowType.QuestionAudio; //准备时间结束后播放题目音频
                    _dTimer.Start();
                    break;
                case ExamFlowType.QuestionAudio: //题目音频
                    PromptCommandText = GlobalUser.TIP_LISTENING;
                    if (string.IsNullOrEmpty(item.info_content_source_content))
                    {
                        //没有题目音频,直接跳转到后面
                        _NextFlowType = ExamFlowType.AnswerTime;
                        BeginExam(_NextFlowType);
                        return;
                    }
                    PlayAudio(item.info_content_source_content);
                    // With info_repet_times 2, the first play raises the counter to 2 and queues
                    // QuestionAudio again. On the second play 2 > 2 fails, so AnswerTime follows.
                    if (item.info_repet_times > 1 && item.info_repet_times > _item_repet_times)
                    {
                        _item_repet_times += 1;
                        _NextFlowType = ExamFlowType.QuestionAudio;
                    }
                    else
                        _NextFlowType = ExamFlowType.AnswerTime;
                    break;
                case ExamFlowType.AnswerTime: //答题时间
                    PromptCommandText = GlobalUser.TIP_ANSWERING;
                    // Answer time is likewise summed over every sub-question in the group.
                    TotalTime = item.items.Sum(s => s.item_answer_second);
                    PlayTime = 0;
                    _NextFlowType = ExamFlowType.NextQs; //答题时间结束后播放继续下个题目
                    _dTimer.Start();
                    break;
                case ExamFlowType.NextQs: //后面的题目
                    // Answers must be read before BindQsItemInfo clears the panel, because the
                    // sub-views that hold them are removed there.
                    UpdateAnswer(); //更新作答记录
                    _itemIndex++; //跳入下个子题目
                    _NextFlowType = ExamFlowType.PromptAudio; //下个环节是提示音频结束后播放
                    BindQsItemInfo();
                    break;
                default:
                    break;
            }
        }

        ///<summary>
        /// 更新作答记录
        ///</summary>
        private void UpdateAnswer()
        {
            if (_subChoiceQsContent.Children.Count <= 0) return;
            for (var i = 0; i < _subChoiceQsContent.Children.Count; i++)
            {
                // Every child is expected to be a SubTextChoice1View, since BindQsItemInfo adds
                // only those.
                var control = _subChoiceQsContent.Children[i] as SubTextChoice1View;
                var vm = control.DataContext as SubTextChoice1ViewModel;
                // Each sub-question records its own choice under the parent question's id and
                // type.
                vm.UpdateSubChoiceAnswer(PaperDetailItem.qs_id, PaperDetailItem.qs_type);
            }
        }
    }
}
