/*
 * Code-behind that only loads the XAML layout; it adds no logic.
 */
namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SpokenPredView.xaml 的交互逻辑
    /// </summary>
    public partial class SpokenPredView
    {
        public SpokenPredView()
        {
            InitializeComponent();
        }
    }
}
