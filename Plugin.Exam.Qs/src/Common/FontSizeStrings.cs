/*
 * Font sizes for large and small word text and for small phonetic-symbol text.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 单词与音标文字的字号
    /// </summary>
    public static class FontSizeStrings
    {
        public const double BigWordSize = 48;
        public const double SmallWordSize = 32;
        public const double SmallSoundMarSize = 28;
    }
}
