/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.SentencesDiagnosis
{
    /// <summary>
    /// TryItSecondView.xaml 的交互逻辑
    /// </summary>
    public partial class TryItSecondView : UserControl
    {
        public TryItSecondView()
        {
            InitializeComponent();
        }
    }
}
