// Stand-in for the client framework's log helper (Framework.Logging.Log4NetHelper, outside code that
// can't be had): hands each message on to the log4net package.
using System;
using System.Configuration;
using log4net;
using log4net.Config;

namespace Framework.Logging
{
    /// <summary>
    /// 错误日志：交给 log4net 写出。宿主未配置 log4net 时，按 .config 的 log4net 节配置，没有该节则写到控制台。
    /// </summary>
    public static class Log4NetHelper
    {
        private static readonly ILog Log = CreateLog();

        /// <summary>记录一条错误信息。</summary>
        public static void Error(string message)
        {
            Log.Error(message);
        }

        /// <summary>记录一个异常。</summary>
        public static void Error(Exception ex)
        {
            Log.Error(ex?.Message, ex);
        }

        /// <summary>记录一条错误信息及其异常。</summary>
        public static void Error(string message, Exception ex)
        {
            Log.Error(message, ex);
        }

        private static ILog CreateLog()
        {
            var repository = LogManager.GetRepository(typeof(Log4NetHelper).Assembly);
            if (!repository.Configured)
            {
                if (ConfigurationManager.GetSection("log4net") != null)
                {
                    XmlConfigurator.Configure(repository);
                }
                else
                {
                    BasicConfigurator.Configure(repository);
                }
            }
            return LogManager.GetLogger(typeof(Log4NetHelper).Assembly, "Framework");
        }
    }
}
