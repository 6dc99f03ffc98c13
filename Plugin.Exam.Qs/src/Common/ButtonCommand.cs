namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 拼写练习的按键命令；字母键之外的按键以这些文字送达
    /// </summary>
    public static class ButtonCommand
    {
        /// <summary>
        /// 播放答案
        /// </summary>
        public const string Anwser = "Anwser";

        /// <summary>
        /// 退格
        /// </summary>
        public const string BackUp = "BackUp";

        public const string Next = "Next";
        public const string Previous = "Previous";
    }
}
