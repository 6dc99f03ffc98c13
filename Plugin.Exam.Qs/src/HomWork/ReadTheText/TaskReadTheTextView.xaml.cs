/*
 * Gives the read-the-text task control keyboard focus when it loads, when the mouse enters it, and
 * whenever its keyboard focus state changes, so that WPF sends keyboard input to it.
 */
using System.Windows.Controls;
namespace Plugin.Exam.Qs.HomWork.ReadTheText
{
    /// <summary>
    /// TaskReadTheTextView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskReadTheTextView : UserControl
    {
        public TaskReadTheTextView()
        {
            InitializeComponent();
            // Each handler sets Focusable before calling Focus, because Focus does nothing on an
            // element that is not focusable.
            this.Loaded += TaskReadTheTextView_Loaded;
            this.MouseEnter += TaskReadTheTextView_MouseEnter;
            this.IsKeyboardFocusedChanged += TaskReadTheTextView_IsKeyboardFocusedChanged;
        }

        /// <summary>
        /// This fires on both gaining and losing keyboard focus, so on losing it the control asks
        /// for focus again.
        /// </summary>
        private void TaskReadTheTextView_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        private void TaskReadTheTextView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// Taking RoutedEventArgs lets this method serve as the MouseEnter handler, since
        /// MouseEventArgs derives from it.
        /// </summary>
        private void TaskReadTheTextView_MouseEnter(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
