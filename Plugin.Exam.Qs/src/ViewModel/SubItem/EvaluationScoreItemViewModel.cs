/*
 * Holds one fixed sub-score for display; every value is set in the constructor and never changes,
 * so no property-change notifications are raised.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using Plugin.Exam.Qs.Common;

namespace Plugin.Exam.Qs.ViewModel.SubItem
{
    /// <summary>
    /// 一项分项评分（流利度、发音准确度、完整性）：名称、分数和星级
    /// </summary>
    public class EvaluationScoreItemViewModel : ViewModelBase
    {
        public EvaluationScoreItemViewModel(string name, float score)
        {
            Name = name;
            Score = score;
        }

        public string Name { get; }

        public float Score { get; }

        public string ScoreText
        {
            // Rounds to a whole number, so 87.6 shows as "88".
            get { return Score.ToString("0"); }
        }

        /// <summary>
        /// 按分数显示的星级图片
        /// </summary>
        public ImageSource StarImage
        {
            get { return QuestionPageHelper.GetStarByScore(Score); }
        }
    }
}
