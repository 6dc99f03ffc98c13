/*
 * Runs one question's timed speaking items in sequence. The constructor orders the question's info
 * entries by info_sort and starts the first item. BeginExam then acts as a step machine that plays
 * audio, counts preparation and answer seconds, marks recording and submits. The next step is kept
 * in _NextFlowType, and the one-second DispatcherTimer advances it when PlayTime reaches
 * TotalTime, unless a recording is in progress. After each item, UpdateAnswer sends the expected
 * answer and the recording file name through the MVVM Light messenger, and BindQsItemInfo moves to
 * the next item or, when none remain, stops the timer and calls NextQsView.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using Framework.Engine;
using Framework.Logging;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Models.Api;
using ST.Models.Paper;

namespace Plugin.Exam.Qs.ViewModel
{
    public class ReadSentenceViewModel : QsBaseViewModel
    {
        public const string ViewName = "ReadSentenceViewModel";

        private string qsItemContent;
        public QuestionType QsType = QuestionType.RepeatImitate;

        /// <summary>
        /// Position in PaperItems of the item being run; the NextQs step increments it and
        /// BindQsItemInfo compares it with PaperItems.Count.
        /// </summary>
        private int _itemIndex = 0;
        /// <summary>
        /// Counts how many times the current item's question audio has been started; reset to 1 for
        /// each item and compared with item_repet_times in the QuestionAudio step.
        /// </summary>
        private int _item_repet_times = 1;
        #region Construct

        /// <summary>
        /// Creates the one-second timer first; the other constructor chains here, so _dTimer exists
        /// before BindQsItemInfo can reach PrepareTime and start it.
        /// </summary>
        public ReadSentenceViewModel(int qsIndex, int itemIndex)
        {
            QsIndex = qsIndex;
            this._itemIndex = itemIndex;
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromSeconds(1);
            _dTimer.Tick += DTimerOnTick;
        }

        public ReadSentenceViewModel(Paper_DetailItem paperDetail, Button btn, int qsIndex, int itemIndex,
            string item_id = null)
            : this(qsIndex, itemIndex)
        {
            this.PaperDetailItem = paperDetail;

            // The skip button starts disabled; the timer enables it once a counted second has
            // passed.
            _BtnSkipNext = btn;
            _BtnSkipNext.IsEnabled = false;
            _BtnSkipNext.Click += BtnSkipNext_Click;

            #region Bind Data

            this.QsID = paperDetail.qs_id;
            this.QsTitle = paperDetail.qs_title;
            this.QsTitleContent = paperDetail.qs_content;
            this.QsTitleAudio = paperDetail.source_content;
            // Items run in info_sort order, not in the order they arrive in paperDetail.info.
            PaperItems = paperDetail.info.OrderBy(o => o.info_sort).ToList();

            #endregion

            // Must follow the PaperItems assignment, because it indexes that list and begins the
            // flow at whatever step _NextFlowType holds.
            BindQsItemInfo(item_id);
        }

        #endregion

        #region Property

        public string QsItemContent
        {
            get { return qsItemContent; }
            set
            {
                qsItemContent = value;
                RaisePropertyChanged("QsItemContent");
            }
        }

        #endregion

        #region Command

        private RelayCommand<string> _CloseExamCommand;

        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand<string> CloseExamCommand
        {
            get { return _CloseExamCommand ?? (_CloseExamCommand = new RelayCommand<string>(p => { })); }
        }

        #endregion

        #region Method

        /// <summary>
        /// Starts the item at _itemIndex by showing its first sub-item's text (empty when null),
        /// zeroing the counters and resetting the repeat count and recording state, then resuming
        /// BeginExam. Past the last item it stops and drops the timer and moves on to the next
        /// question view.
        /// </summary>
        private void BindQsItemInfo(string item_id = null)
        {
            if (_itemIndex < PaperItems.Count)
            {
                QsItemContent = PaperItems[_itemIndex].items[0].item_content ?? "";

                PlayTime = 0;
                TotalTime = 0;
                _item_repet_times = 1;
                _Recording = RecordState.UnRecord;
                BeginExam(_NextFlowType);
            }
            else
            {
                _dTimer.Stop();
                _dTimer = null;
                NextQsView();
            }
        }

        #endregion

        #region DispatcherTimer

        /// <summary>
        /// Runs once a second. Once PlayTime reaches TotalTime it advances the flow, unless
        /// recording is under way: with RecordState.Recording neither branch matches, so the step
        /// waits for _Recording to change. Otherwise it counts one second and reports progress.
        /// Example: a 5-second preparation reaches TotalTime after five ticks, and the sixth tick
        /// calls QuestionAudio.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (_BtnSkipNext != null && !_BtnSkipNext.IsEnabled)
                _BtnSkipNext.IsEnabled = PlayTime >= 1;

            // When answering is switched off, the timer is stopped and released so no further
            // ticks reach the flow.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;
                return;
            }

            if (PlayTime >= TotalTime)
            {
                if (_Recording == RecordState.UnRecord)
                {
                    PlayTime = TotalTime;
                    CleanUp();
                    BeginExam(_NextFlowType);
                }
                else if (_Recording == RecordState.StopRecord)
                {
                    PlayTime = TotalTime;
                    CleanUp();
                    BeginExam(_NextFlowType);
                }
            }
            else
            {
                PlayTime++;
                SendProgress();
            }
        }

        #endregion

        #region ExamFlow

        /// <summary>
        /// 考试流程
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
            // Every step first checks GlobalUser.DoAnswer; if it is cleared, the step cleans up
            // and runs nothing further.
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }

            // Timings, audio and answers for an item all come from its first sub-item only.
            var qs = PaperItems[_itemIndex].items[0];

            switch (nextFlowType)
            {
                #region title exam

                case ExamFlowType.TitleAudio:
                    PromptCommandText = "请认真听录音！";
                    _NextFlowType = ExamFlowType.PromptAudio;
                    PlayAudio(QsTitleAudio);
                    break;
                case ExamFlowType.PromptAudio:
                    PromptCommandText = "请认真听录音！";
                    // With no prompt audio, the step recurses straight into PrepareTime instead of
                    // waiting for playback.
                    if (String.IsNullOrEmpty(PaperItems[_itemIndex].source_content))
                    {
                        _NextFlowType = ExamFlowType.PrepareTime;
                        BeginExam(_NextFlowType);
                        return;
                    }
                    _NextFlowType = ExamFlowType.PrepareTime;
                    PlayAudio(PaperItems[_itemIndex].source_content);
                    break;
                // The only step that starts the timer; its ticks end the preparation period and
                // call QuestionAudio.
                case ExamFlowType.PrepareTime:
                    PromptCommandText = "请认真阅读题目！";
                    TotalTime = qs.item_prepare_second;
                    PlayTime = 0;
                    SendProgress();
                    _NextFlowType = ExamFlowType.QuestionAudio;
                    _dTimer.Start();
                    break;
                case ExamFlowType.QuestionAudio:
                    PromptCommandText = "请认真听录音！";

                    if (String.IsNullOrEmpty(qs.source_content))
                    {
                        _NextFlowType = ExamFlowType.AnswerTime;
                        BeginExam(_NextFlowType);
                        return;
                    }
                    PlayAudio(qs.source_content);

                    // Repeats the question audio until it has started item_repet_times times.
                    // Example: with 3, the first play raises the count from 1 to 2 and the second
                    // from 2 to 3, and both keep QuestionAudio as the next step; on the third play
                    // 3 > 3 is false, so AnswerTime is next. A value of 0 or 1 gives one play.
                    if (qs.item_repet_times > 1 && qs.item_repet_times > _item_repet_times)
                    {
                        _item_repet_times++;
                        _NextFlowType = ExamFlowType.QuestionAudio;
                    }
                    else
                        _NextFlowType = ExamFlowType.AnswerTime;
                    break;
                case ExamFlowType.StartRecordAudio:
                    PromptCommandText = "准备好录音，请滴声后开始回答!";
                    _NextFlowType = ExamFlowType.AnswerTime;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfigHelper.SysAudioSourceFolder,
                        "Di.wav"));
                    break;

                // Sets the answer window and marks recording, which stops the timer from advancing
                // the flow until _Recording leaves Recording; StopRecordAudio is queued next.
                case ExamFlowType.AnswerTime:

                    PromptCommandText = "请认真作答！";
                    TotalTime = qs.item_answer_second;
                    PlayTime = 0;

                    _NextFlowType = ExamFlowType.StopRecordAudio;
                    _Recording = RecordState.Recording;
                    PlayRecorderWithSysAduio("AnswerTime");

                    break;
                case ExamFlowType.StopRecordAudio:
                    PromptCommandText = "滴滴声，回答结束！";
                    _NextFlowType = ExamFlowType.NextQs;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfigHelper.SysAudioSourceFolder,
                        "Di.wav"));
                    break;

                #endregion

                // UpdateAnswer must run before the increment so that it submits the item just
                // finished; later items resume at PrepareTime, skipping title and prompt audio.
                case ExamFlowType.NextQs:
                    UpdateAnswer();
                    _itemIndex++;
                    _NextFlowType = ExamFlowType.PrepareTime;
                    BindQsItemInfo();
                    break;
            }
        }

        /// <summary>
        /// Submits the finished item for scoring. It builds a record with exam_score 0 and an empty
        /// user_answer, takes the expected answer from the first answer entry after ToDBC and then
        /// Zh2En, and sends the record with the recording file name under the ExamScoreNavigate
        /// token.
        /// </summary>
        private void UpdateAnswer()
        {
            var qs = PaperItems[_itemIndex].items[0];

            var submitModel = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = qs.item_id,
                item_score = qs.item_score,
                exam_score = 0,
                user_answer = "",
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(qs.answers[0].answer_content)),
                item_answer_type = 2,
                qs_id = PaperDetailItem.qs_id,
                qs_type = PaperDetailItem.qs_type,
                item_no = qs.item_no
            };

            Messenger.Default.Send(new ExamScoreNavigateMessage(submitModel, _waveFileName,
                default(EngineQsType), "ReadSentenceViewModel"), "ExamScoreNavigate");
        }
        #endregion


    }
}
