/*
 * WPF user control that pulls keyboard focus onto itself when it loads, when the mouse enters it,
 * and whenever its keyboard-focus state changes; each handler sets Focusable first so the Focus
 * call can succeed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Exam.Qs.HomWork.ReciteTheText
{
    /// <summary>
    /// TaskReciteTheTextView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskReciteTheTextView : UserControl
    {
        public TaskReciteTheTextView()
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(TaskReciteTheTextView_MouseEnter);
            this.Loaded += new RoutedEventHandler(TaskReciteTheTextView_Loaded);
            this.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(TaskReciteTheTextView_IsKeyboardFocusedChanged);
        }

        /// <summary>
        /// Fires on both gaining and losing keyboard focus, so a loss immediately tries to take
        /// focus back.
        /// </summary>
        void TaskReciteTheTextView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus returns false and does nothing unless Focusable is true.
            this.Focusable = true;
            this.Focus();
        }

        void TaskReciteTheTextView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// Takes RoutedEventArgs, which MouseEventArgs derives from, so the MouseEventHandler
        /// wrapper still binds.
        /// </summary>
        void TaskReciteTheTextView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
