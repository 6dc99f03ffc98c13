/*
 * Models one listening multiple-choice sub-question. The constructor takes the first answer's text
 * as the reference answer and builds the option list from all answers. The view binds
 * SelectedChoice. UpdateSubChoiceAnswer turns the selection into a SubmitRecordModel scored
 * all-or-nothing and sends it through the default Messenger under the "ExamScoreNavigate" token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Engine;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ST.Common;
using ST.Models.Api;
using ST.Models.Paper;

namespace Plugin.Exam.Qs.ViewModel.SubItem
{
    /// <summary>
    /// 听力选择题的一个小题：选项是小题的答案（answers[0] 为参考答案，选项按文字顺序列出），
    /// 学生选中一项，作答结束时提交选择结果
    /// </summary>
    public class SubTextChoice1ViewModel : ViewModelBase
    {
        private readonly Paper_ItemsItem m_item;

        /// <param name="item">小题</param>
        /// <param name="mode">显示方式（0：作答）</param>
        /// <param name="number">小题题号</param>
        public SubTextChoice1ViewModel(Paper_ItemsItem item, int mode, int number)
        {
            m_item = item;
            Mode = mode;
            Number = number;
            // Null when answers is null or empty; in that case no selection can earn the score.
            RightAnswer = item.answers?.FirstOrDefault()?.answer_content;
            // Blank and repeated texts are dropped and the rest are sorted ordinally, so the order
            // of the options does not depend on where the reference answer sits; for example,
            // answers "B", "A", "B" give choices "A", "B" with reference answer "B".
            Choices = (item.answers ?? new List<Paper_AnswersItem>())
                .Select(a => a.answer_content)
                .Where(a => !string.IsNullOrEmpty(a))
                .Distinct()
                .OrderBy(a => a, StringComparer.Ordinal)
                .ToList();
        }

        public int Mode { get; }

        public int Number { get; }

        /// <summary>
        /// 题号与题干
        /// </summary>
        public string Title
        {
            get { return string.Format("{0}. {1}", Number, m_item.item_content); }
        }

        /// <summary>
        /// 选项
        /// </summary>
        public List<string> Choices { get; }

        /// <summary>
        /// 参考答案
        /// </summary>
        public string RightAnswer { get; }

        private string _SelectedChoice;

        /// <summary>
        /// 学生选中的选项
        /// </summary>
        public string SelectedChoice
        {
            get { return _SelectedChoice; }
            set { _SelectedChoice = value; RaisePropertyChanged("SelectedChoice"); }
        }

        /// <summary>
        /// 提交本小题的作答：选中参考答案得满分，否则 0 分；没有录音
        /// </summary>
        public void UpdateSubChoiceAnswer(string qs_id, string qs_type)
        {
            // An unselected item submits an empty answer and scores 0, even when the reference
            // answer is null or empty.
            string userAnswer = SelectedChoice ?? string.Empty;
            var model = new SubmitRecordModel
            {
                exam_attend_id = GlobalUser.AttendPaperItemId,
                item_id = m_item.item_id,
                item_score = m_item.item_score,
                exam_score = userAnswer.Length > 0 && userAnswer == RightAnswer ? m_item.item_score : 0,
                user_answer = userAnswer,
                item_answer = RightAnswer,
                item_answer_type = 1,
                qs_id = qs_id,
                qs_type = qs_type,
                item_no = m_item.item_no
            };
            Messenger.Default.Send(new ExamScoreNavigateMessage(model, string.Empty, EngineQsType.Undefined), "ExamScoreNavigate");
        }
    }
}
