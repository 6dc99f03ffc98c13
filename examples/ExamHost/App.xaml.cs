/*
 * Starts the sample host; the dispatcher handler is attached before the base startup runs, so
 * exceptions raised on the UI thread from then on are logged and marked handled.
 */
using System.Windows;

namespace ExamHost
{
    /// <summary>
    /// 示例宿主：打开示例试卷中的各个题目页面
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 页面里未处理的异常只记日志，宿主继续运行（如没有课程音频文件时的纠音弹窗）
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            DispatcherUnhandledException += (s, a) =>
            {
                Framework.Logging.Log4NetHelper.Error("页面异常", a.Exception);
                a.Handled = true;
            };
            base.OnStartup(e);
        }
    }
}
