/*
 * Code-behind for a view whose constructor only builds its XAML element tree; it adds no state,
 * handlers or logic.
 */
using NAudio.Wave;
using Plugin.Exam.Qs.UtilityModels;
using ST.Common;
using System.Windows.Input;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;

namespace Plugin.Exam.Qs.View
{
    /// <summary>
    ///     SpokenScneView.xaml 的交互逻辑
    /// </summary>
    public partial class SpokenScneView
    {
        public SpokenScneView()
        {
            InitializeComponent();
        }
    }
}
