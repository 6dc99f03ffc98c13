/*
 * Code-behind for this phoneme-diagnosis try-it step; it only loads the XAML layout, adding no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.PhonemeDiagnosis
{
    /// <summary>
    /// TryItThirdView.xaml 的交互逻辑
    /// </summary>
    public partial class TryItThirdView : UserControl
    {
        public TryItThirdView()
        {
            InitializeComponent();
        }
    }
}
