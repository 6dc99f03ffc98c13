namespace ST.Models.Paper
{
    /// <summary>
    /// 单词的关键信息, the JSON text in Paper_ItemsItem.item_keyword.
    /// </summary>
    public class KeyWordEx
    {
        /// <summary>
        /// 音标
        /// </summary>
        public string yb { get; set; }
        /// <summary>
        /// 中文释义
        /// </summary>
        public string desc { get; set; }
        public string sp { get; set; }
        /// <summary>
        /// 例句及其中文
        /// </summary>
        public string ex_en { get; set; }
        public string ex_zh { get; set; }
    }
}
