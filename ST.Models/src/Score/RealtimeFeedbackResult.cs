/*
 * Models one realtime feedback message: a record id, an eof flag kept as an int, a timestamp
 * string and a result with overall and pronunciation scores, version strings, per-word scores and
 * sentence details.
 */
using System.Collections.Generic;

namespace ST.Models.Score
{
    public class RealtimeFeedbackResult
    {
        public string recordId { get; set; }

        public int eof { get; set; }

        public ResultTemp result { get; set; }

        public string timestamp { get; set; }
    }

    public class ResultTemp
    {
        public int overall { get; set; }

        public string kernel_version { get; set; }

        public string resource_version { get; set; }

        public WordTemp[] words { get; set; }

        public Sentence[] sentences { get; set; }

        public int pronunciation { get; set; }
    }

    public class WordTemp
    {
        public string word { get; set; }

        public WordScores scores { get; set; }
    }

    public class Sentence
    {
        public List<DetailsItem> details { get; set; }
    }
}
