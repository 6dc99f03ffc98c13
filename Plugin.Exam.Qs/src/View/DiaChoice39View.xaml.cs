/*
 * Code-behind for DiaChoice39View, whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// DiaChoice39View.xaml 的交互逻辑
    /// </summary>
    public partial class DiaChoice39View : UserControl
    {
        public DiaChoice39View()
        {
            InitializeComponent();
        }
    }
}
