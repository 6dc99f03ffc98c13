/*
 * Pulls keyboard focus onto this user control whenever it loads, the mouse enters it, or its
 * keyboard-focus state changes.
 */
using Plugin.Exam.Qs.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.HomWork.ReciteWord
{
    /// <summary>
    /// TaskReciteWordView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskReciteWordView : UserControl
    {
        public TaskReciteWordView()
        {
            InitializeComponent();
            this.Loaded += TaskReciteWordView_Loaded;
            this.MouseEnter +=TaskReciteWordView_MouseEnter;

            // This also fires when focus leaves the control, so the handler takes focus straight
            // back.
            this.IsKeyboardFocusedChanged += TaskReciteWordView_IsKeyboardFocusedChanged;
        }

        private void TaskReciteWordView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focusable is set first because Focus fails on a non-focusable element.
            this.Focusable = true;
            this.Focus();
        }

        private void TaskReciteWordView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// Hovering alone is enough to claim keyboard focus.
        /// </summary>
        private void TaskReciteWordView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
