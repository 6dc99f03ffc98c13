using System.Collections.Generic;

namespace ST.Models.Api
{
    /// <summary>
    /// Request of the word translation endpoint.
    /// </summary>
    public class AccessTranslateApiModel
    {
        public string w { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Answer of the word translation endpoint. symbols is null or empty for an unknown word.
    /// </summary>
    public class Retdata
    {
        public List<SymbolsItem> symbols { get; set; }
    }

    public class SymbolsItem
    {
        /// <summary>
        /// 英式音标
        /// </summary>
        public string ph_en { get; set; }
        /// <summary>
        /// 美式音标
        /// </summary>
        public string ph_am { get; set; }
        public string ph_en_mp3 { get; set; }
        public string ph_am_mp3 { get; set; }
        public string ph_tts_mp3 { get; set; }
        public List<PartsItem> parts { get; set; }
    }

    /// <summary>
    /// 词性及中文释义
    /// </summary>
    public class PartsItem
    {
        public string part { get; set; }
        public List<string> means { get; set; }
    }
}
