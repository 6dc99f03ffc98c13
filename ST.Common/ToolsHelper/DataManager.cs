using ST.Common.Config;

namespace ST.Common.ToolsHelper
{
    /// <summary>
    /// 数据地址
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// 听说题图片地址前缀
        /// </summary>
        public static string ListenSpeakPictureUrl
        {
            get { return ServerConfigInfo.DoMain + "files/"; }
        }
    }
}
