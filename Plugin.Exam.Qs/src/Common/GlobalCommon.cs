namespace Plugin.Exam.Qs.Common
{
    /// <summary>
    /// 插件的全局设置
    /// </summary>
    public static class GlobalCommon
    {
        /// <summary>
        /// 插件设置
        /// </summary>
        public static QsPluginSetting qsPluginSetting { get; } = new QsPluginSetting();
    }

    /// <summary>
    /// 插件设置
    /// </summary>
    public class QsPluginSetting
    {
        /// <summary>
        /// 考试资源（提示音等）所在的文件夹，相对 AppDomain.CurrentDomain.BaseDirectory
        /// </summary>
        public string ExamResourcePath { get; set; } = "ExamResource";
    }
}
