/*
 * Code-behind for TransLateView that only loads its XAML; TransLateHub creates it and sets its
 * DataContext.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.TransLatePopup
{
    /// <summary>
    ///     TransLatePopup.xaml 的交互逻辑
    /// </summary>
    public partial class TransLateView : UserControl
    {
        public TransLateView()
        {
            InitializeComponent();
        }
    }
}
