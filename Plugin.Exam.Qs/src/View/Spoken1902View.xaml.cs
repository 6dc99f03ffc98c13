/*
 * Code-behind for Spoken1902View that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Plugin.Exam.Qs.View
{
    public partial class Spoken1902View : UserControl
    {
        public Spoken1902View()
        {
            InitializeComponent();
        }
    }
}
