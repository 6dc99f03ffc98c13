using Newtonsoft.Json;

namespace ST.Models.Score
{
    public class PaperMispron
    {
        public int id { get; set; }
        public int content_type { get; set; }
        public string original_phonetic { get; set; }
        public string target_phonetic { get; set; }
        public int original_type { get; set; }
        public int target_type { get; set; }
        /// <summary>
        /// Nullable because a guide may carry no threshold; null means none was given, not zero.
        /// </summary>
        public int? threshold { get; set; }
        public string guide_text { get; set; }
        public string guide_audio { get; set; }

        /// <summary>
        /// JsonIgnore keeps this runtime state out of serialization, so it is never read from or
        /// written to the payload.
        /// </summary>
        [JsonIgnore]
        public Mispron CurrentMispron { get; set; }


        [JsonIgnore]
        public int PredOffset { get; set; }

    }


    /// <summary>
    /// The mispronounced sound found in a word: offset is its position among the word's sounds.
    /// </summary>
    public class Mispron
    {
        public int offset { get; set; }
    }
}
