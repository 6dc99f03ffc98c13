/*
 * Bundles a template string with score, question, preview, item and respondent objects, the last
 * taken from the EventList namespace.
 */
using ST.Models.EventList;

namespace ST.Models.Paper
{
    public class AnswerTemplateModel
    {
		public string answerTemplate { get; set; }
        public Scoredata scoreData { get; set; }
        public Questionobject questionObject { get; set; }
        public Previewlist previewList { get; set; }
        public Itemobject itemObject { get; set; }
        public Respondentobject respondentObject { get; set; }
    }

	public class Scoredata
	{
		public int itemSort { get; set; }
		public int itemNo { get; set; }
		public int itemCount { get; set; }
		/// <summary>
		/// Nullable, so a missing score stays null instead of 0.
		/// </summary>
		public double? userScore { get; set; }
		public double? itemScore { get; set; }
    }
}
