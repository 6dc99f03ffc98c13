namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 音标练习的公共配置：键盘命令、重音符号、图片与录音上传地址
    /// </summary>
    public static class CommonPublicConfig
    {
        /// <summary>
        /// 空格：再读一次/停止录音
        /// </summary>
        public const string KeyboardCommandReplay = "Space";

        /// <summary>
        /// 左箭头：上一题
        /// </summary>
        public const string KeyboardCommandLast = "Left";

        /// <summary>
        /// 右箭头：下一题
        /// </summary>
        public const string KeyboardCommandNext = "Right";

        /// <summary>
        /// 主重音
        /// </summary>
        public const string Accent = "ˈ";

        /// <summary>
        /// 次重音
        /// </summary>
        public const string Accent2 = "ˌ";

        /// <summary>
        /// 可显示为题目图片的扩展名（大写）
        /// </summary>
        public const string ResourceTypes = "JPG,JPEG,PNG,GIF,BMP";

        /// <summary>
        /// 题目图片的地址前缀（相对服务根地址，由 WebApiProxy.GetRedirectUrl 补全）
        /// </summary>
        public const string PublicImgPath = "files/";

        /// <summary>
        /// 录音上传目录，随评分请求带出
        /// </summary>
        public const string UploadPath = "uploads/users/audios/";
    }
}
