using System.Collections.Generic;
using Newtonsoft.Json;

namespace ST.Models.Score
{
    /// <summary>
    /// Result of the speech-scoring engine; result is null when there is no score.
    /// </summary>
    public class ScoreRoot
    {
        public ScoreResult result { get; set; }
        /// <summary>
        /// Address or path of the scored recording.
        /// </summary>
        public string audioUrl { get; set; }
    }

    public class ScoreResult
    {
        public float overall { get; set; }
        /// <summary>
        /// Overall score as the engine gives it, shown beside the stored score.
        /// </summary>
        public float OverallActual { get; set; }
        public double fluency { get; set; }
        public double pronunciation { get; set; }
        public double integrity { get; set; }
        public object speed { get; set; }
        /// <summary>
        /// JSON text of the words array (a list of WordsItem), kept as text; written back to JSON
        /// as the array itself.
        /// </summary>
        [JsonConverter(typeof(RawJsonConverter))]
        public string words { get; set; }
        /// <summary>
        /// The sentences array as parsed (a JToken); read as a list of SentencesItem.
        /// </summary>
        public object sentences { get; set; }
    }

    public class WordsItem
    {
        public string word { get; set; }
        public WordScores scores { get; set; }
        /// <summary>
        /// The word's letter groups and their scores.
        /// </summary>
        public List<Phonics> phonics { get; set; }
        public List<Phonemes> phonemes { get; set; }
    }

    /// <summary>
    /// Scores of one word (WordsItem.scores, WordTemp.scores).
    /// </summary>
    public class WordScores
    {
        public float overall { get; set; }
        public int pronunciation { get; set; }
        public List<Stress> stress { get; set; }
    }

    /// <summary>
    /// 重音: ref_stress 1 marks a primary stress, other non-zero values a secondary one; it
    /// stands before the phoneme at phoneme_offset.
    /// </summary>
    public class Stress
    {
        public int ref_stress { get; set; }
        public int phoneme_offset { get; set; }
    }

    /// <summary>
    /// Letters of a word (spell) with the phonemes they sound and their score.
    /// </summary>
    public class Phonics
    {
        public string spell { get; set; }
        public int overall { get; set; }
        public List<string> phoneme { get; set; }
    }

    public class Phonemes
    {
        public string phoneme { get; set; }
        public int pronunciation { get; set; }
    }

    public class SentencesItem
    {
        public List<DetailsItem> details { get; set; }
    }

    /// <summary>
    /// Score of one word of a sentence (SentencesItem.details, Sentence.details); skipped is
    /// non-zero for a word the reader skipped.
    /// </summary>
    public class DetailsItem
    {
        public string word { get; set; }
        public float overall { get; set; }
        public int skipped { get; set; }
    }
}
