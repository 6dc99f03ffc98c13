namespace ST.Models.Api
{
    /// <summary>
    /// One answer handed to the scoring service with the recording.
    /// </summary>
    public class SubmitRecordModel
    {
        public string exam_attend_id { get; set; }
        public string item_id { get; set; }
        public float item_score { get; set; }
        public float exam_score { get; set; }
        public string user_answer { get; set; }
        public string item_answer { get; set; }
        public int item_answer_type { get; set; }
        public float precision { get; set; }
        public string qs_id { get; set; }
        /// <summary>
        /// Text, as the paper's qs_type: a number in the paper JSON arrives as its text.
        /// </summary>
        public string qs_type { get; set; }
        public int item_no { get; set; }
        public int score_type { get; set; }
    }
}
