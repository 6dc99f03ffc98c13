using System.Windows;

namespace ExamHost
{
    /// <summary>
    /// 示例宿主：打开示例试卷中的各个题目页面
    /// </summary>
    public partial class App : Application
    {
    }
}
