/*
 * Code-behind for DiaChoiceView, whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// DiaChoiceView.xaml 的交互逻辑
    /// </summary>
    public partial class DiaChoiceView : UserControl
    {
        public DiaChoiceView()
        {
            InitializeComponent();
        }
    }
}
