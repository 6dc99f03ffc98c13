/*
 * Drives one question's timed spoken-answer items, where each item may accept several correct
 * answers. The constructor sorts the info entries by info_sort and starts the first item.
 * BeginExam then steps through audio playback, a timed preparation, repeated question audio, a
 * recorded answer window and submission, storing the following step in _NextFlowType. A one-second
 * DispatcherTimer counts PlayTime toward TotalTime and calls BeginExam again once the limit is
 * reached while not recording. UpdateAnswer joins every accepted answer into one string and posts
 * it with the recording file name through the MVVM Light messenger, after which BindQsItemInfo
 * runs the next item or leaves for the next question view.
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
    public class SpokenRightAnswerViewModel : QsBaseViewModel
    {
        public const string ViewName = "SpokenRightAnswerViewModel";

        private string qsItemContent;
        public QuestionType QsType = QuestionType.RepeatImitate;

        /// <summary>
        /// Index of the current item in PaperItems; it is advanced only in the NextQs step.
        /// </summary>
        private int _itemIndex = 0;

        /// <summary>
        /// Number of times the current question audio has been started, restarting at 1 for every
        /// item.
        /// </summary>
        private int _item_repet_times = 1;

        #region Construct

        /// <summary>
        /// Builds the timer before any step can start it; the data constructor chains here, so the
        /// timer exists when the first item begins.
        /// </summary>
        public SpokenRightAnswerViewModel(int qsIndex, int itemIndex)
        {
            QsIndex = qsIndex;
            this._itemIndex = itemIndex;
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromSeconds(1);
            _dTimer.Tick += DTimerOnTick;
        }

        public SpokenRightAnswerViewModel(Paper_DetailItem paperDetail, Button btn, int qsIndex, int itemIndex,
            string item_id = null)
            : this(qsIndex, itemIndex)
        {
            this.PaperDetailItem = paperDetail;

            // The skip button stays disabled until the timer has counted at least one second.
            _BtnSkipNext = btn;
            _BtnSkipNext.IsEnabled = false;
            _BtnSkipNext.Click += BtnSkipNext_Click;

            #region Bind Data

            this.QsID = paperDetail.qs_id;
            this.QsTitle = paperDetail.qs_title;
            this.QsTitleContent = paperDetail.qs_content;
            this.QsTitleAudio = paperDetail.source_content;
            // Sorting by info_sort fixes the order in which items are run, whatever order the data
            // arrives in.
            PaperItems = paperDetail.info.OrderBy(o => o.info_sort).ToList();

            #endregion

            // Needs PaperItems already assigned, since it indexes the list and begins BeginExam at
            // the current _NextFlowType.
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
        /// Shows the whole info entry's info_content instead of a sub-item's text, resets timing,
        /// repeat and recording state, and resumes the flow. When _itemIndex has passed the last
        /// entry, it stops and releases the timer and calls NextQsView.
        /// </summary>
        private void BindQsItemInfo(string item_id = null)
        {
            if (_itemIndex < PaperItems.Count)
            {
                QsItemContent = PaperItems[_itemIndex].info_content;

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
        /// Each tick first may enable skipping, then halts if answering is off. At or past
        /// TotalTime it cleans up and runs the stored next step, but only in the UnRecord or
        /// StopRecord state; while Recording it does nothing. Below TotalTime it adds one second
        /// and sends progress. Example: with TotalTime 4, ticks raise PlayTime to 4 and the fifth
        /// tick advances.
        /// </summary>
        private void DTimerOnTick(object sender, EventArgs e)
        {
            if (_BtnSkipNext != null && !_BtnSkipNext.IsEnabled)
                _BtnSkipNext.IsEnabled = PlayTime >= 1;

            // Stopping and nulling the timer here ends all timed steps once answering is switched
            // off.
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
            // If answering has been switched off, cleanup runs and no step proceeds.
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }

            // Only the first sub-item of the current entry supplies timings, question audio and
            // answers.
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
                    // An entry without prompt audio skips ahead to PrepareTime by recursion in the
                    // same call.
                    if (String.IsNullOrEmpty(PaperItems[_itemIndex].source_content))
                    {
                        _NextFlowType = ExamFlowType.PrepareTime;
                        BeginExam(_NextFlowType);
                        return;
                    }
                    _NextFlowType = ExamFlowType.PrepareTime;
                    PlayAudio(PaperItems[_itemIndex].source_content);
                    break;
                // Starts the timer for the preparation countdown; when the countdown ends, the
                // tick handler runs QuestionAudio.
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
                    // Keeps QuestionAudio as the next step until the audio has started
                    // item_repet_times times. Example: with 2, the first play raises the count
                    // from 1 to 2 and repeats; the second finds 2 > 2 false and queues AnswerTime.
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
                // Opens the answer window with item_answer_second as the limit and sets Recording,
                // so the timer will not advance the flow until the recording state changes.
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

                // The answer is submitted before _itemIndex moves on, and the next item begins at
                // PrepareTime without title or prompt audio.
                case ExamFlowType.NextQs:
                    UpdateAnswer();
                    _itemIndex++;
                    _NextFlowType = ExamFlowType.PrepareTime;
                    BindQsItemInfo();
                    break;
            }
        }

        /// <summary>
        /// Joins every accepted answer with a trailing bar, then removes the last character.
        /// Example: answers "yes" and "sure" give "yes|sure|", trimmed to "yes|sure". The result
        /// goes through ToDBC and then Zh2En before being sent for scoring with exam_score 0, an
        /// empty user_answer and the recording file name.
        /// </summary>
        private void UpdateAnswer()
        {
            var qs = PaperItems[_itemIndex].items[0];
            string item_answer = "";

            foreach (var a in qs.answers)
            {
                item_answer += a.answer_content + "|";
            }

            var submitModel = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = qs.item_id,
                item_score = qs.item_score,
                exam_score = 0,
                user_answer = "",
                item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(item_answer.Substring(0, item_answer.Length - 1))),
                item_answer_type = 2,
                qs_id = PaperDetailItem.qs_id,
                qs_type = PaperDetailItem.qs_type,
                item_no = qs.item_no
            };

            // The ExamScoreNavigate token routes the message to recipients registered for that
            // token, with this view's name as the sender tag.
            Messenger.Default.Send(new ExamScoreNavigateMessage(submitModel, _waveFileName,
                default(EngineQsType), "SpokenRightAnswerViewModel"), "ExamScoreNavigate");
        }

        #endregion
    }
}
