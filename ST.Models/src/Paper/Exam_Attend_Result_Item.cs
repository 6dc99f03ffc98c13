namespace ST.Models.Paper
{
    /// <summary>
    /// Stored result of one item of an attended paper.
    /// </summary>
    public class Exam_Attend_Result_Item
    {
        public string qs_id { get; set; }
        public string item_id { get; set; }
        /// <summary>
        /// Null while the item has no score.
        /// </summary>
        public float? exam_score { get; set; }
        public string user_answer { get; set; }
        /// <summary>
        /// JSON text of the ScoreRoot.
        /// </summary>
        public string score_result { get; set; }
    }
}
