/*
 * Code-behind for SpokenOesyView that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    public partial class SpokenOesyView : UserControl
    {
        public SpokenOesyView()
        {
            InitializeComponent();
        }
    }
}
