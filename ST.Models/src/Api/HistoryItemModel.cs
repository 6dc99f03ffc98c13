namespace ST.Models.Api
{
    /// <summary>
    /// Request of the item history endpoints.
    /// </summary>
    public class HistoryItemModel
    {
        public string exam_attend_id { get; set; }
        public string item_id { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Answer of the item history endpoints: the best and the latest attempt.
    /// </summary>
    public class SyncScoreHistoryItem
    {
        public SyncScoreDetailItem best { get; set; }
        public SyncScoreDetailItem last { get; set; }
    }

    public class SyncScoreDetailItem
    {
        public int exam_score { get; set; }
        /// <summary>
        /// Address of the attempt's recording.
        /// </summary>
        public string user_answer { get; set; }
        /// <summary>
        /// JSON text of the attempt's ScoreRoot.
        /// </summary>
        public string score_result { get; set; }
    }
}
