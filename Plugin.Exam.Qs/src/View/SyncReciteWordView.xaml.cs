/*
 * Code-behind that keeps keyboard focus on the control when it loads, when the mouse enters it and
 * whenever its focus changes. It sends no message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Plugin.Exam.Qs.View
{
    /// <summary>
    /// SyncReciteWordView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncReciteWordView : UserControl
    {
        public SyncReciteWordView()
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(SyncReciteWordView_MouseEnter);
            this.Loaded += new RoutedEventHandler(SyncReciteWordView_Loaded);
            this.IsKeyboardFocusedChanged += SyncReciteWordView_IsKeyboardFocusedChanged;
        }

        /// <summary>
        /// This fires in both directions, so losing keyboard focus makes the control request it
        /// back.
        /// </summary>
        void SyncReciteWordView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        private void SyncReciteWordView_Loaded(object sender, RoutedEventArgs e)
        {
            // A UserControl is not focusable by default, so Focusable is set before Focus() is
            // called.
            this.Focusable = true;
            this.Focus();
        }
        void SyncReciteWordView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
