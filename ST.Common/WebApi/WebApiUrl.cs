using ST.Common.Config;

namespace ST.Common.WebApi
{
    /// <summary>
    /// 资源地址
    /// </summary>
    public class WebApiUrl
    {
        /// <summary>
        /// 文件存储地址前缀（发音引导音频等）
        /// </summary>
        public static string Url_oss
        {
            get { return ServerConfigInfo.DoMain + "files/"; }
        }
    }
}
