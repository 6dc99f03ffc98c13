/*
 * Code-behind for EssayChoiceView, whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// EssayChoiceView.xaml 的交互逻辑
    /// </summary>
    public partial class EssayChoiceView : UserControl
    {
        public EssayChoiceView()
        {
            InitializeComponent();
        }
    }
}
