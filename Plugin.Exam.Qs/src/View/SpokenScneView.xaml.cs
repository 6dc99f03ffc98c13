using NAudio.Wave;
using Plugin.Exam.Qs.UtilityModels;
using ST.Common;
using System.Windows.Input;
using Brushes = System.Windows.Media.Brushes;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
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

    /// <summary>
    ///     SpokenRightAnswerView.xaml 的交互逻辑
    /// </summary>
    public partial class SpokenRightAnswerView
    {
        public SpokenRightAnswerView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    ///     SpokenPredView.xaml 的交互逻辑
    /// </summary>
    public partial class SpokenPredView
    {
        public SpokenPredView()
        {
            InitializeComponent();
        }
    }
}
