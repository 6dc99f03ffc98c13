/*
 * Code-behind for this phoneme-diagnosis result step; it only loads the XAML layout, adding no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.PhonemeDiagnosis
{
    /// <summary>
    /// ResultFourth.xaml 的交互逻辑
    /// </summary>
    public partial class ResultFourth : UserControl
    {
        public ResultFourth()
        {
            InitializeComponent();
        }
    }
}
