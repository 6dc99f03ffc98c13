using ST.Common.Config;

namespace ST.Common.WebApi
{
    /// <summary>
    /// 全局接口地址
    /// </summary>
    public class GlobalApi
    {
        /// <summary>
        /// 补充图片地址前缀
        /// </summary>
        public static string SupplyImageUrl
        {
            get { return ServerConfigInfo.DoMain + "files/"; }
        }
    }
}
