/*
 * Keeps keyboard focus on this control: when it loads, when the mouse enters it, and whenever its
 * keyboard-focus state changes, it makes itself focusable and asks for focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.HomWork.SoundMark
{
    public partial class TaskSoundMarkView : UserControl
    {

        public TaskSoundMarkView()
        {
            InitializeComponent();
            // The handler's RoutedEventArgs parameter still fits MouseEventHandler because
            // MouseEventArgs derives from RoutedEventArgs.
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(TaskSoundMarkView_MouseEnter);
            this.Loaded += new RoutedEventHandler(TaskSoundMarkView_Loaded);
            this.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(TaskSoundMarkView_IsKeyboardFocusedChanged);

        }

        void TaskSoundMarkView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on gaining and on losing focus, so losing focus makes the control ask for it
            // back.
            this.Focusable = true;
            this.Focus();
        }

        void TaskSoundMarkView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusable must be true first, or Focus() does nothing and returns false.
            this.Focusable = true;
            this.Focus();
        }

        void TaskSoundMarkView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
