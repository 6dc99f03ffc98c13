/*
 * Code-behind for Spoken1901View that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    public partial class Spoken1901View : UserControl
    {
        public Spoken1901View()
        {
            InitializeComponent();
        }
    }
}
