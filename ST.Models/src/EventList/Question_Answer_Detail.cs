/*
 * Models answer details as a tree: the summary holds per-question entries, each question holds
 * per-item entries, and full, lost and forgotten score counts repeat at the summary and question
 * levels.
 */
using System.Collections.Generic;

namespace ST.Models.EventList
{
    public class Question_Answer_Detail
    {
        public int? fullScoreCount { get; set; }
        public int? lossScoreCount { get; set; }
        public int? forgetScoreCount { get; set; }
        public List<Questionanswerlist> questionAnswerList { get; set; }
    }

	public class Questionanswerlist
	{
        public string qsId { get; set; }
        public string qsType { get; set; }
        public string qsTitle { get; set; }
        /// <summary>
        /// Unlike itemSort, this is a double, so a fractional sort value still deserializes.
        /// </summary>
        public double qsSort { get; set; }
        public double qsScore { get; set; }
        public double score { get; set; }
        public int itemCount { get; set; }
        public string qsTypeName { get; set; }
        public int? fullScoreCount { get; set; }
        public int? lossScoreCount { get; set; }
        public int? forgetScoreCount { get; set; }
        public double? ratioScore { get; set; }
        public double? examProcess { get; set; }
        public int? saveItemCount { get; set; }
        public List<Itemanswerlist> itemAnswerList { get; set; }
	}

	public class Itemanswerlist
	{
        public string itemId { get; set; }
        public int itemSort { get; set; }
        public string itemContent { get; set; }
        /// <summary>
        /// Both are nullable, so an item without a set or earned score reads as null rather than 0.
        /// </summary>
        public double? itemScore { get; set; }
        public double? score { get; set; }
        public string resultId { get; set; }
	}
}
