/*
 * WPF user control code-behind whose constructor only loads its XAML layout; it holds no other
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View.SubItem
{
    /// <summary>
    /// EvaluationScoreItemView.xaml 的交互逻辑
    /// </summary>
    public partial class EvaluationScoreItemView : UserControl
    {
        public EvaluationScoreItemView()
        {
            InitializeComponent();
        }
    }
}
