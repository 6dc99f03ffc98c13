/*
 * Code-behind for this phoneme-diagnosis step; it only loads the XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.PhonemeDiagnosis
{
    /// <summary>
    /// GuideSecondView.xaml 的交互逻辑
    /// </summary>
    public partial class GuideSecondView : UserControl
    {
        public GuideSecondView()
        {
            InitializeComponent();
        }
    }
}
