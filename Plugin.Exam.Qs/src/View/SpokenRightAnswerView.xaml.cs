/*
 * Code-behind that only loads the XAML layout and adds no logic of its own.
 */
namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SpokenRightAnswerView.xaml 的交互逻辑
    /// </summary>
    public partial class SpokenRightAnswerView
    {
        public SpokenRightAnswerView()
        {
            InitializeComponent();
        }
    }
}
