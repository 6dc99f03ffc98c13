/*
 * Drives one spoken-answer question group through a timed sequence of audio prompts, a preparation
 * countdown, a recorded answer and result submission, one sub-item at a time. The second
 * constructor loads the group data and calls BindQsItemInfo, which shows the current item's text
 * and image and passes the stored next step to BeginExam. BeginExam works as a state machine over
 * ExamFlowType: it plays audio, sets PlayTime and TotalTime, and records the following step in
 * _NextFlowType. DTimerOnTick counts seconds against TotalTime and calls BeginExam again when a
 * countdown ends. After the stop-record step, UpdateAnswer posts the item's record through
 * Messenger, _itemIndex advances, and BindQsItemInfo either binds the next item or stops the timer
 * and moves to the next question view.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Paper;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Framework.Engine;

namespace Plugin.Exam.Qs.ViewModel
{
    /// <summary>
    ///     口语录音播放操作业务类，拆分原有题目组操作的口语录音2题目类型
    /// </summary>
    public class SpokenOesyViewModel : QsBaseViewModel
    {
        public const string ViewName = "SpokenOesyViewModel";

        #region 构造函数

        public SpokenOesyViewModel(int qsIndex, int itemIndex)
        {
            QsIndex = qsIndex;
            _itemIndex = itemIndex;
            //当第一次题目的提醒读题结束后才使用等待
            _dTimer = new DispatcherTimer();
            // The one-second interval makes PlayTime and TotalTime count in whole seconds; the
            // timer is created here but only started by the PrepareTime step of BeginExam.
            _dTimer.Interval = TimeSpan.FromSeconds(1);
            _dTimer.Tick += DTimerOnTick;
        }

        /// <summary>
        ///     初始化当前录音题型的考试数据
        /// </summary>
        /// <param name="paperDetail">题目数据源</param>
        /// <param name="btn">考试过程中视图按钮对象：返回上一题，下一题</param>
        /// <param name="qsIndex">全局题目索引，当前题目在整张考卷中完整的索引值</param>
        /// <param name="itemIndex">题目在当前题目组中的索引值</param>
        /// <param name="item_id"></param>
        public SpokenOesyViewModel(Paper_DetailItem paperDetail, Button btn, int qsIndex, int itemIndex,
            string item_id = null)
            : this(qsIndex, itemIndex)
        {
            PaperDetailItem = paperDetail;
            _BtnSkipNext = btn;
            // The button stays disabled until a tick sees PlayTime at 1 or more; the tick handler
            // only ever enables it, never disables it.
            _BtnSkipNext.IsEnabled = false;
            //开始考试时，屏蔽下一题快捷键
            _BtnSkipNext.Click += BtnSkipNext_Click; //通过点击按钮，跳转到下一题
            QsID = paperDetail.qs_id;
            QsTitle = paperDetail.qs_title;
            QsTitleContent = paperDetail.qs_content;
            QsTitleAudio = paperDetail.source_content;
            // Only the first entry after sorting by info_sort is read anywhere below, both for its
            // items list and for its source_content.
            PaperItems =
                paperDetail.info.OrderBy(o => o.info_sort).ToList();
            // Runs the first step with whatever _NextFlowType currently holds; every later item is
            // bound from the NextQs step instead.
            BindQsItemInfo(item_id);
        }

        #endregion

        #region 属性成员实现

        /// <summary>
        ///     当前小题的题面文本内容
        /// </summary>
        private string qsItemContent;

        public string QsItemContent
        {
            get { return qsItemContent; }
            set
            {
                qsItemContent = value;
                RaisePropertyChanged(() => QsItemContent);
            }
        }

        /// <summary>
        ///     当前小题的题面图像数据对象
        /// </summary>
        private object _QsInfoImage;

        public object QsInfoImage
        {
            get { return _QsInfoImage; }
            set
            {
                _QsInfoImage = value;
                RaisePropertyChanged(() => QsInfoImage);
            }
        }

        #endregion

        #region 命令定义

        private RelayCommand<string> _CloseExamCommand;

        /// <summary>
        ///     关闭考试界面对话框
        /// </summary>
        public RelayCommand<string> CloseExamCommand
        {
            get
            {
                // Built once on first read and the same instance is returned afterwards.
                return _CloseExamCommand ??
                       (_CloseExamCommand = new RelayCommand<string>(s => { }, false));
            }
        }

        #endregion

        /// <summary>
        ///     当前题目类型充当数据处理类的标识符
        /// </summary>
        public QuestionType QsType = QuestionType.HearingSingleChoice;

        #region 考试业务逻辑

        /// <summary>
        /// Indexes PaperItems[0].items; once it reaches that list's Count, BindQsItemInfo ends the
        /// group instead of binding an item.
        /// </summary>
        private int _itemIndex; //小题目录索引，表示为录音题目组中包含的小题目的数量
        private int _item_repet_times = 1; //题目重复播放的次数

        /// <summary>
        ///     绑定题目组内小题目的内容，并采取滚动复习考试方式
        /// </summary>
        /// <param name="item_id">从项目二继续考试前最后已做项目的标识符</param>
        private void BindQsItemInfo(string item_id = null)
        {
            // This guard comes before any indexing, so the binding below never reads past the end
            // of the items list.
            if (_itemIndex >= PaperItems[0].items.Count)
            {
                //如果出现问题及时停止阅读定时器，消除累加不同场次进入界面时造成的状态紊乱，录音题目结束的标识符是QuestionType.SpokenOral
                QsType = QuestionType.SpokenOral;
                _dTimer.Stop();
                _dTimer = null;
                NextQsView(); //进入下一题界面 在录音题目下进行进入下一小题也就是下一题的操作
            }
            else
            {
                QsItemContent = PaperItems[0].items[_itemIndex].item_content;
                // Reset first so an image from the previous item does not stay on screen when this
                // item has none.
                QsInfoImage = null;
                // The extension is the text after the last dot, upper-cased, e.g. "pic/a.b.png"
                // gives "PNG", which must appear in AppConfigHelper.ImageTypes; a name with no dot
                // yields the whole upper-cased string.
                if (!string.IsNullOrEmpty(PaperItems[0].source_content) &&
                    AppConfigHelper.ImageTypes.Contains(
                        PaperItems[0].source_content.ToUpper().Split('.').LastOrDefault()))
                {
                    string webUrl =
                        WebApiProxy.GetRedirectUrl(WebApiProxy.DomainName + PaperItems[0].source_content);

                    QsInfoImage = new BitmapImage(new Uri(webUrl));
                }

                // Checked after the group image, so an item-level image replaces the group image
                // when both exist.
                if (!string.IsNullOrEmpty(PaperItems[0].items[_itemIndex].img_source_content) &&
                    AppConfigHelper.ImageTypes.Contains(
                        PaperItems[0].items[_itemIndex].img_source_content.ToUpper().Split('.').LastOrDefault()))
                {
                    string webUrl =
                        WebApiProxy.GetRedirectUrl(WebApiProxy.DomainName + PaperItems[0].items[_itemIndex].img_source_content);

                    QsInfoImage = new BitmapImage(new Uri(webUrl));
                }

                // Zeroing both counters and resetting the repeat count and record state gives each
                // item a fresh start before BeginExam runs.
                PlayTime = 0;
                TotalTime = 0;
                _item_repet_times = 1;
                _Recording = RecordState.UnRecord;
                BeginExam(_NextFlowType);
                // Set after BeginExam returns, so it marks an item in progress, while SpokenOral
                // marks the group as finished.
                QsType = QuestionType.HearingSingleChoice;
            }
        }

        /// <summary>
        ///     录音播放消息定时器处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (_BtnSkipNext != null) //快捷键绑定的按钮点击事件
            {
                if (!_BtnSkipNext.IsEnabled)
                    _BtnSkipNext.IsEnabled = PlayTime >= 1;
            }
            // Once answering has stopped, the timer stops itself and drops its reference, so no
            // further ticks advance the flow or send progress.
            if (!GlobalUser.DoAnswer) //屏蔽考试界面离开时发送倒计时通知消息
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }
            // Example: PrepareTime sets TotalTime to 3 and PlayTime to 0; ticks one to three raise
            // PlayTime to 3, and the fourth tick takes this branch, so the step ends about four
            // seconds after it began.
            if (PlayTime >= TotalTime)
            {
                // While _Recording is Recording no case matches, so reaching the limit during the
                // answer leaves PlayTime where it is and starts no step.
                switch (_Recording)
                {
                    // In the unrecorded state this is how the preparation countdown hands over to
                    // the AnswerTime step stored in _NextFlowType.
                    case RecordState.UnRecord:
                        PlayTime = TotalTime;
                        CleanUp();
                        BeginExam(_NextFlowType);
                        break;
                    // After recording has stopped, the same limit starts whatever step is stored,
                    // without the CleanUp call made in the unrecorded case.
                    case RecordState.StopRecord:
                        // 3秒 准备时间后自动跳转进入录音的标识符
                        PlayTime = TotalTime;
                        BeginExam(_NextFlowType);
                        break;
                }
            }
            else
            {
                // SendProgress follows each increment, so listeners receive the count once per
                // second.
                PlayTime++; //每件操作执行完后进行时间的累加操作
                SendProgress();
            }
        }

        /// <summary>
        ///     考试开始时的操作流程，包括播放题目音频等操作
        /// </summary>
        /// <param name="nextFlowType">开始考试时下一步的操作类型</param>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
            // Checked first, so no branch below plays audio or touches the timer once answering
            // has ended.
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }

            // Read before the switch, so every branch needs _itemIndex inside PaperItems[0].items;
            // BindQsItemInfo checks that before calling here.
            var item = PaperItems[0].items[_itemIndex];
            switch (nextFlowType)
            {
                case ExamFlowType.TitleAudio:
                    PromptCommandText = "题目播放";
                    _NextFlowType = ExamFlowType.PromptAudio;
                    // No branch in this method sets TitleAudio as the next step, so this case runs
                    // only when a caller passes it in.
                    PlayAudio(QsTitleAudio); //播放题目标题音频
                    break;
                case ExamFlowType.PromptAudio:

                    PromptCommandText = "题目播放";
                    // Uses the group-level source_content as prompt audio; when it is empty the
                    // step recurses straight into QuestionAudio within the same call.
                    if(string.IsNullOrEmpty(PaperItems[0].source_content))
                    {
                        _NextFlowType = ExamFlowType.QuestionAudio;
                        BeginExam(_NextFlowType);

                        break;
                    }
                    //播放提示音频
                    _NextFlowType = ExamFlowType.QuestionAudio;
                    PlayAudio(PaperItems[0].source_content);
                    break;
                case ExamFlowType.QuestionAudio:

                    PromptCommandText = "小题播放";
                    //播放口语录音小题目组内的小题目音频地址数据
                    if (string.IsNullOrEmpty(item.source_content))
                    {
                        _NextFlowType = ExamFlowType.PrepareTime;
                        BeginExam(_NextFlowType);

                        break;
                    }
                    PlayAudio(item.source_content);

                    //预留代码判断当前播放的音频文件是否需要播放多次
                    if (item.item_repet_times > 1 && item.item_repet_times > _item_repet_times)
                    {
                        _item_repet_times += 1;
                        _NextFlowType = ExamFlowType.QuestionAudio;
                    }
                    else
                        _NextFlowType = ExamFlowType.PrepareTime;
                    break;
                // This is the only step that starts the timer, and the timer keeps running into
                // AnswerTime, whose countdown it also drives.
                case ExamFlowType.PrepareTime:
                    PromptCommandText = "题目播放";
                    TotalTime = item.item_prepare_second;
                    PlayTime = 0;
                    SendProgress();
                    _NextFlowType = ExamFlowType.AnswerTime;
                    _dTimer.Start();
                    break;
                // PrepareTime goes straight to AnswerTime, so this start-record sound plays only
                // when StartRecordAudio is passed in directly.
                case ExamFlowType.StartRecordAudio:
                    PromptCommandText = "考试说明：开始录音";
                    _NextFlowType = ExamFlowType.AnswerTime;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                 AppConfigHelper.SysAudioSourceFolder,
                                 AppConfigHelper.SysAudioStartRecord));
                    break;
                case ExamFlowType.AnswerTime:
                    PromptCommandText = "口语回答";
                    // Reuses the running timer: TotalTime becomes the answer seconds and PlayTime
                    // restarts at 0, while Recording makes the tick handler ignore the end of this
                    // countdown.
                    TotalTime = item.item_answer_second;
                    PlayTime = 0;
                    _NextFlowType = ExamFlowType.StopRecordAudio;
                    _Recording = RecordState.Recording;
                    PlayRecorderWithSysAduio(AppConfigHelper.SysAudioTingLing);
                    break;
                case ExamFlowType.StopRecordAudio:
                    PromptCommandText = "考试说明：停止录音";
                    _NextFlowType = ExamFlowType.NextQs;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                 AppConfigHelper.SysAudioSourceFolder,
                                 AppConfigHelper.SysAudioStopRecord));
                    break;
                case ExamFlowType.NextQs:
                    // Must run before the increment, because UpdateAnswer reads the item at the
                    // current _itemIndex.
                    UpdateAnswer(); //在该题结束后将答案通知考试分数界面查看
                    _itemIndex += 1; //小题目录索引累加一次，进入上一个录音题的下一个小题题目

                    // Items after the first are bound with PrepareTime as their step, so they open
                    // on the preparation countdown without title, prompt or item audio.
                    _NextFlowType = ExamFlowType.PrepareTime;
                    BindQsItemInfo(null);
                    break;
            }
        }

        /// <summary>
        ///     向考题ViewModel中发送Messenger消息对象，向考题详情界面传递下一操作类型标识符消息令牌
        /// </summary>
        private void UpdateAnswer()
        {
            //开始从Messenger中添加消息，当考试的
            var item = PaperItems[0].items[_itemIndex];
            // The score and user answer are sent as zero and empty; the reference answer comes
            // from the item's first answers entry, which therefore must exist.
            const float examScore = 0;
            const string userAnswer = "";
            var submitModel = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId, //答题实体对象包含考试标识符
                #region 答案记录实体

                item_id = item.item_id,
                item_score = item.item_score,
                exam_score = examScore,
                user_answer = userAnswer,
                item_answer = item.answers[0].answer_content.ToDBC().Zh2En(),
                item_answer_type = 2,
                qs_id = PaperDetailItem.qs_id,
                qs_type = PaperDetailItem.qs_type,
                item_no = item.item_no

                #endregion
            };

            // The message carries the record, the recording file name held in _waveFileName and
            // EngineQsType.SpokenOral, and is sent on AppConfigHelper.MsgToken, so only receivers
            // registered with that token get it.
            Messenger.Default.Send(new ExamScoreNavigateMessage(submitModel,
                accname: _waveFileName,
                engineQsType: EngineQsType.SpokenOral,
                comparerFileName: ""), AppConfigHelper.MsgToken);
        }

        #endregion
    }
}
