namespace ST.Common
{
    /// <summary>
    /// 常量键：消息标识与系统提示音文件名
    /// </summary>
    public static class ConstKey
    {
        /// <summary>
        /// 播放最近一次录音
        /// </summary>
        public static string StringKey_AudioLocalPaht_PlayLatestAudio { get; } = "last";

        /// <summary>
        /// 播放最佳录音
        /// </summary>
        public static string StringKey_AudioLocalPaht_PlayBestAudio { get; } = "best";

        /// <summary>
        /// 提示音：低于 60 分
        /// </summary>
        public static string StringKey_AudioLocalPaht_ScoreBelow60 { get; } = "ScoreBelow60.mp3";

        /// <summary>
        /// 提示音：60–79 分
        /// </summary>
        public static string StringKey_AudioLocalPaht_ScoreBelow80 { get; } = "ScoreBelow80.mp3";

        /// <summary>
        /// 提示音：80–89 分
        /// </summary>
        public static string StringKey_AudioLocalPaht_ScoreBelow90 { get; } = "ScoreBelow90.mp3";

        /// <summary>
        /// 提示音：90 分及以上
        /// </summary>
        public static string StringKey_AudioLocalPaht_ScoreBeyond90 { get; } = "ScoreBeyond90.mp3";

        /// <summary>
        /// 打开弹窗（TransLateHub）
        /// </summary>
        public static object StringKey_OpenPopupWindowMessage { get; } = "OpenPopupWindowMessage";

        /// <summary>
        /// 评分请求（ExamScoreNavigateMessage）
        /// </summary>
        public static object StringKey_ScorePageNavigateMessage { get; } = "ScorePageNavigateMessage";
    }
}
