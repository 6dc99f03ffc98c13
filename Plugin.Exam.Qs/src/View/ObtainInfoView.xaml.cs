/*
 * Code-behind for ObtainInfoView, whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// ObtainInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ObtainInfoView : UserControl
    {
        public ObtainInfoView()
        {
            InitializeComponent();
        }
    }
}
