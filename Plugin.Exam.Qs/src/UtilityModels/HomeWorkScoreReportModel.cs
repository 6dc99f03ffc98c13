/*
 * Plain data row holding a question's ID, title and content with its score text.
 */
namespace Plugin.Exam.Qs.UtilityModels
{
    public class HomeWorkScoreReportModel
    {
        public string QuestionTitle { get; set; }

        public string QuestionContent { get; set; }

        public string Scored { get; set; }

        public string QuestionID { get; set; }
    }
}
