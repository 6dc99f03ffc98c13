/*
 * Describes one question part by title, description and id, with a list of sources that each hold
 * text, audio and img strings.
 */
using System.Collections.Generic;

namespace ST.Models.Paper
{
    public class Questionobject
    {
        public string partTitle { get; set; }
        public string partDesc { get; set; }
        public string qsId { get; set; }
        public List<Source> source { get; set; }
    }

	public class Source
	{
		public string text { get; set; }
		public string audio { get; set; }
		public string img { get; set; }
    }
}
