/*
 * Pairs an Engine value with one item's answer parameters; itemScore is nullable, so an unscored
 * item stays null, while itemNo and itemAnswerType default to 0.
 */
using Newtonsoft.Json.Linq;

namespace ST.Models.EventList
{
    public class Respondentobject
    {
		public Engine engine { get; set; }
        public Itemparam itemParam { get; set; }
    }

	public class Itemparam
	{
		public string itemId { get; set; }
		public string answerId { get; set; }
		public double? itemScore { get; set; }
		public string itemAnswer { get; set; }
		public int itemAnswerType { get; set; }
		public string qsType { get; set; }
        public string qsId { get; set; }
		public int itemNo { get; set; }
	}
}
