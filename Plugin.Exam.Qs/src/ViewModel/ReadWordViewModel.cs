/*
 * Runs a timed listen-and-record exam for the items of one paper question, one item at a time. The
 * constructor sorts the items by info_sort and binds the first, and BindQsItemInfo shows each
 * item's text, pronunciation, meaning and optional image before handing off to BeginExam.
 * BeginExam is a state machine keyed on _NextFlowType: audio steps set the next step and return,
 * while timed steps start the one-second timer, whose tick counts PlayTime up to TotalTime and
 * then calls BeginExam again. The NextQs step reports the item's answer through the messenger and
 * moves on to the next item. After the last item, the timer is dropped and NextQsView is called.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ST.Common.WebApi;
using ST.Models.Paper;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows;
using Framework.Logging;
using ST.Common;
using ST.Common.ToolsHelper;
using ST.Models.Api;
using Framework.Engine;
using Settings = Plugin.Exam.Qs.Properties.Settings;

using Plugin.Exam.Qs.Common;

namespace Plugin.Exam.Qs.ViewModel
{
    public class ReadWordViewModel : QsBaseViewModel
    {
        public const string ViewName = "ReadWordViewModel";

        #region 属性

        private string qsItemContent;
        public string QsItemContent
        {
            get { return qsItemContent; }
            set
            {
                qsItemContent = value;
                RaisePropertyChanged("QsItemContent");
            }
        }

        public QuestionType QsType = QuestionType.RepeatImitate;
        private string _SyncQsYbContent;
        private string _SyncQsZhContent;
        private object _QsInfoImage;
        /// <summary>
        /// Zero-based position in PaperItems of the item now on screen; only the NextQs step
        /// advances it.
        /// </summary>
        private int _itemIndex = 0;
        /// <summary>
        /// Counts how many times the current item's question audio has been started; BindQsItemInfo
        /// resets it to 1 for each item.
        /// </summary>
        private int _item_repet_times = 1;

        public string SyncQsYbContent
        {
            get { return _SyncQsYbContent; }
            set
            {
                _SyncQsYbContent = value;
                RaisePropertyChanged("SyncQsYbContent");
            }
        }

        public string SyncQsZhContent
        {
            get { return _SyncQsZhContent; }
            set
            {
                _SyncQsZhContent = value;
                RaisePropertyChanged("SyncQsZhContent");
            }
        }


        public object QsInfoImage
        {
            get { return _QsInfoImage; }
            set
            {
                _QsInfoImage = value;
                RaisePropertyChanged("QsInfoImage");
            }
        }


        #endregion

        #region 初始化

        /// <summary>
        /// 标准试题试题初始化
        /// </summary>
        /// <param name="qsIndex">当前加载的是第几个试题</param>
        public ReadWordViewModel(int qsIndex, int itemIndex)
        {
            QsIndex = qsIndex;
            _itemIndex = itemIndex;
            // The timer ticks once per second, so PlayTime and TotalTime are in whole seconds.
            _dTimer = new DispatcherTimer();
            _dTimer.Interval = TimeSpan.FromSeconds(1);
            _dTimer.Tick += DTimerOnTick;
        }

        public ReadWordViewModel(Paper_DetailItem paperDetail, Button btn, int qsIndex, int itemIndex, string item_id = null)
            : this(qsIndex, itemIndex)
        {
            //给属性赋值
            PaperDetailItem = paperDetail;
            _BtnSkipNext = btn;
            // Stays disabled until the timer tick sees at least one second of PlayTime.
            _BtnSkipNext.IsEnabled = false;
            _BtnSkipNext.Click += BtnSkipNext_Click;

            QsID = paperDetail.qs_id;
            QsTitle = paperDetail.qs_title;
            QsTitleContent = paperDetail.qs_content;
            QsTitleAudio = paperDetail.source_content;
            // Items play in info_sort order; _itemIndex indexes this sorted list, not the order
            // received.
            PaperItems = paperDetail.info.OrderBy(o => o.info_sort).ToList();

            //显示试题第一个项
            BindQsItemInfo(item_id);
        }
        #endregion

        #region 命令
        /// <summary>
        /// 命令，关闭考试界面
        /// </summary>
        private RelayCommand<string> _CloseExamCommand;

        public RelayCommand<string> CloseExamCommand
        {
            get { return _CloseExamCommand ?? (_CloseExamCommand = new RelayCommand<string>(s =>
            {                
            }, false)); }
        }
        #endregion      

        #region 业务逻辑方法
        /// <summary>
        /// 绑定试题界面 并开始考试流程
        /// </summary>
        /// <param name="item_id"></param>
        private void BindQsItemInfo(string item_id = null)
        {
            // Past the last item, the timer is stopped and set to null before moving on, so no
            // later tick advances this view.
            if (_itemIndex >= PaperItems.Count)
            {
                //停止计时器，释放资源
                _dTimer.Stop();
                _dTimer = null;

                //显示下一个题型
                NextQsView();
                return;
            }

            // The shown number is one-based, so _itemIndex 0 is displayed as item 1, followed on a
            // new line by the item text.
            QsItemContent = string.Format("第{0}小题\r\n{1}", _itemIndex + 1, PaperItems[_itemIndex].items[0].item_content);
            try
            {
                // If item_keyword does not parse, the error is logged and the pronunciation and
                // meaning are left empty for this item.
                KeyWordEx model = JsonHelper.FromJson<KeyWordEx>(PaperItems[_itemIndex].items[0].item_keyword);
                // item_keyword is JSON whose yb value is shown wrapped in full-width parentheses
                // and whose desc value is the meaning.
                SyncQsYbContent = "（" + model.yb + "）";
                SyncQsZhContent = model.desc;
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("对标题格式解析出错:" + PaperItems[_itemIndex].items[0].item_keyword, ex);
                SyncQsYbContent = SyncQsZhContent = string.Empty;
            }

            //判断是图片的时候就加载显示试题图片
            QsInfoImage = null;
            // Only the text after the last dot is checked, uppercased: "pic.jpg" yields "JPG",
            // which must be contained in the ImageSetting value.
            if (!string.IsNullOrEmpty(PaperItems[_itemIndex].items[0].img_source_content) &&
                        Settings.Default.ImageSetting.Contains(PaperItems[_itemIndex].items[0].img_source_content.ToUpper().Split('.').LastOrDefault()))
            {
                // The image path is appended to the configured ImageUrl and then resolved by
                // WebApiProxy before loading.
                string relativeUrl = Settings.Default.ImageUrl + PaperItems[_itemIndex].items[0].img_source_content;
                string absoluteUrl = WebApiProxy.GetRedirectUrl(relativeUrl);
                QsInfoImage = new BitmapImage(new Uri(absoluteUrl));
            }

            // All per-item counters and the record state are reset before the flow starts. On
            // later items _NextFlowType was set to PrepareTime by the NextQs step, so title and
            // prompt audio are not replayed.
            PlayTime = 0;
            TotalTime = 0;
            _item_repet_times = 1;
            _Recording = RecordState.UnRecord;
            BeginExam(_NextFlowType);
        }

        /// <summary>
        /// 时间流失事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void DTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Enables the skip button once PlayTime reaches 1, so it cannot be used during the
            // first second of a timed step.
            if (_BtnSkipNext!= null && !_BtnSkipNext.IsEnabled)
            {
                _BtnSkipNext.IsEnabled = PlayTime >= 1;
            }

            // When answering has ended, the tick stops and releases the timer instead of advancing
            // the flow.
            if (!GlobalUser.DoAnswer)
            {
                _dTimer?.Stop();
                _dTimer = null;

                return;
            }

            // Once time is up, the flow advances only if the record state is UnRecord or
            // StopRecord; while it is Recording, the tick neither advances nor counts, so the step
            // waits for the state to change.
            if (PlayTime >= TotalTime)
            {
                if (_Recording == RecordState.UnRecord)
                {
                    // PlayTime is clamped to TotalTime before moving on, so the progress never
                    // shows more than the full duration.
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
                // Each tick adds one second and reports progress.
                PlayTime += 1;
                SendProgress();
            }
        }

        /// <summary>
        /// 开始考试流程
        /// </summary>
        public override void BeginExam(ExamFlowType nextFlowType)
        {
            // Stops the flow as soon as answering is no longer allowed, whichever step was
            // requested.
            if (!GlobalUser.DoAnswer)
            {
                CleanUp();
                return;
            }

            Paper_ItemsItem paperItem = PaperItems[_itemIndex].items[0];
            switch (nextFlowType)
            {
                // Each audio step sets _NextFlowType before playing, so the next BeginExam call
                // with it continues at the chosen step.
                case ExamFlowType.TitleAudio:
                    PromptCommandText = "请听题";
                    _NextFlowType = ExamFlowType.PromptAudio;
                    PlayAudio(QsTitleAudio);
                    break;

                case ExamFlowType.PromptAudio:
                    PromptCommandText = "请听题";
                    // This prompt audio belongs to the item group, not to items[0]; without it the
                    // flow goes straight to preparation.
                    if (string.IsNullOrEmpty(PaperItems[_itemIndex].source_content))
                    {
                        _NextFlowType = ExamFlowType.PrepareTime;
                        BeginExam(_NextFlowType);
                    }
                    else
                    {
                        _NextFlowType = ExamFlowType.PrepareTime;
                        PlayAudio(PaperItems[_itemIndex].source_content);
                    }
                    break;

                // Preparation is a timed step: the timer counts from 0 to item_prepare_second and
                // then calls BeginExam with QuestionAudio.
                case ExamFlowType.PrepareTime:
                    PromptCommandText = "请准备";
                    TotalTime = paperItem.item_prepare_second;
                    PlayTime = 0;
                    SendProgress();
                    _NextFlowType = ExamFlowType.QuestionAudio;
                    _dTimer.Start();
                    break;

                case ExamFlowType.QuestionAudio:
                    PromptCommandText = "请听录音";
                    if (string.IsNullOrEmpty(paperItem.source_content))
                    {
                        _NextFlowType = ExamFlowType.AnswerTime;
                        BeginExam(_NextFlowType);
                    }
                    else
                    {
                        PlayAudio(paperItem.source_content);
                        // Repeats the question audio item_repet_times times in total: with 3, the
                        // counter goes 1 to 2 and 2 to 3 with QuestionAudio queued again, and at 3
                        // the flow moves to AnswerTime. With 0 or 1 it plays once.
                        if (paperItem.item_repet_times > 1 && paperItem.item_repet_times > _item_repet_times)
                        {
                            _item_repet_times++;
                            _NextFlowType = ExamFlowType.QuestionAudio;
                        }
                        else
                        {
                            _NextFlowType = ExamFlowType.AnswerTime;
                        }
                    }
                    break;

                case ExamFlowType.StartRecordAudio:
                    PromptCommandText = "请作答";
                    // This step is followed by the answer time, like the case after the question
                    // audio.
                    _NextFlowType = ExamFlowType.AnswerTime;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "系统开始录音.wav"));
                    break;

                case ExamFlowType.AnswerTime:
                    PromptCommandText = "请作答";
                    // The answer step sets the record state to Recording and records to
                    // _waveFileName in the temp folder for item_answer_second seconds.
                    TotalTime = paperItem.item_answer_second;
                    PlayTime = 0;
                    _NextFlowType = ExamFlowType.StopRecordAudio;
                    _Recording = RecordState.Recording;
                    PlayRecorderWithSysAduio(Path.Combine(Path.GetTempPath(), _waveFileName));
                    break;

                case ExamFlowType.StopRecordAudio:
                    PromptCommandText = "停止录音";
                    // After the stop-recording sound, the next step reports the answer and loads
                    // the next item.
                    _NextFlowType = ExamFlowType.NextQs;
                    PlaySysAudio(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "系统停止录音.wav"));
                    break;

                case ExamFlowType.NextQs:                 
                    // The answer is sent before _itemIndex is incremented, so it describes the
                    // item just finished.
                    UpdateAnswer();  
                    _itemIndex++;
                    _NextFlowType = ExamFlowType.PrepareTime;
                    BindQsItemInfo();
                    break;
            }
        }

        /// <summary>
        /// 更新用户答案
        /// </summary>
        private void UpdateAnswer()
        {
            // Requires the current item to have at least one entry in items and in answers.
            Paper_ItemsItem paperItem = PaperItems[_itemIndex].items[0];
            //更新当前项的用户答案
            SubmitRecordModel submitRecordModel = new SubmitRecordModel
            {
                 exam_attend_id = GlobalUser.AttendPaperItemId,
                 item_id = paperItem.item_id,
                 item_answer_type = 2,
                 item_score = paperItem.item_score,
                 user_answer = "",
                 item_answer = ConvertHelper.Zh2En(ConvertHelper.ToDBC(paperItem.answers[0].answer_content)),
                 exam_score = 0,
                 qs_id = PaperDetailItem.qs_id,
                 qs_type = PaperDetailItem.qs_type,
                 item_no = paperItem.item_no,
            };
            
            // Only the wave file name is sent, not the temp-folder path used when recording; the
            // PaperDetail token selects which listeners receive the message.
            Messenger.Default.Send<ExamScoreNavigateMessage>(new ExamScoreNavigateMessage(submitRecordModel, _waveFileName, EngineQsType.Type_Input_Qs_Read_Sentense_Single), PageNavigateMsgToken.PaperDetail);
        }
        #endregion
    }
}
