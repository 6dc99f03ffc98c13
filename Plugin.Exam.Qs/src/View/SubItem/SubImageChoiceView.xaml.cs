/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.SubItem
{
    /// <summary>
    /// SubImageChoiceView.xaml 的交互逻辑
    /// </summary>
    public partial class SubImageChoiceView : UserControl
    {
        public SubImageChoiceView()
        {
            InitializeComponent();
        }
    }
}
