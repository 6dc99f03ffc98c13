using ST.Common.Config;

namespace ST.Common.WebApi
{
    /// <summary>
    /// 接口配置
    /// </summary>
    public class ApiConfig
    {
        /// <summary>
        /// 题目图片地址前缀
        /// </summary>
        public static string ApiGetInfoImage
        {
            get { return ServerConfigInfo.DoMain + "files/"; }
        }
    }
}
