using System.Windows;
using System.Windows.Controls;

namespace Plugin.Exam.Qs.HomWork.SoundMark
{
    public partial class TaskSoundMarkView : UserControl
    {

        public TaskSoundMarkView()
        {
            InitializeComponent();
            // MouseEnter is delegate-compatible with a RoutedEventArgs handler, so one handler
            // shape serves all three events.
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(SyncWordView_MouseEnter);
            this.Loaded += new RoutedEventHandler(SyncWordView_Loaded);
            this.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(SyncWordView_IsKeyboardFocusedChanged);

        }

        /// <summary>
        /// Focusable is set before Focus() because Focus() returns false and does nothing on a
        /// control that cannot take focus; this handler runs on every keyboard focus change,
        /// including losing focus, and pulls focus back.
        /// </summary>
        void SyncWordView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        void SyncWordView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }

        void SyncWordView_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.Focus();
        }
    }
}
