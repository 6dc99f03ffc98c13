/*
 * Holds fixed names for the spoken-answer pages: the prompt-sound folder and file names, the image
 * extensions that may be shown, and the message token for submitting an answer.
 * QsBaseViewModel.ResolveSysAudio combines this folder with a sound file name under the program
 * directory.
 */
namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 口语录音题的配置：系统提示音（相对程序目录）、可显示的图片类型与提交答案的消息令牌
    /// </summary>
    public static class AppConfigHelper
    {
        /// <summary>
        /// 系统提示音所在的文件夹（相对 AppDomain.CurrentDomain.BaseDirectory）
        /// </summary>
        public const string SysAudioSourceFolder = @"Resources Sys\Sounds";

        public const string SysAudioStartRecord = "StartRecord.wav";
        public const string SysAudioStopRecord = "StopRecord.wav";

        /// <summary>
        /// 开始作答前的提示铃声
        /// </summary>
        public const string SysAudioTingLing = "TingLing.wav";

        /// <summary>
        /// 可显示为题目图片的扩展名（大写）
        /// </summary>
        public const string ImageTypes = "JPG,JPEG,PNG,GIF,BMP";

        /// <summary>
        /// 提交口语录音答案（ExamScoreNavigateMessage）
        /// </summary>
        public const string MsgToken = "AppConfigHelper.MsgToken";
    }
}
