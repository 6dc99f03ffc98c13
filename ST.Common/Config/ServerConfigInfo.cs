/*
 * Resolves the Web API base address once and caches it. The getter falls back to the default when
 * the appSetting is missing, blank or unreadable. Every value passes through the setter's
 * normalisation.
 */
using System;
using System.Configuration;
using Framework.Logging;

namespace ST.Common.Config
{
    /// <summary>
    /// 服务器地址配置：读取宿主 App.config 的 appSettings 键 "WebApiServer"，
    /// 未配置时指向本机的 Web API 服务 (http://127.0.0.1:5080/)。
    /// </summary>
    public class ServerConfigInfo
    {
        private const string DefaultServer = "http://127.0.0.1:5080/";

        private static string _webApiServer;

        /// <summary>
        /// Web API 服务根地址（以 '/' 结尾）。首次读取时取自配置；宿主或测试可直接赋值。
        /// </summary>
        public static string WebApiServer
        {
            get
            {
                if (_webApiServer == null)
                {
                    string value = null;
                    try
                    {
                        value = ConfigurationManager.AppSettings["WebApiServer"];
                    }
                    catch (Exception ex)
                    {
                        Log4NetHelper.Error("读取 WebApiServer 配置异常", ex);
                    }
                    WebApiServer = string.IsNullOrWhiteSpace(value) ? DefaultServer : value;
                }
                return _webApiServer;
            }
            set
            {
                _webApiServer = string.IsNullOrWhiteSpace(value) ? null : value.Trim().TrimEnd('/') + "/";
            }
        }

        /// <summary>
        /// 服务根地址
        /// </summary>
        public static string DoMain
        {
            get { return WebApiServer; }
        }
    }
}
